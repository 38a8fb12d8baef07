/*
 * A camera whose view refresh can be switched off. While IsViewUpdated is false, UpdateView skips
 * the base Camera update and the last computed view stays in place. IsViewUpdated starts as true.
 */
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Viewpoint.Cameras
{
    public class StaticCamera : Camera
    {
        public StaticCamera(Game game, string name)
            : base(game, name)
        {
            IsViewUpdated = true;
        }

        public bool IsViewUpdated { get; set; }

        /// <summary>
        /// Allows the camera's view to be updated. This method is called when Update is called.
        /// </summary>
        protected override void UpdateView()
        {
            if (IsViewUpdated)
            {
                base.UpdateView();
            }
        }
    }
}
