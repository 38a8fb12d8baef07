/*
 * Advances a playback clock by scaled game time, keeps it inside the animation's duration
 * according to the cycle mode, turns it into a frame index, and fills Transforms with that frame's
 * absolute bone matrices from the animation. The constructor sizes Transforms and the scratch
 * array nextTransforms to the model's bone count, so the animation is expected to describe the
 * same bones. When Interpolate is set, Update also reads the following frame into the scratch
 * array and blends the two per bone, so callers should read Transforms after each Update.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zalsato.Xna.Framework.Graphics
{
    /// <summary>
    /// Updates the bone transforms of a <see cref="Model"/> for animation.
    /// </summary>
    public class Animator
    {
        private Model model;

        private Animation animation;

        private AnimationCycle cycle = AnimationCycle.Loop;

        /// <summary>
        /// Playback position; Update clamps or wraps it into the range from zero to the animation's
        /// duration for the Once, Clamp and Loop modes.
        /// </summary>
        private TimeSpan time;

        private int frame;

        /// <summary>
        /// Multiplies elapsed game time, so a negative value plays backward; the Once mode sets it
        /// to zero on reaching either end, so playback stays stopped until Speed is set again.
        /// </summary>
        private float speed = 1f;

        public bool Interpolate;

        /// <summary>
        /// Matrices for absolute bone transforms.
        /// </summary>
        public Matrix[] Transforms;

        private Matrix[] nextTransforms;

        public Animator(Model model, Animation animation)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }

            this.model = model;
            this.animation = animation;

            Reset();

            Transforms = new Matrix[this.model.Bones.Count];
            nextTransforms = new Matrix[this.model.Bones.Count];
        }

        public int Frame
        {
            get
            {
                return frame;
            }

            set
            {
                frame = value;
                time = TimeSpan.FromSeconds(frame / animation.FrameRate);
            }
        }

        public AnimationCycle Cycle
        {
            get { return cycle; }
            set { cycle = value; }
        }

        public float Speed
        {
            get
            {
                return speed;
            }
            set
            {
                speed = value;
            }
        }

        public void Reset()
        {
            time = TimeSpan.Zero;
            frame = 0;
        }

        public void Update(GameTime gameTime)
        {
            var delta = TimeSpan.FromSeconds(gameTime.ElapsedGameTime.TotalSeconds * speed);
            time += delta;

            switch (cycle)
            {
                case AnimationCycle.Once:
                    if (time < TimeSpan.Zero)
                    {
                        time = TimeSpan.Zero;
                        speed = 0f;
                    }
                    else if (time > animation.Duration)
                    {
                        time = animation.Duration;
                        speed = 0f;
                    }

                    break;
                case AnimationCycle.Clamp:

                    if (time < TimeSpan.Zero)
                    {
                        time = TimeSpan.Zero;
                    }
                    else if (time > animation.Duration)
                    {
                        time = animation.Duration;
                    }

                    break;
                case AnimationCycle.Loop:

                    // Loop wraps by whole durations in either direction; a time exactly equal to
                    // the duration is kept as it is, not wrapped to zero.
                    while (time < TimeSpan.Zero)
                    {
                        time += animation.Duration;
                    }

                    while (time > animation.Duration)
                    {
                        time -= animation.Duration;
                    }

                    break;
            }

            // Clamping to the last index keeps both frame and the next frame inside Frames, since
            // at the last index the fraction is zero. For example, at 30 frames per second and
            // 0.51 s the position is 15.3, so frame 15 is used, and with Interpolate it is blended
            // 30% toward frame 16.
            var framePosition = Math.Min((float)time.TotalSeconds * animation.FrameRate, animation.Frames.Count - 1);
            frame = (int)Math.Floor(framePosition);

            animation.CopyAbsoluteBoneTransformsTo(model, Transforms, frame);

            if (Interpolate)
            {
                // Calculate the interpolation value.
                var fraction = framePosition - frame;
                var nextFrame = frame;

                if (fraction != 0f)
                {
                    nextFrame++;
                }

                if (frame != nextFrame)
                {
                    var amount = frame < nextFrame ? fraction : 1f - fraction;

                    animation.CopyAbsoluteBoneTransformsTo(model, nextTransforms, nextFrame);
                    for (int i = 0; i < Transforms.Length; i++)
                    {
                        Matrix.Lerp(ref Transforms[i], ref nextTransforms[i], amount, out Transforms[i]);
                    }
                }
            }
        }
    }
}
