/*
 * Service contract that exposes a single XNA AudioEngine to its callers.
 */
using Microsoft.Xna.Framework.Audio;

namespace Zalsato.Xna.Framework.Audio
{
    public interface IAudioService
    {
        #region Properties
        AudioEngine AudioEngine { get; }
        #endregion
    }
}
