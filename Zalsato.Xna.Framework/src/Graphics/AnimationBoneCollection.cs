/*
 * Exposes a list of animation bones as a read-only collection and adds lookup by bone name through
 * a dictionary filled once in the constructor. An unknown name returns null instead of throwing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zalsato.Xna.Framework.Graphics {
    public class AnimationBoneCollection : ReadOnlyCollection<AnimationBone>
    {
        Dictionary<string, AnimationBone> bones = new Dictionary<string, AnimationBone>();

        internal AnimationBoneCollection(IList<AnimationBone> list) : base(list)
        {
            foreach (AnimationBone bone in list)
                bones.Add(bone.Name, bone);
        }

        public AnimationBone this[string name]
        {
            get
            {
                if (bones.ContainsKey(name))
                    return bones[name];
                else
                    return null;
            }
        }
    }
}
