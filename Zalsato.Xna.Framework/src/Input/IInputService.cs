/*
 * Contract for keyboard and game pad queries, plus settings for thumb stick dead zone and easing.
 * Game pads are chosen by an int index. Thumb sticks report current, previous and delta values as
 * Vector2, while triggers report a current value and a delta as float.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Zalsato.Xna.Framework.Input
{
    public interface IInputService
    {
        #region Properties
        /// <summary>
        /// GamePadDeadZone is XNA's enum that selects how thumb stick values near the centre are
        /// filtered when a GamePadState is read.
        /// </summary>
        GamePadDeadZone ThumbStickDeadZone { get; set; }
        float ThumbStickEase { get; set; }
        float TriggerEase { get; set; }
        #endregion

        #region Methods
        bool IsKeyUp(Keys key);
        bool IsKeyDown(Keys key);
        bool IsKeyPressed(Keys key);
        bool IsKeyReleased(Keys key);

        /// <summary>
        /// Every game pad method takes a plain int index rather than XNA's PlayerIndex.
        /// </summary>
        bool IsGamePadConnecting(int index);
        bool IsGamePadDisconnecting(int index);
        bool IsGamePadConnected(int index);
        /// <summary>
        /// Buttons is XNA's flags enum, so a single call can name several buttons at once.
        /// </summary>
        bool IsGamePadButtonUp(int index, Buttons buttons);
        bool IsGamePadButtonDown(int index, Buttons buttons);
        bool IsGamePadButtonPressed(int index, Buttons button);
        bool IsGamePadButtonReleased(int index, Buttons button);

        Vector2 GetGamePadLeftThumbStick(int index);
        Vector2 GetGamePadLeftThumbStickPrevious(int index);
        /// <summary>
        /// Both sticks have a Previous getter alongside their Delta getter, but the triggers have
        /// only a delta.
        /// </summary>
        Vector2 GetGamePadLeftThumbStickDelta(int index);
        Vector2 GetGamePadRightThumbStick(int index);
        Vector2 GetGamePadRightThumbStickPrevious(int index);
        Vector2 GetGamePadRightThumbStickDelta(int index);
        float GetGamePadLeftTrigger(int index);
        float GetGamePadLeftTriggerDelta(int index);
        float GetGamePadRightTrigger(int index);
        float GetGamePadRightTriggerDelta(int index);
        #endregion
    }
}
