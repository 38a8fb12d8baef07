/*
 * Pairs an XNA audio Cue with the AudioEmitter it is positioned by, as a plain holder with no
 * behavior of its own.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
namespace Burst.Audio
{
    public class TCue3D
    {
        public Cue Cue
        {
            get { return mCue; }
            set { mCue = value; }
        }

        public AudioEmitter Emitter
        {
            get { return mEmitter; }
            set { mEmitter = value; }
        }
        private Cue mCue;
        private AudioEmitter mEmitter;
    }
}
