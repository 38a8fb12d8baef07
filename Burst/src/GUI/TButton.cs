/*
 * Draws and tracks the state of one skinned GUI button, with optional text and a focus overlay.
 * Construction stores the target rectangle, loads source rectangles from the manager's named bound
 * and lays out the destination slices. The bound is drawn either as three slices (fixed-width caps
 * with a stretched middle) or as one stretched image. Press, Release, Focus and LostFocus change
 * the pressed and focused flags and invoke replaceable delegate handlers. Draw reads those flags
 * every frame to choose tint and text colors, so state changes show on the next frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.GUI
{
    public class TButton
    {
        // the number means the order of drawing
        // 1 2 3
        private Rectangle mSrcRect1, mSrcRect2, mSrcRect3;
        /// <summary>
        /// mDestRect is the whole button on screen; the numbered rectangles are its slices, derived
        /// from it by UpdateDestRect.
        /// </summary>
        private Rectangle mDestRect, mDestRect1, mDestRect2, mDestRect3;
        private bool mIsEnabled = true;
        private bool mIsFocused = false;
        private bool mIsPressed = false;
        /// <summary>
        /// Length of the current bound's rectangle array, set by SetButtonBoundName; Draw paints
        /// the skin only for 3 and 1, and with any other value it still draws the focus image and
        /// text.
        /// </summary>
        private int mDrawCount = 3;

        #region Button Event

        public delegate void TButtonEvent(TButton button);
        public delegate void TButtonPressEvent(TButton button, PlayerIndex playerIndex);
        private TButtonPressEvent mPressEvent;
        private TButtonEvent mReleaseEvent;
        private TButtonEvent mFocusEvent;
        private TButtonEvent mLostFocusEvent;

        #endregion

        private TGUIManager mGuiManager;
        private string mButtonBoundName;
        private int mSkinID;
        private string mText = "";
        /// <summary>
        /// Floored center of mDestRect, cached by UpdateDestRect and used as the anchor for text
        /// placement.
        /// </summary>
        private Vector2 mCenter = Vector2.Zero;

        #region User Index

        private int mUserIndex = 0;
        private int mUserIndex2 = 0;
        private int mUserIndex3 = 0;

        #endregion

        #region Color

        /// <summary>
        /// When true, mCustomColor tints the skin in every state, ahead of the disabled, pressed,
        /// focused and normal colors; text colors still follow the state.
        /// </summary>
        private bool mIsUseCustomColor = false;
        private Color mNormalColor = new Color(200, 200, 200);
        private Color mPressedColor = Color.White;
        private Color mFocusedColor = Color.White;
        private Color mDisabledColor = new Color(100, 100, 100);
        private Color mCustomColor = Color.BurlyWood;

        #endregion

        #region Text

        private Color mNormalTextColor = Color.White;
        private Color mPressedTextColor = Color.Black;
        private Color mFocusedTextColor = Color.Black;
        private Color mDisabledTextColor = Color.Gray;

        #endregion

        #region Text Align Mode

        private TextAlignMode mTextAlignMode;
        #endregion

        #region Focus Image

        private bool mHasFocusTexture = false;
        private int mFocusSkinID;
        private Rectangle mFocusImgSrcRect;
        /// <summary>
        /// Each field is added to the matching field of mDestRect, so an offset of (-4,-4,8,8)
        /// draws the focus image 4 pixels beyond every edge.
        /// </summary>
        private Rectangle mFocusImgRectOffset;

        #endregion

        #region tag

        private object mTag;

        #endregion

        /// <summary>
        /// 这个button有组成它的3个部分，根据button的bound的设置来决定
        /// </summary>
        /// <param name="guiManager">为了能够使用里面的图表和blend状态</param>
        /// <param name="buttonBoundName">用来切换srcbound的使用，目前只有一个Texture图档，但可以用這种方法切换bound會是比較有彈性</param>
        /// <param name="destRect">在屏幕顯示出的大小</param>
        public TButton(TGUIManager guiManager, string buttonBoundName, Rectangle destRect)
        {
            mGuiManager = guiManager;
            mDestRect = destRect;
            SetButtonBoundName(buttonBoundName);
            SetupDefaultCallback();
            UpdateDestRect();
        }

        public TButton(TGUIManager guiManager, string buttonBoundName, Rectangle destRect, int skinID)
        {
            mGuiManager = guiManager;
            mDestRect = destRect;
            mSkinID = skinID;
            SetButtonBoundName(buttonBoundName);
            SetupDefaultCallback();

            UpdateDestRect();
        }

        public TButton(TGUIManager guiManager, string buttonBoundName, Rectangle destRect, int skinID, string text)
        {
            mGuiManager = guiManager;
            mDestRect = destRect;
            mSkinID = skinID;
            mText = text;
            SetButtonBoundName(buttonBoundName);
            SetupDefaultCallback();
            UpdateDestRect();
        }

        /// <summary>
        /// Gives each event an empty handler, so Press, Release, Focus and LostFocus can invoke the
        /// delegates without a null check; the event properties replace these handlers.
        /// </summary>
        private void SetupDefaultCallback()
        {
            mPressEvent = OnPressed;
            mReleaseEvent = OnRelease;
            mFocusEvent = OnFocus;
            mLostFocusEvent = OnLostFocus;
        }

        /// <summary>
        /// Draws the skin, then the focus image, then the text, so text lands on top. Tint
        /// precedence is custom color, then disabled, pressed, focused, normal, so a disabled
        /// button keeps the disabled color even while pressed or focused.
        /// </summary>
        public void Draw(float dt)
        {
            SpriteBatch spriteBatch = mGuiManager.SpriteBatch;
            Texture2D skin = mGuiManager.GetSkin(mSkinID);

            if (mDrawCount == 3)
            {
                if (mIsUseCustomColor)
                {
                    spriteBatch.Draw(skin, mDestRect1, mSrcRect1, mCustomColor);
                    spriteBatch.Draw(skin, mDestRect2, mSrcRect2, mCustomColor);
                    spriteBatch.Draw(skin, mDestRect3, mSrcRect3, mCustomColor);
                }
                else
                {
                    if (!mIsEnabled)
                    {
                        spriteBatch.Draw(skin, mDestRect1, mSrcRect1, mDisabledColor);
                        spriteBatch.Draw(skin, mDestRect2, mSrcRect2, mDisabledColor);
                        spriteBatch.Draw(skin, mDestRect3, mSrcRect3, mDisabledColor);
                    }
                    else if (mIsPressed)
                    {
                        spriteBatch.Draw(skin, mDestRect1, mSrcRect1, mPressedColor);
                        spriteBatch.Draw(skin, mDestRect2, mSrcRect2, mPressedColor);
                        spriteBatch.Draw(skin, mDestRect3, mSrcRect3, mPressedColor);
                    }
                    else if (mIsFocused)
                    {
                        spriteBatch.Draw(skin, mDestRect1, mSrcRect1, mFocusedColor);
                        spriteBatch.Draw(skin, mDestRect2, mSrcRect2, mFocusedColor);
                        spriteBatch.Draw(skin, mDestRect3, mSrcRect3, mFocusedColor);
                    }
                    else
                    {
                        spriteBatch.Draw(skin, mDestRect1, mSrcRect1, mNormalColor);
                        spriteBatch.Draw(skin, mDestRect2, mSrcRect2, mNormalColor);
                        spriteBatch.Draw(skin, mDestRect3, mSrcRect3, mNormalColor);
                    }
                }
            }
            else if (mDrawCount == 1)
            {
                if (mIsUseCustomColor)
                {
                    spriteBatch.Draw(skin, mDestRect, mSrcRect1, mCustomColor);
                }
                else
                {
                    if (!mIsEnabled) spriteBatch.Draw(skin, mDestRect, mSrcRect1, mDisabledColor);
                    else if (mIsPressed) spriteBatch.Draw(skin, mDestRect, mSrcRect1, mPressedColor);
                    else if (mIsFocused) spriteBatch.Draw(skin, mDestRect, mSrcRect1, mFocusedColor);
                    else spriteBatch.Draw(skin, mDestRect, mSrcRect1, mNormalColor);
                }
            }

            // The overlay comes from its own skin ID and is drawn untinted, only while the button
            // is focused.
            if (mIsFocused && mHasFocusTexture)
            {
                Rectangle img = new Rectangle(mDestRect.X + mFocusImgRectOffset.X, 
                    mDestRect.Y + mFocusImgRectOffset.Y, 
                    mDestRect.Width + mFocusImgRectOffset.Width, 
                    mDestRect.Height + mFocusImgRectOffset.Height);
                spriteBatch.Draw(mGuiManager.GetSkin(mFocusSkinID), img, mFocusImgSrcRect, Color.White);
            }
            
            if (mText.Length > 0)
            {
                // Places the text's middle on mCenter, then shifts it back by the manager's
                // TextOffset; text measuring 40x12 with center (60,35) and a zero offset starts at
                // (40,29).
                if (mTextAlignMode == TextAlignMode.Center)
                {
                    Vector2 half = mGuiManager.Font.MeasureString(mText) / 2;
                    Vector2 textOffset = mGuiManager.TextOffset;
                    half.X += textOffset.X;
                    half.Y += textOffset.Y;
                    
                    if (!IsEnabled) spriteBatch.DrawString(mGuiManager.Font, mText, mCenter - half, mDisabledTextColor);
                    else if (IsPressed) spriteBatch.DrawString(mGuiManager.Font, mText, mCenter - half, mPressedTextColor);
                    else if (IsFocused) spriteBatch.DrawString(mGuiManager.Font, mText, mCenter - half, mFocusedTextColor);
                    else spriteBatch.DrawString(mGuiManager.Font, mText, mCenter - half, mNormalTextColor);
                }
                else if (mTextAlignMode == TextAlignMode.Left)
                {
                    Vector2 half = mGuiManager.Font.MeasureString(mText) / 2;
                    // Five pixels in from the left edge, vertically centered and one pixel lower.
                    Vector2 textPosition = new Vector2(mDestRect.Left + 5, mCenter.Y - half.Y + 1);
                    if (!IsEnabled) spriteBatch.DrawString(mGuiManager.Font, mText, textPosition, mDisabledTextColor);
                    else if (IsPressed) spriteBatch.DrawString(mGuiManager.Font, mText, textPosition, mPressedTextColor);
                    else if (IsFocused) spriteBatch.DrawString(mGuiManager.Font, mText, textPosition, mFocusedTextColor);
                    else spriteBatch.DrawString(mGuiManager.Font, mText, textPosition, mNormalTextColor);
                }
                else if (mTextAlignMode == TextAlignMode.Right)
                {
                    Vector2 textSize = mGuiManager.Font.MeasureString(mText);
                    // The right edge of the text sits flush with the button's right edge, with no
                    // padding.
                    Vector2 textPosition = new Vector2(mDestRect.Right - textSize.X, mCenter.Y - textSize.Y * 0.5f + 1);
                    if (!IsEnabled) spriteBatch.DrawString(mGuiManager.Font, mText, textPosition, mDisabledTextColor);
                    else if (IsPressed) spriteBatch.DrawString(mGuiManager.Font, mText, textPosition, mPressedTextColor);
                    else if (IsFocused) spriteBatch.DrawString(mGuiManager.Font, mText, textPosition, mFocusedTextColor);
                    else spriteBatch.DrawString(mGuiManager.Font, mText, textPosition, mNormalTextColor);
                }
            }
        }

        /// <summary>
        /// Paints the skin in plain white with caller-supplied source rectangles over the slice
        /// layout already computed, ignoring state, text and focus image. It draws nothing for null
        /// or for arrays of any length other than 3 or 1, and slice widths still come from the
        /// bound's own source rectangles.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Texture2D skin, Rectangle[] srcRect)
        {
            if (srcRect != null)
            {
                if (srcRect.Length == 3)
                {
                    spriteBatch.Draw(skin, mDestRect1, srcRect[0], Color.White);
                    spriteBatch.Draw(skin, mDestRect2, srcRect[1], Color.White);
                    spriteBatch.Draw(skin, mDestRect3, srcRect[2], Color.White);
                }
                else if (srcRect.Length == 1)
                {
                    spriteBatch.Draw(skin, mDestRect, srcRect[0], Color.White);
                }
            }
        }
        /// <summary>
        /// 在destRect改变，或者button的大小、位置初使化的时候调用
        /// </summary>
        private void UpdateDestRect()
        {
            // The caps keep their source widths and the middle stretches over the rest: width 200
            // with caps 10 and 12 puts slices at X (width 10), X+10 (width 178) and X+188 (width
            // 12).
            if (mDrawCount == 3)
            {
                mDestRect1 = new Rectangle(mDestRect.X, mDestRect.Y, mSrcRect1.Width, mDestRect.Height);
                int space = mDestRect.Width - mSrcRect1.Width - mSrcRect3.Width;
                mDestRect2 = new Rectangle(mDestRect.X + mSrcRect1.Width, mDestRect.Y, space, mDestRect.Height);
                mDestRect3 = new Rectangle(mDestRect.X + mSrcRect1.Width + space, mDestRect.Y, mSrcRect3.Width, mDestRect.Height);
            }

            // Flooring keeps text on whole pixels: a rectangle (10,20,101,31) gives (60.5,35.5),
            // stored as (60,35).
            mCenter = new Vector2(mDestRect.X + mDestRect.Width / 2f, mDestRect.Y + mDestRect.Height / 2f);
            mCenter.X = (float)Math.Floor(mCenter.X);
            mCenter.Y = (float)Math.Floor(mCenter.Y);
        }

        /// <summary>
        /// Swaps the source rectangles the skin is cut from and then re-lays out the slices. The
        /// array's length becomes mDrawCount, so the manager's entry for the name decides between
        /// three-slice and single-image drawing; for other lengths the previous source rectangles
        /// stay.
        /// </summary>
        public void SetButtonBoundName(string name)
        {
            mButtonBoundName = name;
            Rectangle[] bounds = mGuiManager.GetButtonBounds(mButtonBoundName);

            if (bounds.Length == 3)
            {
                mSrcRect1 = bounds[0];
                mSrcRect2 = bounds[1];
                mSrcRect3 = bounds[2];
            }
            else if (bounds.Length == 1)
            {
                mSrcRect1 = bounds[0];
                mDestRect1 = mDestRect;         // 因為Congtent不會preerved，所以需要這麽做來落實改變
            }

            mDrawCount = bounds.Length;         // 改變繪製次數
            UpdateDestRect();
        }
        public void SetDestBound(Rectangle destRect)
        {
            mDestRect = destRect;
            UpdateDestRect();
        }
        /// <summary>
        /// Sets the slices directly without changing mDestRect or mCenter; in three-slice mode the
        /// next UpdateDestRect, run by any size, position or bound change, recomputes them.
        /// </summary>
        public void SetDestBounds(Rectangle destRect1, Rectangle destRect2, Rectangle destRect3)
        {
            mDestRect1 = destRect1;
            mDestRect2 = destRect2;
            mDestRect3 = destRect3;
        }
        /// <summary>
        /// 只改變buttonX的寬度
        /// </summary>
        /// <param name="width"></param>
        public void SetWidth(int width)
        {
            mDestRect.Width = width;
            UpdateDestRect();
        }
        /// <summary>
        /// 只改變xOffset
        /// </summary>
        /// <param name="xOffset"></param>
        public void SetXOffset(int xOffset)
        {
            // Relative move: the offset is added to the current X, so SetXOffset(-20) on X 100
            // gives 80, and repeated calls add up.
            mDestRect.X += xOffset;
            UpdateDestRect();
        }
        /// <summary>
        /// Nothing in this class clears mHasFocusTexture, so once set the overlay shows on every
        /// focused frame.
        /// </summary>
        public void SetFocusImage(ref Rectangle srcRect, ref Rectangle rectOffset, int skinID)
        {
            mFocusImgSrcRect = srcRect;
            mFocusImgRectOffset = rectOffset;
            mFocusSkinID = skinID;
            mHasFocusTexture = true;
        }
        /// <summary>
        /// The flag is set before the handler runs, so a handler reading IsPressed sees true;
        /// IsEnabled is not consulted here.
        /// </summary>
        public void Press(PlayerIndex playerIndex)
        {
            mIsPressed = true;
            mPressEvent(this, playerIndex);
        }
        public void Release()
        {
            // Only a pressed button fires the release handler, so a repeated Release or one after
            // LostFocus raises nothing.
            if (mIsPressed)
            {
                mIsPressed = false;
                mReleaseEvent(this);
            }
        }
        public void Focus()
        {
            mIsFocused = true;
            mFocusEvent(this);
        }
        public void LostFocus()
        {
            // Clears the pressed state without firing the release handler, so a press ended by
            // focus loss produces no release event.
            mIsPressed = false;
            mIsFocused = false;
            mLostFocusEvent(this);
        }
        #region Callback Method

        private void OnPressed(TButton button, PlayerIndex playerIndex)
        {
        }
        private void OnRelease(TButton button)
        {
        }
        private void OnFocus(TButton button) 
        {
        }
        private void OnLostFocus(TButton button) 
        {
        }

        #endregion

        #region Properties

        public Rectangle DestRect
        {
            get { return mDestRect; }
            set { mDestRect = value; UpdateDestRect(); }
        }
        public Point Center
        {
            // Integer center computed from mDestRect on every read, separate from the floored
            // mCenter used for text.
            get { return mDestRect.Center; }
        }
        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set { mIsEnabled = value; }
        }
        /// <summary>
        /// Setting IsFocused or IsPressed directly changes what Draw shows but fires no handler;
        /// Focus, LostFocus, Press and Release do.
        /// </summary>
        public bool IsFocused
        {
            get { return mIsFocused; }
            set { mIsFocused = value; }
        }
        public bool IsPressed
        {
            get { return mIsPressed; }
            set { mIsPressed = value; }
        }
        public TButtonPressEvent PressEvent
        {
            get { return mPressEvent; }
            set { mPressEvent = value; }
        }
        public TButtonEvent ReleaseEvent
        {
            get { return mReleaseEvent; }
            set { mReleaseEvent = value; }
        }
        public TButtonEvent FocusEvent
        {
            get { return mFocusEvent; }
            set { mFocusEvent = value; }
        }
        public TButtonEvent LostFocusEvent
        {
            get { return mLostFocusEvent; }
            set { mLostFocusEvent = value; }
        }
        public string ButtonBoundName
        {
            get { return mButtonBoundName; }
        }
        /// <summary>
        /// Setting this alone does not reload source rectangles or recompute slices;
        /// SetButtonBoundName keeps them consistent.
        /// </summary>
        public int DrawCount
        {
            get { return mDrawCount; }
            set { mDrawCount = value; }
        }
        public int SkinID
        {
            get { return mSkinID; }
            set { mSkinID = value; }
        }
        /// <summary>
        /// Draw reads Length on this value, so it has to stay non-null.
        /// </summary>
        public string ButtonText
        {
            get { return mText; }
            set { mText = value; }
        }
        public int UserIndex
        {
            get { return mUserIndex; }
            set { mUserIndex = value; }
        }
        public int UserIndex2
        {
            get { return mUserIndex2; }
            set { mUserIndex2 = value; }
        }
        public int UserIndex3
        {
            get { return mUserIndex3; }
            set { mUserIndex3 = value; }
        }
        public bool IsUseCustomColor
        {
            get { return mIsUseCustomColor; }
            set { mIsUseCustomColor = value; }
        }
        public Color CustomColor
        {
            get { return mCustomColor; }
            set { mCustomColor = value; }
        }
        public Color NormalColor
        {
            get { return mNormalColor; }
            set { mNormalColor = value; }
        }
        public Color PressedColor
        {
            get { return mPressedColor; }
            set { mPressedColor = value; }
        }
        public Color FocusedColor
        {
            get { return mFocusedColor; }
            set { mFocusedColor = value; }
        }
        public Color DisabledColor
        {
            get { return mDisabledColor; }
            set { mDisabledColor = value; }
        }
        public Color NormalTextColor
        {
            get { return mNormalTextColor; }
            set { mNormalTextColor = value; }
        }
        public Color PressedTextColor
        {
            get { return mPressedTextColor; }
            set { mPressedTextColor = value; }
        }
        public Color FocusedTextColor
        {
            get { return mFocusedTextColor; }
            set { mFocusedTextColor = value; }
        }
        public Color DisabledTextColor
        {
            get { return mDisabledTextColor; }
            set { mDisabledTextColor = value; }
        }
        public TextAlignMode TextAlignMode
        {
            get { return mTextAlignMode; }
            set { mTextAlignMode = value; }
        }
        public object Tag
        {
            get { return mTag; }
            set { mTag = value; }
        }
        #endregion
    }
}
