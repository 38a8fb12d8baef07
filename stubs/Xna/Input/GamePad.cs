// Stand-in for XNA Framework 3.x: the game pads; none is connected.
using System;

namespace Microsoft.Xna.Framework.Input
{
    [Flags]
    public enum Buttons
    {
        DPadUp = 1,
        DPadDown = 2,
        DPadLeft = 4,
        DPadRight = 8,
        A = 4096
    }

    public enum GamePadDeadZone
    {
    }

    public struct GamePadThumbSticks
    {
        private Vector2 left;
        private Vector2 right;

        public Vector2 Left { get { return left; } }
        public Vector2 Right { get { return right; } }
    }

    public struct GamePadTriggers
    {
        private float left;
        private float right;

        public float Left { get { return left; } }
        public float Right { get { return right; } }
    }

    /// <summary>
    /// The default state is that of a pad that is not connected.
    /// </summary>
    public struct GamePadState
    {
        private bool isConnected;
        private Buttons buttons;
        private GamePadThumbSticks thumbSticks;
        private GamePadTriggers triggers;

        public bool IsConnected { get { return isConnected; } }
        public GamePadThumbSticks ThumbSticks { get { return thumbSticks; } }
        public GamePadTriggers Triggers { get { return triggers; } }

        public bool IsButtonDown(Buttons button)
        {
            return (buttons & button) == button;
        }

        public bool IsButtonUp(Buttons button)
        {
            return (buttons & button) == 0;
        }
    }

    /// <summary>
    /// Both overloads return a pad that is not connected, with no button down and sticks and
    /// triggers at zero, whatever the arguments; XNA reads the controller.
    /// </summary>
    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return new GamePadState();
        }

        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZone)
        {
            return new GamePadState();
        }
    }
}
