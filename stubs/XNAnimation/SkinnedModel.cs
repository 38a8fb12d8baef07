// Stand-in for the XNAnimation library: a skinned model, its skeleton bones and its clips. Public constructors let a caller build one, since no content file of that kind exists.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNAnimation
{
    public class SkinnedModel
    {
        public SkinnedModel(Model model, IList<SkinnedModelBone> skeletonBones, IList<AnimationClip> animationClips)
        {
            Model = model;
            SkeletonBones = new ReadOnlyCollection<SkinnedModelBone>(skeletonBones);
            AnimationClips = new AnimationClipDictionary(animationClips);
        }

        public Model Model { get; private set; }
        public ReadOnlyCollection<SkinnedModelBone> SkeletonBones { get; private set; }
        public AnimationClipDictionary AnimationClips { get; private set; }
    }

    /// <summary>Bones come after their parent; the root's parent index is -1.</summary>
    public class SkinnedModelBone
    {
        /// <param name="bindPoseTransform">The bone's bind pose relative to its parent.</param>
        /// <param name="inverseBindPoseTransform">The inverse of the bone's bind pose in model space.</param>
        public SkinnedModelBone(string name, int parentIndex, Matrix bindPoseTransform, Matrix inverseBindPoseTransform)
        {
            Name = name;
            ParentIndex = parentIndex;
            BindPoseTransform = bindPoseTransform;
            InverseBindPoseTransform = inverseBindPoseTransform;
        }

        public string Name { get; private set; }
        public Matrix InverseBindPoseTransform { get; private set; }
        internal int ParentIndex { get; private set; }
        internal Matrix BindPoseTransform { get; private set; }
    }

    /// <summary>Clips by name, and by index through Values in the order they were given.</summary>
    public class AnimationClipDictionary
    {
        private readonly Dictionary<string, AnimationClip> clipsByName = new Dictionary<string, AnimationClip>();

        internal AnimationClipDictionary(IList<AnimationClip> clips)
        {
            foreach (AnimationClip clip in clips)
                clipsByName.Add(clip.Name, clip);
            Values = new ReadOnlyCollection<AnimationClip>(clips);
        }

        public AnimationClip this[string name] { get { return clipsByName[name]; } }
        public ReadOnlyCollection<AnimationClip> Values { get; private set; }
    }
}
