// Stand-in for XNA Framework 3.x: the keyboard, read from the terminal.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        None = 0,
        Back = 8,
        Tab = 9,
        Enter = 13,
        Escape = 27,
        Space = 32,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public struct KeyboardState
    {
        private Keys[] pressedKeys;

        public KeyboardState(params Keys[] keys)
        {
            pressedKeys = keys == null ? null : (Keys[])keys.Clone();
        }

        public bool IsKeyDown(Keys key)
        {
            return pressedKeys != null && Array.IndexOf(pressedKeys, key) >= 0;
        }

        public bool IsKeyUp(Keys key)
        {
            return !IsKeyDown(key);
        }
    }

    /// <summary>
    /// The characters read from standard input (a terminal or redirected input alike) become the
    /// keys that are down during the next frame, and up again in the frame after. A background
    /// thread reads Console.In into a queue; each frame Game.Run calls NextFrame, which starts a
    /// new reading thread when Console.In has been replaced (Console.SetIn) and moves the queued
    /// keys into the state GetState returns.
    /// </summary>
    public static class Keyboard
    {
        private static ConcurrentQueue<Keys> typedKeys = new ConcurrentQueue<Keys>();
        private static KeyboardState state;
        private static TextReader input;

        public static KeyboardState GetState()
        {
            return state;
        }

        internal static void NextFrame()
        {
            TextReader reader = Console.In;
            if (reader != input)
            {
                input = reader;
                Thread thread = new Thread(() => ReadKeys(reader));
                thread.IsBackground = true;
                thread.Start();
            }

            List<Keys> keys = new List<Keys>();
            Keys key;
            while (typedKeys.TryDequeue(out key))
            {
                if (!keys.Contains(key))
                    keys.Add(key);
            }
            state = new KeyboardState(keys.ToArray());
        }

        private static void ReadKeys(TextReader reader)
        {
            int c;
            while ((c = reader.Read()) >= 0)
            {
                Keys key = ToKey((char)c);
                if (key != Keys.None)
                    typedKeys.Enqueue(key);
            }
        }

        private static Keys ToKey(char c)
        {
            if (c >= 'a' && c <= 'z')
                return Keys.A + (c - 'a');
            if ((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
                return (Keys)c;
            switch (c)
            {
                case '\n':
                case '\r':
                    return Keys.Enter;
                case ' ':
                    return Keys.Space;
                case '\t':
                    return Keys.Tab;
                case '\b':
                case (char)127:
                    return Keys.Back;
                case (char)27:
                    return Keys.Escape;
            }
            return Keys.None;
        }
    }
}
