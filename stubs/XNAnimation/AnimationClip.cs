// Stand-in for the XNAnimation library: an animation clip, made of keyframes for each bone.
using System;
using Microsoft.Xna.Framework;

namespace XNAnimation
{
    public class AnimationClip
    {
        /// <param name="boneKeyframes">Each bone's keyframes in time order, by bone index; a bone without any keeps its bind pose.</param>
        public AnimationClip(string name, TimeSpan duration, Keyframe[][] boneKeyframes)
        {
            Name = name;
            Duration = duration;
            BoneKeyframes = boneKeyframes;
        }

        internal string Name { get; private set; }
        internal TimeSpan Duration { get; private set; }
        internal Keyframe[][] BoneKeyframes { get; private set; }
    }

    /// <summary>A bone's pose relative to its parent at a time of the clip.</summary>
    public class Keyframe
    {
        public Keyframe(TimeSpan time, Vector3 translation, Quaternion orientation, Vector3 scale)
        {
            Time = time;
            Translation = translation;
            Orientation = orientation;
            Scale = scale;
        }

        internal TimeSpan Time { get; private set; }
        internal Vector3 Translation { get; private set; }
        internal Quaternion Orientation { get; private set; }
        internal Vector3 Scale { get; private set; }
    }
}
