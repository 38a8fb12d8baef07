// Stand-in for XNA Framework 3.x: the XACT audio engine, wave bank, sound bank and categories; no file is opened and no sound is made.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public class AudioEngine : IDisposable
    {
        private readonly Dictionary<string, AudioCategory.State> categories = new Dictionary<string, AudioCategory.State>();

        /// <summary>
        /// The settings file is ignored and never opened. XNA instead reads it and throws when it
        /// is missing.
        /// </summary>
        public AudioEngine(string settingsFile)
        {
        }

        public AudioCategory GetCategory(string name)
        {
            AudioCategory.State state;
            if (!categories.TryGetValue(name, out state))
                categories[name] = state = new AudioCategory.State { Volume = 1.0f };
            return new AudioCategory(state);
        }

        public void Update()
        {
        }

        public void Dispose()
        {
            categories.Clear();
        }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
        }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
        }

        /// <summary>
        /// Any name gives a cue here, whereas XNA's sound bank throws for a cue name it does not
        /// hold.
        /// </summary>
        public Cue GetCue(string name)
        {
            return new Cue(name);
        }

        public void PlayCue(string name)
        {
            GetCue(name).Play();
        }
    }

    public struct AudioCategory : IEquatable<AudioCategory>
    {
        internal sealed class State
        {
            public float Volume;
        }

        private readonly State state;

        internal AudioCategory(State state)
        {
            this.state = state;
        }

        // A default category belongs to no engine and keeps no volume.
        public void SetVolume(float volume)
        {
            if (state != null)
                state.Volume = volume;
        }

        public bool Equals(AudioCategory other)
        {
            return state == other.state;
        }

        public override bool Equals(object obj)
        {
            return obj is AudioCategory && Equals((AudioCategory)obj);
        }

        public override int GetHashCode()
        {
            return state == null ? 0 : state.GetHashCode();
        }

        public static bool operator ==(AudioCategory value1, AudioCategory value2)
        {
            return value1.Equals(value2);
        }

        public static bool operator !=(AudioCategory value1, AudioCategory value2)
        {
            return !value1.Equals(value2);
        }
    }
}
