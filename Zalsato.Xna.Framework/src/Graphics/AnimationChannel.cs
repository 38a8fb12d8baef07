/*
 * The value of one bone in one animation frame: the bone's name and its transform, read from
 * content-pipeline data as the name as a string object, then the transform as a Matrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Zalsato.Xna.Framework.Graphics
{
    public class AnimationChannel
    {
        #region Properties

        string name;
        /// <summary>
        /// Gets the name of the bone this channel animates.
        /// </summary>
        public string Name
        {
            get { return name; }
            internal set { name = value; }
        }

        Matrix transform;
        /// <summary>
        /// Gets the bone's transform in this frame.
        /// </summary>
        public Matrix Transform
        {
            get { return transform; }
            internal set { transform = value; }
        }

        #endregion

        #region Read Method

        internal static AnimationChannel Read(ContentReader input)
        {
            AnimationChannel channel = new AnimationChannel();
            channel.Name = input.ReadObject<string>();
            channel.Transform = input.ReadMatrix();
            return channel;
        }

        #endregion
    }
}
