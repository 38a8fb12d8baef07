/*
 * Keeps an ordered list of TButton objects built on one TGUIManager, places new ones in a row or
 * column, draws them in list order and tracks one focused button by both index and reference.
 * Layout either takes an explicit first rectangle and margin (AddButtons) or grows from LeftTop,
 * ButtonSize and ButtonMargin, offset by how many buttons already exist. FocusNext and
 * FocusPrevious either wrap around or, when IsCircular is false, stay put and report the edge
 * through ReachBoundEvent. The focus methods set index and reference together; the
 * CurrentFocusIndex setter and the Buttons list do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.GUI
{
    public class TButtonGroup
    {
        /// <summary>
        /// Receives the side that was hit: Left or Right for a horizontal group, Up or Down
        /// otherwise.
        /// </summary>
        public delegate void TReachBoundEvent(TDirection direction);

        #region Declare variables
        private TGUIManager mGuiManager;
        private List<TButton> mButtons = new List<TButton>();
        /// <summary>
        /// The focused button and its position in mButtons. Focus methods set both together, but
        /// mFocusButton can be null while the index still holds its last value.
        /// </summary>
        private TButton mFocusButton;
        private int mCurrentFocusIndex = 0;
        /// <summary>
        /// When true, moving past either end wraps to the other end. When false, the move is
        /// refused and ReachBoundEvent fires instead.
        /// </summary>
        private bool mIsCircular = true;
        private bool mCanFocus = true;
        private bool mCanMoveToNextGroupByOppoDirection = true;

        /// <summary>
        /// Only decides which directions ReachBoundEvent reports; the layout methods take their own
        /// direction argument.
        /// </summary>
        private TButtonDirection mButtonDirection = new TButtonDirection();

        //button property
        private Point mLeftTop;
        /// <summary>
        /// Together with mLeftTop, read only by CreateButtonHorizontal and CreateButtonVertical.
        /// Size is the width and height of every created button, and margin is the gap added per
        /// step along the chosen axis.
        /// </summary>
        private Point mButtonSize;
        private Point mButtonMargin;

        private TReachBoundEvent mReachBoundEvent;
        #endregion

        #region Constructor and Destructor
        public TButtonGroup(TGUIManager guiManager)
        {
            this.mGuiManager = guiManager;
        }
        #endregion

        public void Draw(float dt)
        {
            for (int i = 0; i < this.mButtons.Count; ++i)
            {
                this.mButtons[i].Draw(dt);
            }
        }

        #region Insert and Remove methods
        public void AddButton(TButton button)
        {
            this.mButtons.Add(button);
        }

        public void AddButton(int index, TButton button)
        {
            this.mButtons.Insert(index, button);
        }

        /// <summary>
        /// Creates one button per entry in texts, each the size of firstButtonBound. Buttons step
        /// by width plus margin along X for Horizontal, or by height plus margin along Y otherwise.
        /// For example, a 100-wide first bound at X=20 with margin 10 puts three buttons at X=20,
        /// 130 and 240. An empty texts array adds nothing.
        /// </summary>
        public void AddButtons(Rectangle firstButtonBound, int margin, string buttonBoundName,
                               int skinID, string[] texts, TButtonDirection buttonDirection)
        {
            //水平摆放
            if (buttonDirection == TButtonDirection.Horizontal)
            {
                int buttonSpacing = firstButtonBound.Width + margin;

                for (int i = 0; i < texts.Length; ++i)
                {
                    Rectangle buttonRect = new Rectangle(firstButtonBound.X + i * buttonSpacing,
                                                         firstButtonBound.Y,
                                                         firstButtonBound.Width,
                                                         firstButtonBound.Height);
                    var btn = new TButton(this.mGuiManager, buttonBoundName, buttonRect, skinID, texts[i]);
                    this.AddButton(btn);
                }
            }
            else //按垂直摆放
            {
                int buttonSpacing = firstButtonBound.Height + margin;

                for (int i = 0; i < texts.Length; ++i)
                {
                    Rectangle buttonRect = new Rectangle(firstButtonBound.X, firstButtonBound.Y + i * buttonSpacing,
                                                         firstButtonBound.Width,
                                                         firstButtonBound.Height);
                    var btn = new TButton(this.mGuiManager, buttonBoundName, buttonRect, skinID, texts[i]);
                    this.AddButton(btn);
                }
            }
        }

        public void RemoveButton(TButton button)
        {
            // Clearing the reference first stops the Focus call below from sending LostFocus to a
            // button that is no longer in the group.
            if (this.mFocusButton == button)
            {
                this.mFocusButton = null;
            }
            this.mButtons.Remove(button);
            // Focus moves to the first remaining button, even if a different button held focus.
            // With no buttons left it does nothing, so mFocusButton stays null if the removed one
            // was focused.
            Focus();
        }

        public void RemoveAllButtons()
        {
            // Only the reference is cleared, and no TButton is told it lost focus. The index is
            // reset so navigation afterwards starts from 0.
            this.LostFocus();
            this.mCurrentFocusIndex = 0;
            this.mButtons.Clear();
        }
        #endregion

        #region Get specific button
        /// <summary>
        /// Indexes the list directly, so an index outside 0..ButtonCount-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public TButton GetButton(int index)
        {
            return this.mButtons[index];
        }
        #endregion

        #region Create button directly
        /// <summary>
        /// Appends one button after those already in the list, along the chosen axis, using
        /// LeftTop, ButtonSize and ButtonMargin with skin 0.
        /// </summary>
        public TButton CreateButton(string buttonBoundName, string text, TButtonDirection buttonDirection)
        {
            if (buttonDirection == TButtonDirection.Horizontal)
            {
                return this.CreateButtonHorizontal(buttonBoundName, text);
            }
            else
            {
                return this.CreateButtonVertical(buttonBoundName, text);
            }
        }
        /// <summary>
        /// The Y offset is the current button count times (height + vertical margin), so buttons
        /// added earlier by any method shift the new one. With LeftTop (50,40), ButtonSize
        /// (120,30), ButtonMargin.Y 8 and two buttons present, the new one lands at (50,116).
        /// </summary>
        public TButton CreateButtonVertical(string buttonBoundName, string text)
        {

            Rectangle buttonRect = new Rectangle(this.mLeftTop.X,
                                                 this.mLeftTop.Y + this.mButtons.Count * (this.mButtonSize.Y + this.mButtonMargin.Y),
                                                 this.mButtonSize.X, this.mButtonSize.Y);
            var btn = new TButton(this.mGuiManager, buttonBoundName, buttonRect, 0, text);
            this.mButtons.Add(btn);
            return btn;
        }

        /// <summary>
        /// Mirrors CreateButtonVertical along X: the left edge is LeftTop.X + count * (ButtonSize.X
        /// + ButtonMargin.X), and the top stays at LeftTop.Y.
        /// </summary>
        public TButton CreateButtonHorizontal(string buttonBoundName, string text)
        {
            Rectangle buttonRect = new Rectangle(this.mLeftTop.X + this.mButtons.Count * (this.mButtonSize.X + this.mButtonMargin.X),
                                                 this.mLeftTop.Y,
                                                 this.mButtonSize.X, this.mButtonSize.Y);
            TButton btn = new TButton(this.mGuiManager, buttonBoundName, buttonRect, 0, text);
            this.mButtons.Add(btn);
            return btn;
        }
        #endregion

        #region Focus methods
        /// <summary>
        /// Moves focus to index 0, telling the old focused button it lost focus before telling the
        /// first one it gained it. An empty group is left unchanged.
        /// </summary>
        public void Focus()
        {
            if (this.mButtons.Count > 0)
            {
                if (this.mFocusButton != null)
                {
                    this.mFocusButton.LostFocus();
                }
                this.mCurrentFocusIndex = 0;
                this.mFocusButton = this.mButtons[0];
                this.mFocusButton.Focus();
            }
        }

        /// <summary>
        /// Sets the index and reference only, without calling Focus or LostFocus on any TButton. An
        /// index at or past the end clamps to the last button, so 7 in a group of 3 selects index
        /// 2. A negative index throws from the list indexer, and an empty group is left unchanged.
        /// </summary>
        public void Focus(int index)
        {
            if (this.mButtons.Count > 0)
            {
                if (this.mButtons.Count <= index)
                {
                    this.mCurrentFocusIndex = this.mButtons.Count - 1;
                    this.mFocusButton = this.mButtons[this.mButtons.Count - 1];
                    return;
                }
                this.mCurrentFocusIndex = index;
                this.mFocusButton = this.mButtons[index];
            }
        }

        /// <summary>
        /// Release is sent to the current button before moving, even when the move is then refused.
        /// At index 0 a circular group wraps to the last button. Otherwise the index and focus
        /// stay, and ReachBoundEvent, if set, receives Left or Up depending on ButtonDirection.
        /// </summary>
        public void FocusPrevious()
        {
            if (this.mButtons.Count < 1)
            {
                return;
            }
            if (this.mFocusButton != null)
            {
                this.mFocusButton.Release();
            }
            if (this.mCurrentFocusIndex > 0)
            {
                --this.mCurrentFocusIndex;
                this.mFocusButton = this.mButtons[this.mCurrentFocusIndex];
            }
            else if (this.mIsCircular) //wrap up
            {
                this.mCurrentFocusIndex = this.mButtons.Count - 1;
                this.mFocusButton = this.mButtons[this.mCurrentFocusIndex];
            }
            else //reach boundary!
            {
                if (this.mReachBoundEvent != null)
                {
                    this.mReachBoundEvent(this.mButtonDirection == TButtonDirection.Horizontal
                                              ? TDirection.Left
                                              : TDirection.Up);
                }
            }
        }

        /// <summary>
        /// Follows the same rules as FocusPrevious in the other direction. From the last index it
        /// wraps to 0 when circular, or reports Right or Down through ReachBoundEvent and keeps the
        /// current focus.
        /// </summary>
        public void FocusNext()
        {
            if (this.mButtons.Count < 1)
            {
                return;
            }
            if (this.mFocusButton != null)
            {
                this.mFocusButton.Release();
            }
            if (this.mCurrentFocusIndex < this.mButtons.Count - 1)
            {
                ++this.mCurrentFocusIndex;
                this.mFocusButton = this.mButtons[this.mCurrentFocusIndex];
            }
            else if (this.mIsCircular) //warp up
            {
                this.mCurrentFocusIndex = 0;
                this.mFocusButton = this.mButtons[0];
            }
            else //Reach boundary!
            {
                if (this.mReachBoundEvent != null)
                {
                    this.mReachBoundEvent(this.mButtonDirection == TButtonDirection.Horizontal
                                              ? TDirection.Right
                                              : TDirection.Down);
                }
            }
        }

        /// <summary>
        /// Drops the reference without notifying the button and keeps mCurrentFocusIndex. A
        /// following FocusNext skips Release and continues from the old index.
        /// </summary>
        public void LostFocus()
        {
            this.mFocusButton = null;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the live list, so adding or removing through it bypasses the focus bookkeeping
        /// in RemoveButton.
        /// </summary>
        public List<TButton> Buttons
        {
            get
            {
                return this.mButtons;
            }
        }

        public TButton FocusButton
        {
            get
            {
                return this.mFocusButton;
            }
        }

        public TButtonDirection ButtonDirection
        {
            get
            {
                return this.mButtonDirection;
            }

            set
            {
                this.mButtonDirection = value;
            }
        }

        /// <summary>
        /// Setting this leaves FocusButton unchanged. The next FocusNext or FocusPrevious moves
        /// relative to the new value.
        /// </summary>
        public int CurrentFocusIndex
        {
            get
            {
                return this.mCurrentFocusIndex;
            }

            set
            {
                this.mCurrentFocusIndex = value;
            }
        }

        public bool IsCircular
        {
            get
            {
                return this.mIsCircular;
            }

            set
            {
                this.mIsCircular = value;
            }
        }

        public bool CanMoveToNextGroupByOppoDirection
        {
            get
            {
                return this.mCanMoveToNextGroupByOppoDirection;
            }

            set
            {
                this.mCanMoveToNextGroupByOppoDirection = value;
            }
        }

        public int ButtonCount
        {
            get
            {
                return this.mButtons.Count;
            }
        }

        public bool CanFocus
        {
            get
            {
                return this.mCanFocus;
            }

            set
            {
                this.mCanFocus = value;
            }
        }

        public Point LeftTop
        {
            get
            {
                return this.mLeftTop;
            }

            set
            {
                this.mLeftTop = value;
            }
        }

        public Point ButtonSize
        {
            get
            {
                return this.mButtonSize;
            }

            set
            {
                this.mButtonSize = value;
            }
        }

        public Point ButtonMargin
        {
            get
            {
                return this.mButtonMargin;
            }

            set
            {
                this.mButtonMargin = value;
            }
        }

        /// <summary>
        /// Called synchronously from FocusNext and FocusPrevious when a non-circular group is at an
        /// edge. Null disables the notification.
        /// </summary>
        public TReachBoundEvent ReachBoundEvent
        {
            get
            {
                return this.mReachBoundEvent;
            }

            set
            {
                this.mReachBoundEvent = value;
            }
        }
        #endregion
    }
}
