// Stand-in for XNA Framework 3.x: XACT cues, listener and emitter; a played cue is playing until it is stopped.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        Immediate = 1
    }

    public class Cue : IDisposable
    {
        private readonly string name;

        internal Cue(string name)
        {
            this.name = name;
        }

        public bool IsPlaying { get; private set; }

        public bool IsStopped { get; private set; }

        public bool IsDisposed { get; private set; }

        public void Play()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(name);
            // A played cue stays playing until it is stopped or disposed. In XNA, a cue stops when
            // its sound ends.
            IsPlaying = true;
        }

        public void Stop(AudioStopOptions options)
        {
            IsPlaying = false;
            IsStopped = true;
        }

        public void Apply3D(AudioListener listener, AudioEmitter emitter)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(name);
        }

        public void Dispose()
        {
            IsPlaying = false;
            IsDisposed = true;
        }
    }

    public class AudioListener
    {
        public AudioListener()
        {
            Forward = Vector3.Forward;
        }

        public Vector3 Position { get; set; }

        public Vector3 Forward { get; set; }
    }

    public class AudioEmitter
    {
        public AudioEmitter()
        {
            Forward = Vector3.Forward;
            Up = Vector3.Up;
        }

        public Vector3 Position { get; set; }

        public Vector3 Forward { get; set; }

        public Vector3 Up { get; set; }

        public Vector3 Velocity { get; set; }
    }
}
