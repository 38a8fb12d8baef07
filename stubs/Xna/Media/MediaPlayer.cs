// Stand-in for XNA Framework 3.x: the media player and songs; it keeps its state and plays no sound.
namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState
    {
        Stopped,
        Playing
    }

    public sealed class Song
    {
        internal Song(string name)
        {
        }
    }

    public static class MediaPlayer
    {
        public static MediaState State { get; private set; }

        // No other application plays music here, so the game always has control.
        public static bool GameHasControl
        {
            get { return true; }
        }

        public static bool IsRepeating { get; set; }

        public static float Volume { get; set; } = 1.0f;

        public static void Play(Song song)
        {
            State = MediaState.Playing;
        }

        public static void Stop()
        {
            State = MediaState.Stopped;
        }
    }
}
