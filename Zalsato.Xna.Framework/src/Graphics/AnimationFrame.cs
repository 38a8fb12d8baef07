/*
 * Holds one sampled animation frame (its index, its time offset and the channel values for each
 * bone) and builds it from content-pipeline data. Read consumes the stream in a fixed order: the
 * frame number as Int32, the time as a TimeSpan object, a channel count as Int32, then that many
 * channels via AnimationChannel.Read. The writer must therefore emit exactly this layout.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Zalsato.Xna.Framework.Graphics
{
    /// <summary>
    /// A frame is a complete set of channel values for all
    /// animated bones in an animation.
    /// </summary>
    public class AnimationFrame
    {
        #region Properties

        int frameNumber;
        /// <summary>
        /// Gets the number of this frame when starting to
        /// count frames from 0 at the start of the
        /// animation.
        /// </summary>
        public int FrameNumber
        {
            get { return frameNumber; }
            internal set { frameNumber = value; }
        }

        TimeSpan time;
        /// <summary>
        /// Gets the amount of time into the animation at
        /// which this frame occurs.
        /// </summary>
        public TimeSpan Time
        {
            get { return time; }
            internal set { time = value; }
        }

        AnimationChannelCollection channels;
        /// <summary>
        /// Channels supports lookup both by index and by channel name. All setters here are
        /// internal, so outside code can only read frames produced by Read.
        /// </summary>
        public AnimationChannelCollection Channels
        {
            get { return channels; }
            internal set { channels = value; }
        }

        #endregion

        #region Read Method

        internal static AnimationFrame Read(ContentReader input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            AnimationFrame frame = new AnimationFrame();
            frame.FrameNumber = input.ReadInt32();
            frame.Time = input.ReadObject<TimeSpan>();
            // A count of zero yields an empty collection, while a negative count makes the array
            // allocation throw OverflowException.
            int channelCount = input.ReadInt32();
            AnimationChannel [] channels = new AnimationChannel[channelCount];
            for (int i = 0; i < channels.Length; i++)
                channels[i] = AnimationChannel.Read(input);
            // Channel names must be unique, because the collection's constructor adds each channel
            // by name to a dictionary.
            frame.Channels = new
                AnimationChannelCollection(channels);
            return frame;
        }

        #endregion
    }
}
