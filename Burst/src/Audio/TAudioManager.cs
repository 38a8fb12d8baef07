/*
 * Plays sound bank cues either as plain 2D sounds or as 3D sounds positioned against one shared
 * listener. Init must run first: it loads the engine, then the wave and sound banks that need it,
 * and applies the stored volume to the Default category. 3D cues are taken from a pool, played and
 * kept in an active list. Each Update advances the engine, reapplies 3D positioning to cues still
 * playing and returns finished ones to the pool. All state is static, so one audio setup serves
 * the whole process.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
namespace Burst.Audio
{
    public sealed class TAudioManager
    {
        private static AudioEngine mAudioEngine;
        private static WaveBank mWaveBank;
        private static SoundBank mSoundBank;
        /// <summary>
        /// Holds its default value until Init fills it, which is why SetSoundVolume only calls
        /// SetVolume once the engine exists.
        /// </summary>
        private static AudioCategory mDefaultCategory = default(AudioCategory);
        /// <summary>
        /// Starting volume; SetSoundVolume keeps it within 0 to 1, and Init applies whatever value
        /// it holds at that time.
        /// </summary>
        private static float mVolume = 0.4f;
        /// <summary>
        /// Every 3D cue is positioned against this one listener, which callers move through the
        /// AudioListener property.
        /// </summary>
        private static AudioListener mAudioListener = new AudioListener();

        // List of 3D cues.
        private static List<TCue3D> mActive3DCues = new List<TCue3D>();
        /// <summary>
        /// Update pushes finished wrappers here with the cue disposed and the emitter cleared, and
        /// CreateCue3D pops them before allocating.
        /// </summary>
        private static Stack<TCue3D> m3DCuePool = new Stack<TCue3D>();

        private TAudioManager()
        {
        }

        /// <summary>
        /// Each name is appended to folder as is, so folder must end with its own path separator.
        /// </summary>
        public static void Init(string folder, string audioEngine, string waveBank, string soundBank)
        {
            // Load the audio engine
            mAudioEngine = new AudioEngine(folder + audioEngine);

            // Load the wave bank
            mWaveBank = new WaveBank(mAudioEngine, folder + waveBank);

            // Load the sound bank
            mSoundBank = new SoundBank(mAudioEngine, folder + soundBank);

            // Create the effect category
            mDefaultCategory = mAudioEngine.GetCategory("Default");
            mDefaultCategory.SetVolume(mVolume);
        }

        public static void Update()
        {
            if(mAudioEngine != null)
            {
                // Have to update the audio engine
                mAudioEngine.Update();

                // i advances only when the cue is kept, because RemoveAt shifts the next cue into
                // slot i.
                for(int i = 0; i < mActive3DCues.Count; )
                {
                    // If the cue is stopped (or doesn't exist)
                    if(mActive3DCues[i].Cue.IsStopped ||
                        !mActive3DCues[i].Cue.IsPlaying || mActive3DCues[i].Cue.IsDisposed)
                    {
                        // Clean up and store in the pool
                        mActive3DCues[i].Cue.Dispose();
                        mActive3DCues[i].Emitter = null;

                        m3DCuePool.Push(mActive3DCues[i]);

                        mActive3DCues.RemoveAt(i);
                    }
                    else
                    {
                        // Reapplying every frame means a moved emitter or listener changes where
                        // the sound is heard.
                        mActive3DCues[i].Cue.Apply3D(mAudioListener, mActive3DCues[i].Emitter);

                        ++i;
                    }
                }
            }
        }

        public static void SetSoundVolume(float volume)
        {
            // For example, 1.5 becomes 1.0 and -0.2 becomes 0.0.
            mVolume = MathHelper.Clamp(volume, 0.0f, 1.0f);

            if(mAudioEngine != null)
                mDefaultCategory.SetVolume(mVolume);
        }

        public static void PlayCue2D(string soundName)
        {
            // No cue object is returned, so a sound started here cannot be stopped or placed in 3D
            // later.
            mSoundBank.PlayCue(soundName);
        }

        /// <summary>
        /// The returned wrapper has no cue attached and is not in the active list; when it comes
        /// from the pool its emitter is null.
        /// </summary>
        public static TCue3D CreateCue3D()
        {
            TCue3D cue3D = null;

            if(m3DCuePool.Count > 0)
            {
                cue3D = m3DCuePool.Pop();
            }
            else
            {
                cue3D = new TCue3D();
            }
            
            return cue3D;
        }

        /// <summary>
        /// Prepares a cue without playing or tracking it, so Update will not position or recycle
        /// it. Pooled wrappers arrive with a null emitter, so a new emitter is made and reset to
        /// the origin, facing forward, with no velocity.
        /// </summary>
        public static TCue3D CreateCue3D(string soundName)
        {
            TCue3D cue3D = CreateCue3D();

            cue3D.Cue = mSoundBank.GetCue(soundName);

            if(cue3D.Emitter == null)
            {
                cue3D.Emitter = new AudioEmitter();
            }

            cue3D.Emitter.Position = Vector3.Zero;
            cue3D.Emitter.Velocity = Vector3.Zero;
            cue3D.Emitter.Forward = Vector3.Forward;
            cue3D.Emitter.Up = Vector3.Up;

            return cue3D;
        }

        public static TCue3D PlayCue3D(string sound, AudioEmitter emitter)
        {
            TCue3D cue3D = CreateCue3D();

            cue3D.Cue = mSoundBank.GetCue(sound);
            // The caller's emitter is used directly, so moving it later moves the sound until
            // Update drops the reference once the cue ends.
            cue3D.Emitter = emitter;
            cue3D.Cue.Apply3D(mAudioListener, cue3D.Emitter);
            cue3D.Cue.Play();

            // Add to the list of active 3D cues
            mActive3DCues.Add(cue3D);

            return cue3D;
        }

        public static TCue3D PlayCue3D(string sound, Vector3 position)
        {
            // Hands its copy of position to the ref overload.
            return PlayCue3D(sound, ref position);
        }

        /// <summary>
        /// Same steps as the emitter overload, but builds its own stationary emitter at position.
        /// </summary>
        public static TCue3D PlayCue3D(string sound, ref Vector3 position)
        {
            TCue3D cue3D = CreateCue3D();

            cue3D.Cue = mSoundBank.GetCue(sound);
            if(cue3D.Emitter == null)
            {
                cue3D.Emitter = new AudioEmitter();
            }

            cue3D.Emitter.Position = position;
            cue3D.Emitter.Velocity = Vector3.Zero;
            cue3D.Emitter.Forward = Vector3.Forward;
            cue3D.Emitter.Up = Vector3.Up;

            cue3D.Cue.Apply3D(mAudioListener, cue3D.Emitter);
            cue3D.Cue.Play();

            // Add to the list of active 3D cues
            mActive3DCues.Add(cue3D);

            return cue3D;
        }

        public static AudioListener AudioListener
        {
            get
            {
                return mAudioListener;
            }
        }

        public static float Volume
        {
            get
            {
                return mVolume;
            }
        }

        public static SoundBank SoundBank
        {
            get
            {
                return mSoundBank;
            }
        }
    }
}
