/*
 * Advances every animator in a publicly exposed list once per game update, in list order, then
 * runs the base component update; callers add and remove animators on the list themselves.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
#endregion

namespace Zalsato.Xna.Framework.Graphics
{
    /// <summary>
    /// The animation component which implements game component to add 
    /// animation framework to the sample.
    /// </summary>
    public class AnimationComponent : GameComponent
    {
        List<Animator> animators = new List<Animator>();

        /// <summary>
        /// Creates an instance of AnimationComponent.
        /// </summary>
        /// <param name="game">Game instance this component is created for.</param>
        public AnimationComponent(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Gets the list of animators.
        /// </summary>
        public List<Animator> Animators
        {
            get { return animators; }
        }

        /// <summary>
        /// Called to update the animators.
        /// </summary>
        /// <param name="gameTime">Provides snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            // Count is read on each pass, so an animator appended to the list during an update is
            // also updated in this frame.
            for (int i = 0; i < animators.Count; ++i)
            {
                animators[i].Update(gameTime);
            }

            base.Update(gameTime);
        }
    }
}
