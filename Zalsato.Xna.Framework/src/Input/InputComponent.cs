/*
 * Samples the keyboard and four gamepads once per game update and keeps both the newest and the
 * previous reading, so the pressed, released, connecting and disconnecting queries compare the
 * two. Initialize registers the component as the IInputService and takes a first reading. Each
 * Update then shifts every current value into its previous slot before reading fresh hardware
 * state. Stick and trigger values are reshaped by a power curve from ThumbStickEase and
 * TriggerEase as they are read, and the queries return these stored values rather than the raw
 * ones. All per-gamepad arrays are indexed 0 to 3, matching PlayerIndex One to Four.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Zalsato.Xna.Framework.Input
{
    /// <summary>
    /// Represents the game input service.
    /// Provides advanced input handling support for the keyboard and gamepad.
    /// </summary>
    public class InputComponent : GameComponent, IInputService
    {
        /// <summary>
        /// Holds the keyboard reading from the latest Update, while previousKeyboardState holds the
        /// one before it; the pair is what IsKeyPressed and IsKeyReleased compare.
        /// </summary>
        private KeyboardState currentKeyboardState;
        private KeyboardState previousKeyboardState;
        /// <summary>
        /// Passed to every GamePad.GetState call; until it is set it holds the enum's default
        /// value, and a change takes effect on the next reading.
        /// </summary>
        private GamePadDeadZone deadZone;
        /// <summary>
        /// Exponents for the power curves in ApplyThumbStickEase and ApplyTriggerEase; an exponent
        /// of 1 leaves values unchanged, so the defaults pass readings through as read.
        /// </summary>
        private float thumbStickEase = 1;
        private float triggerEase = 1;
        /// <summary>
        /// Each array has one slot per player, index 0 for PlayerIndex.One through 3 for
        /// PlayerIndex.Four; an index outside 0 to 3 makes every per-gamepad query throw
        /// IndexOutOfRangeException.
        /// </summary>
        private GamePadState[] currentGamePadState = new GamePadState[4];
        private GamePadState[] previousGamePadState = new GamePadState[4];
        /// <summary>
        /// Eased stick and trigger values are stored apart from the raw states so the queries
        /// return curve-shaped values, and the previous copies keep the ease that was in force when
        /// they were read.
        /// </summary>
        private Vector2[] currentLeftThumbStick = new Vector2[4];
        private Vector2[] previousLeftThumbStick = new Vector2[4];
        private Vector2[] currentRightThumbStick = new Vector2[4];
        private Vector2[] previousRightThumbStick = new Vector2[4];
        private float[] currentLeftTrigger = new float[4];
        private float[] previousLeftTrigger = new float[4];
        private float[] currentRightTrigger = new float[4];
        private float[] previousRightTrigger = new float[4];

        /// <summary>
        /// Creates a new input component and adds to the specified
        /// game's component collection.
        /// </summary>
        /// <param name="game">The instance of the game using the component.</param>
        public InputComponent(Game game) : base(game)
        {
            // Only null is rejected here; registration as the input service waits until
            // Initialize.
            if (game == null)
                throw new ArgumentNullException("game");
        }

        /// <summary>
        /// Gets a value indicating if the specified key is up.
        /// </summary>
        /// <param name="key">The key to test.</param>
        /// <returns>true if the key is up; otherwise false.</returns>
        public bool IsKeyUp(Keys key)
        {
            return this.currentKeyboardState.IsKeyUp(key);
        }
        /// <summary>
        /// Gets a value indicating if the specified key is down.
        /// </summary>
        /// <param name="key">The key to test.</param>
        /// <returns>true if the key is down; otherwise false.</returns>
        public bool IsKeyDown(Keys key)
        {
            return this.currentKeyboardState.IsKeyDown(key);
        }
        /// <summary>
        /// Gets a value indicating if the specified key has just been pressed.
        /// </summary>
        /// <param name="key">The key to test.</param>
        /// <returns>true if the key has been pressed; otherwise false.</returns>
        public bool IsKeyPressed(Keys key)
        {
            // True only on the first Update where the key is down after being up, so a key that is
            // held reports the press once.
            return
                this.currentKeyboardState.IsKeyDown(key) &&
                this.previousKeyboardState.IsKeyUp(key);
        }
        /// <summary>
        /// Gets a value indicating if the specified key has just been released.
        /// </summary>
        /// <param name="key">The key to test.</param>
        /// <returns>true if the key has been released; otherwise false.</returns>
        public bool IsKeyReleased(Keys key)
        {
            return
                this.currentKeyboardState.IsKeyUp(key) &&
                this.previousKeyboardState.IsKeyDown(key);
        }

        /// <summary>
        /// Gets or sets the deadzone that applies to
        /// gamepad thumbstick calculations.
        /// </summary>
        public GamePadDeadZone ThumbStickDeadZone
        {
            get { return this.deadZone; }
            set { this.deadZone = value; }
        }
        /// <summary>
        /// Gets or sets the value that controls how thumbstick
        /// positions are calculated.
        /// </summary>
        public float ThumbStickEase
        {
            // A new ease is applied from the next Update; values already stored keep the curve
            // they were read with.
            get { return this.thumbStickEase; }
            set { this.thumbStickEase = value; }
        }
        /// <summary>
        /// Gets or sets the value that controls how triggers are
        /// calculated.
        /// </summary>
        public float TriggerEase
        {
            get { return this.triggerEase; }
            set { this.triggerEase = value; }
        }

        /// <summary>
        /// Gets a value indicating if the specified gamepad has just been
        /// connected.
        /// </summary>
        /// <param name="index">The gamepad index.</param>
        /// <returns>
        ///     true if the gamepad has just been connected;
        ///     otherwise false.
        /// </returns>
        public bool IsGamePadConnecting(int index)
        {
            // True for just one Update: the first reading in which the pad reports connected after
            // a reading where it did not.
            return
                this.currentGamePadState[index].IsConnected &&
                !this.previousGamePadState[index].IsConnected;
        }
        /// <summary>
        /// Gets a value indicating if the specified gamepad has just been
        /// disconnected.
        /// </summary>
        /// <param name="index">The gamepad index.</param>
        /// <returns>
        ///     true if the gamepad has just been disconnected;
        ///     otherwise false.
        /// </returns>
        public bool IsGamePadDisconnecting(int index)
        {
            return
                !this.currentGamePadState[index].IsConnected &&
                this.previousGamePadState[index].IsConnected;
        }
        /// <summary>
        /// Gets a value indicating if the specified gamepad has been
        /// connected.
        /// </summary>
        /// <param name="index">The gamepad index.</param>
        /// <returns>
        ///     true if the gamepad has been connected;
        ///     otherwise false.
        /// </returns>
        public bool IsGamePadConnected(int index)
        {
            return this.currentGamePadState[index].IsConnected;
        }
        /// <summary>
        /// Gets the left thumbstick value.
        /// </summary>
        /// <returns>The value of the left thumbstick.</returns>
        public Vector2 GetGamePadLeftThumbStick(int index)
        {
            return this.currentLeftThumbStick[index];
        }
        /// <summary>
        /// Gets the left thumbstick value for the previously captured state.
        /// </summary>
        /// <returns>The value of the left thumbstick.</returns>
        public Vector2 GetGamePadLeftThumbStickPrevious(int index)
        {
            return this.previousLeftThumbStick[index];
        }
        /// <summary>
        /// Gets the difference of the left thumbstick value from the last
        /// state, to the current state.
        /// </summary>
        /// <returns>The value of the left thumbstick.</returns>
        public Vector2 GetGamePadLeftThumbStickDelta(int index)
        {
            // Subtracts previous from current, so a stick X that moves from 0.2 to 0.5 gives 0.3.
            return
                this.currentLeftThumbStick[index] -
                this.previousLeftThumbStick[index];
        }
        /// <summary>
        /// Gets the right thumbstick value.
        /// </summary>
        /// <returns>The value of the right thumbstick.</returns>
        public Vector2 GetGamePadRightThumbStick(int index)
        {
            return this.currentRightThumbStick[index];
        }
        /// <summary>
        /// Gets the right thumbstick value for the previously captured state.
        /// </summary>
        /// <returns>The value of the right thumbstick.</returns>
        public Vector2 GetGamePadRightThumbStickPrevious(int index)
        {
            return this.previousRightThumbStick[index];
        }
        /// <summary>
        /// Gets the difference of the right thumbstick value from the last
        /// state, to the current state.
        /// </summary>
        /// <returns>The value of the right thumbstick.</returns>
        public Vector2 GetGamePadRightThumbStickDelta(int index)
        {
            // Uses the same order as the left stick, current minus previous.
            return
                this.currentRightThumbStick[index] -
                this.previousRightThumbStick[index];
        }
        /// <summary>
        /// Gets the left trigger value.
        /// </summary>
        /// <returns>The value of the left trigger.</returns>
        public float GetGamePadLeftTrigger(int index)
        {
            return this.currentLeftTrigger[index];
        }
        /// <summary>
        /// Gets the difference of the left trigger value from the last
        /// state, to the current state.
        /// </summary>
        /// <returns>The value of the left trigger.</returns>
        public float GetGamePadLeftTriggerDelta(int index)
        {
            // Current minus previous, so pulling a trigger further gives a positive value: moving
            // from 0.1 to 0.4 yields 0.3.
            return
                this.currentLeftTrigger[index] -
                this.previousLeftTrigger[index];
        }
        /// <summary>
        /// Gets the right trigger value.
        /// </summary>
        /// <returns>The value of the right trigger.</returns>
        public float GetGamePadRightTrigger(int index)
        {
            return this.currentRightTrigger[index];
        }
        /// <summary>
        /// Gets the difference of the right trigger value from the last
        /// state, to the current state.
        /// </summary>
        /// <returns>The value of the right trigger.</returns>
        public float GetGamePadRightTriggerDelta(int index)
        {
            return
                this.currentRightTrigger[index] -
                this.previousRightTrigger[index];
        }
        /// <summary>
        /// Gets a value indicating if the specified gamepad button is up.
        /// </summary>
        /// <param name="buttons">The gamepad buttons to test.</param>
        /// <returns>true if the button is up; otherwise false.</returns>
        public bool IsGamePadButtonUp(int index, Buttons buttons)
        {
            return this.currentGamePadState[index].IsButtonUp(buttons);
        }
        /// <summary>
        /// Gets a value indicating if the specified gamepad button is down.
        /// </summary>
        /// <param name="buttons">The gamepad buttons to test.</param>
        /// <returns>true if the button is down; otherwise false.</returns>
        public bool IsGamePadButtonDown(int index, Buttons buttons)
        {
            return this.currentGamePadState[index].IsButtonDown(buttons);
        }
        /// <summary>
        /// Gets a value indicating if the specified gamepad button has
        /// just been pressed.
        /// </summary>
        /// <param name="button">The gamepad button to test.</param>
        /// <returns>true if the button has been pressed; otherwise false.</returns>
        public bool IsGamePadButtonPressed(int index, Buttons button)
        {
            // Reads the raw gamepad states, not the eased values, so the ease settings do not
            // affect button edges; true only on the first Update where the button is down after
            // being up.
            return
                this.currentGamePadState[index].IsButtonDown(button) &&
                this.previousGamePadState[index].IsButtonUp(button);
        }
        /// <summary>
        /// Gets a value indicating if the specified gamepad button has
        /// just been released.
        /// </summary>
        /// <param name="button">The gamepad button to test.</param>
        /// <returns>true if the button has been released; otherwise false.</returns>
        public bool IsGamePadButtonReleased(int index, Buttons button)
        {
            return
                this.currentGamePadState[index].IsButtonUp(button) &&
                this.previousGamePadState[index].IsButtonDown(button);
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release unmanaged only.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Locks on the instance so that the check and the removal happen together with
                // respect to other code locking the same object.
                lock (this)
                {
                    // Removes the IInputService registration only when it points at this instance,
                    // leaving a registration by another component in place.
                    if (Game.GetService<IInputService>(false) == this)
                        Game.RemoveService<IInputService>(true);
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Allows the component to perform any initialization it needs to before
        /// starting to run.
        /// </summary>
        public override void Initialize()
        {
            // Registers this component as the game's IInputService before any reading is taken.
            Game.AddService<IInputService>(this, true);

            // Without this initial reading, the first Update would copy default states into the
            // previous slots, so a key held at startup would report as just pressed and a
            // connected pad as just connecting.
            this.currentKeyboardState = Keyboard.GetState();

            this.currentGamePadState[0] = GamePad.GetState(PlayerIndex.One, deadZone);
            this.currentGamePadState[1] = GamePad.GetState(PlayerIndex.Two, deadZone);
            this.currentGamePadState[2] = GamePad.GetState(PlayerIndex.Three, deadZone);
            this.currentGamePadState[3] = GamePad.GetState(PlayerIndex.Four, deadZone);

            // Eases the first readings so the previous stick and trigger values hold real data
            // after the first Update.
            for (int i = 0; i < 4; i ++)
            {
                this.ApplyThumbStickEase(this.currentGamePadState[i].ThumbSticks.Left, ref this.currentLeftThumbStick[i]);
                this.ApplyThumbStickEase(this.currentGamePadState[i].ThumbSticks.Right, ref this.currentRightThumbStick[i]);

                this.currentLeftTrigger[i] = this.ApplyTriggerEase(this.currentGamePadState[i].Triggers.Left);
                this.currentRightTrigger[i] = this.ApplyTriggerEase(this.currentGamePadState[i].Triggers.Right);
            }

            base.Initialize();
        }

        /// <summary>
        /// Allows the component to run logic.
        /// </summary>
        /// <param name="gameTime">The game time since the last frame.</param>
        public override void Update(GameTime gameTime)
        {
            // The base update runs first, and all input reading below happens after it.
            base.Update(gameTime);

            // Current values are copied into previous before any new reading, so previous always
            // holds the last Update's values; reversing the order would make both equal and every
            // edge query false.
            this.previousKeyboardState = this.currentKeyboardState;
            this.currentKeyboardState = Keyboard.GetState();

            for (int i = 0; i < 4; i ++)
            {
                // GamePadState is a struct, so this assignment keeps a separate copy of the old
                // state.
                this.previousGamePadState[i] = this.currentGamePadState[i];

                this.previousLeftThumbStick[i] = this.currentLeftThumbStick[i];
                this.previousRightThumbStick[i] = this.currentRightThumbStick[i];

                this.previousLeftTrigger[i] = this.currentLeftTrigger[i];
                this.previousRightTrigger[i] = this.currentRightTrigger[i];
            }

            // Fresh readings use the dead zone in force now, so a change to ThumbStickDeadZone
            // applies from this Update onward.
            this.currentGamePadState[0] = GamePad.GetState(PlayerIndex.One, deadZone);
            this.currentGamePadState[1] = GamePad.GetState(PlayerIndex.Two, deadZone);
            this.currentGamePadState[2] = GamePad.GetState(PlayerIndex.Three, deadZone);
            this.currentGamePadState[3] = GamePad.GetState(PlayerIndex.Four, deadZone);

            for (int i = 0; i < 4; i++)
            {
                // The ref argument writes the eased stick directly into the array slot.
                this.ApplyThumbStickEase(this.currentGamePadState[i].ThumbSticks.Left, ref this.currentLeftThumbStick[i]);
                this.ApplyThumbStickEase(this.currentGamePadState[i].ThumbSticks.Right, ref this.currentRightThumbStick[i]);

                this.currentLeftTrigger[i] = this.ApplyTriggerEase(this.currentGamePadState[i].Triggers.Left);
                this.currentRightTrigger[i] = this.ApplyTriggerEase(this.currentGamePadState[i].Triggers.Right);
            }
        }

        /// <summary>
        /// Raises each axis's magnitude to thumbStickEase and restores its sign, so the curve is
        /// symmetric around zero. With ease 2, an X of -0.5 becomes 0.25 times -1, that is -0.25.
        /// For a positive ease, any axis within -1 to 1 stays in that range.
        /// </summary>
        private void ApplyThumbStickEase(Vector2 value, ref Vector2 result)
        {
            result.X = (float)Math.Pow(Math.Abs(value.X), this.thumbStickEase) * Math.Sign(value.X);
            result.Y = (float)Math.Pow(Math.Abs(value.Y), this.thumbStickEase) * Math.Sign(value.Y);
        }

        /// <summary>
        /// Applies the same curve to a single value; triggers read from 0 to 1, so with ease 2 a
        /// half-pulled trigger of 0.5 becomes 0.25, and 0 stays 0 because Math.Sign of 0 is 0.
        /// </summary>
        private float ApplyTriggerEase(float value)
        {
            return (float)Math.Pow(Math.Abs(value), this.triggerEase) * Math.Sign(value);
        }
    }
}
