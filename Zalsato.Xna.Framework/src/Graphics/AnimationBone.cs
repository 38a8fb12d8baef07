/*
 * One bone of an animation's bone tree, read from content-pipeline data in pre-order: the bone's
 * name as a string object, a child count as Int32, then that many child bones read the same way.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace Zalsato.Xna.Framework.Graphics
{
    public class AnimationBone
    {
        #region Properties

        string name;
        /// <summary>
        /// Gets the name of the bone, which matches the name of a model bone.
        /// </summary>
        public string Name
        {
            get { return name; }
            internal set { name = value; }
        }

        List<AnimationBone> children = new List<AnimationBone>();
        /// <summary>
        /// Gets the child bones.
        /// </summary>
        public IList<AnimationBone> Children
        {
            get { return children.AsReadOnly(); }
        }

        #endregion

        #region Read Method

        internal static AnimationBone Read(ContentReader input, AnimationBone parent)
        {
            AnimationBone bone = new AnimationBone();
            bone.Name = input.ReadObject<string>();
            int childCount = input.ReadInt32();
            for (int i = 0; i < childCount; i++)
                bone.children.Add(AnimationBone.Read(input, bone));
            return bone;
        }

        #endregion
    }
}
