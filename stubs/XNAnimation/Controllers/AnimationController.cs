// Stand-in for the XNAnimation library: the controller that plays, starts and cross-fades clips on a skeleton and gives the skinned bone transforms.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace XNAnimation.Controllers
{
    public enum InterpolationMode
    {
        Linear
    }

    /// <summary>Keyframes are interpolated linearly. Clips loop. While a cross-fade lasts, the clip faded from keeps playing and its pose is blended into the new clip's.</summary>
    public class AnimationController
    {
        private readonly IList<SkinnedModelBone> skeleton;
        private readonly Vector3[] bindTranslations;
        private readonly Quaternion[] bindOrientations;
        private readonly Vector3[] bindScales;
        private readonly Matrix[] bonePoses;

        private AnimationClip clip;
        private TimeSpan time;
        private AnimationClip fadeClip;
        private TimeSpan fadeClipTime;
        private TimeSpan fadeDuration;
        private TimeSpan fadeElapsed;

        public AnimationController(IList<SkinnedModelBone> skeleton)
        {
            this.skeleton = skeleton;
            bindTranslations = new Vector3[skeleton.Count];
            bindOrientations = new Quaternion[skeleton.Count];
            bindScales = new Vector3[skeleton.Count];
            for (int i = 0; i < skeleton.Count; i++)
                skeleton[i].BindPoseTransform.Decompose(out bindScales[i], out bindOrientations[i], out bindTranslations[i]);
            bonePoses = new Matrix[skeleton.Count];
            SkinnedBoneTransforms = new Matrix[skeleton.Count];
            Update(TimeSpan.Zero, Matrix.Identity);
        }

        /// <summary>
        /// Both settings are kept but never read, and InterpolationMode has only Linear, so Update
        /// always blends linearly. XNAnimation's controller uses these settings to choose how
        /// keyframes are interpolated.
        /// </summary>
        public InterpolationMode TranslationInterpolation { get; set; }
        public InterpolationMode OrientationInterpolation { get; set; }

        /// <summary>Each bone's inverse bind pose times its absolute pose times the parent matrix.</summary>
        public Matrix[] SkinnedBoneTransforms { get; private set; }

        /// <summary>Plays the clip from its start.</summary>
        public void StartClip(AnimationClip animationClip)
        {
            clip = animationClip;
            time = TimeSpan.Zero;
            fadeDuration = fadeElapsed = TimeSpan.Zero;
        }

        /// <summary>Plays the clip; the clip already playing goes on where it is.</summary>
        public void PlayClip(AnimationClip animationClip)
        {
            if (animationClip != clip)
                StartClip(animationClip);
        }

        /// <summary>Starts the clip and blends into it from the pose played now over the fade time.</summary>
        public void CrossFade(AnimationClip animationClip, TimeSpan fadeTime)
        {
            if (animationClip == clip)
                return;
            fadeClip = clip;
            fadeClipTime = time;
            clip = animationClip;
            time = TimeSpan.Zero;
            fadeDuration = fadeTime;
            fadeElapsed = TimeSpan.Zero;
        }

        public void Update(TimeSpan elapsedTime, Matrix parent)
        {
            time = Wrap(clip, time + elapsedTime);
            float weight = 1f;
            if (fadeElapsed < fadeDuration)
            {
                fadeClipTime = Wrap(fadeClip, fadeClipTime + elapsedTime);
                fadeElapsed += elapsedTime;
                if (fadeElapsed < fadeDuration)
                    weight = (float)(fadeElapsed.Ticks / (double)fadeDuration.Ticks);
            }

            for (int i = 0; i < skeleton.Count; i++)
            {
                Vector3 translation, scale;
                Quaternion orientation;
                GetPose(clip, time, i, out translation, out orientation, out scale);
                if (weight < 1f)
                {
                    Vector3 fadeTranslation, fadeScale;
                    Quaternion fadeOrientation;
                    GetPose(fadeClip, fadeClipTime, i, out fadeTranslation, out fadeOrientation, out fadeScale);
                    translation = Lerp(fadeTranslation, translation, weight);
                    orientation = Lerp(fadeOrientation, orientation, weight);
                    scale = Lerp(fadeScale, scale, weight);
                }

                Matrix pose = Matrix.CreateScale(scale) * Matrix.CreateFromQuaternion(orientation) *
                    Matrix.CreateTranslation(translation);
                int parentIndex = skeleton[i].ParentIndex;
                bonePoses[i] = pose * (parentIndex < 0 ? parent : bonePoses[parentIndex]);
                SkinnedBoneTransforms[i] = skeleton[i].InverseBindPoseTransform * bonePoses[i];
            }
        }

        public void CopySkinnedBoneTransforms(Matrix[] skinnedBoneTransforms)
        {
            Array.Copy(SkinnedBoneTransforms, skinnedBoneTransforms, SkinnedBoneTransforms.Length);
        }

        /// <summary>Copies the bones from start to start + offset, both included, to the same places.</summary>
        public void CopySkinnedBoneTransforms(Matrix[] skinnedBoneTransforms, int start, int offset)
        {
            Array.Copy(SkinnedBoneTransforms, start, skinnedBoneTransforms, start, offset + 1);
        }

        private static TimeSpan Wrap(AnimationClip animationClip, TimeSpan clipTime)
        {
            if (animationClip == null || animationClip.Duration <= TimeSpan.Zero)
                return clipTime;
            return TimeSpan.FromTicks(clipTime.Ticks % animationClip.Duration.Ticks);
        }

        // The bone's pose in the clip at the time, or its bind pose where the clip has no keyframe for it.
        private void GetPose(AnimationClip animationClip, TimeSpan clipTime, int bone,
            out Vector3 translation, out Quaternion orientation, out Vector3 scale)
        {
            Keyframe[] keyframes = animationClip == null || bone >= animationClip.BoneKeyframes.Length
                ? null : animationClip.BoneKeyframes[bone];
            if (keyframes == null || keyframes.Length == 0)
            {
                translation = bindTranslations[bone];
                orientation = bindOrientations[bone];
                scale = bindScales[bone];
                return;
            }

            int k = 0;
            while (k + 1 < keyframes.Length && keyframes[k + 1].Time <= clipTime)
                k++;
            Keyframe from = keyframes[k];
            Keyframe to = keyframes[Math.Min(k + 1, keyframes.Length - 1)];
            float amount = to.Time > from.Time
                ? MathHelper.Clamp((float)((clipTime - from.Time).Ticks / (double)(to.Time - from.Time).Ticks), 0f, 1f)
                : 0f;

            translation = Lerp(from.Translation, to.Translation, amount);
            orientation = Lerp(from.Orientation, to.Orientation, amount);
            scale = Lerp(from.Scale, to.Scale, amount);
        }

        private static Vector3 Lerp(Vector3 value1, Vector3 value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        // Normalized linear blend along the shorter arc.
        private static Quaternion Lerp(Quaternion value1, Quaternion value2, float amount)
        {
            float sign = value1.X * value2.X + value1.Y * value2.Y + value1.Z * value2.Z + value1.W * value2.W < 0f ? -1f : 1f;
            float keep = 1f - amount;
            amount *= sign;
            Quaternion result = new Quaternion(
                keep * value1.X + amount * value2.X, keep * value1.Y + amount * value2.Y,
                keep * value1.Z + amount * value2.Z, keep * value1.W + amount * value2.W);
            result.Normalize();
            return result;
        }
    }
}
