/*
 * Draws a screen layout in a fixed order (background images, button groups, text lines, top
 * images) and moves a single focus among buttons held in button groups. The focus state is three
 * fields kept in step: mFocusButtonGroup, mCurrentGroupIndex and mFocusButton.
 * FocusMoveUp/Down/Left/Right either move within the focused group or call
 * FocusNextGroup/FocusPreviousGroup. Those methods skip groups that cannot take focus by way of
 * FocusGroup, wrap around when IsCircular is set, or else raise FocusReachBoundEvent. Text lines
 * live in four parallel lists that share one index.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.GUI
{
	public class TGUILayout
	{
		public enum TTextEffect
		{
			None = 0,
			BlackOutline
		}

		///////////////////////////////////////////////
		//// Definition

		public delegate void TLayoutEvent(TDirection direction);

		///////////////////////////////////////////////
		//// Member

		// String content
		private List<string>			mTexts = new List<string>();
		/// <summary>
		/// Parallel to mTexts: entry i of each of the four text lists describes the same line, so
		/// every add or remove must touch all four at the same index.
		/// </summary>
		private List<Vector2>			mTextPositions = new List<Vector2>();
		private List<Color>				mTextColors = new List<Color>();
		private List<TTextEffect>		mTextEffects = new List<TTextEffect>();
		/// <summary>
		/// Passed to DrawStringWithOutline for lines whose effect is BlackOutline; lines with no
		/// effect ignore it.
		/// </summary>
		private float					mOutlineOffset = 2.0f;

		// BackgroundImage
		private List<TBackgroundImage>	mBackgroundImages = new List<TBackgroundImage>();
		/// <summary>
		/// Drawn last in Draw, after the text, so these images cover everything else in the layout.
		/// </summary>
		private List<TBackgroundImage>	mTopImages = new List<TBackgroundImage>();

		// Control
		private List<TButtonGroup>		mButtonGroups = new List<TButtonGroup>();
		/// <summary>
		/// When set, moving past the last group wraps to group 0 and moving before group 0 wraps to
		/// the last group. When clear, FocusReachBoundEvent is raised instead.
		/// </summary>
		private bool					mIsCircular = true;
		private bool					mIsVisible = true;

		// Event boardcast
		private TButtonGroup			mFocusButtonGroup;
		/// <summary>
		/// Index into mButtonGroups of the focused group. LostFocus resets it to 0, so group
		/// navigation after LostFocus starts from the first group.
		/// </summary>
		private int						mCurrentGroupIndex;
		private TButton					mFocusButton;

		/// <summary>
		/// Raised with Down or Up only when IsCircular is false and there is no further group in
		/// that direction.
		/// </summary>
		private TLayoutEvent mFocusReachBoundEvent = null;
		private TGUIManager mGuiManager;

		///////////////////////////////////////////////
		//// Property

		public List<TButtonGroup> ButtonGroups { get { return mButtonGroups; } }
		public int ButtonGroupCount { get { return mButtonGroups.Count; } }

		public TButtonGroup	CurrentFocusButtonGroup { get { return mFocusButtonGroup; } }
		public TButton		CurrentFocusButton { get { return mFocusButton; } }

		public TGUIManager GuiManager
		{
			get { return mGuiManager; }
			set { mGuiManager = value; }
		}

		public bool IsVisible
		{
			get { return mIsVisible; }
			set { mIsVisible = value; }
		}

		public bool IsCircular
		{
			get { return mIsCircular; }
			set { mIsCircular = value; }
		}

		public TLayoutEvent FocusReachBoundEvent
		{
			get { return mFocusReachBoundEvent; }
			set { mFocusReachBoundEvent = value; }
		}

		public float OutlineOffset
		{
			get { return mOutlineOffset; }
			set { mOutlineOffset = value; }
		}

		public int TextCount { get { return mTexts.Count; } }

		///////////////////////////////////////////////
		//// Function

		public TGUILayout(TGUIManager guiManager)
		{
			mGuiManager = guiManager;
		}

		/// <summary>
		/// Does nothing while hidden. Drawing order sets the layering: later items are painted over
		/// earlier ones.
		/// </summary>
		public void Draw(float dt)
		{
			if(mIsVisible == false)
				return;

			SpriteBatch spriteBatch = mGuiManager.SpriteBatch;

			for(int i = 0; i < mBackgroundImages.Count; ++i)
				mBackgroundImages[i].Draw(spriteBatch, mGuiManager);

			for(int i = 0; i < mButtonGroups.Count; ++i)
				mButtonGroups[i].Draw(dt);

			SpriteFont font = mGuiManager.Font;
			for(int i = 0; i < mTexts.Count; ++i)
			{
				Vector2 pos = mTextPositions[i];
				if(mTextEffects[i] == TTextEffect.BlackOutline)
					TGUIManager.DrawStringWithOutline(spriteBatch, font, mTexts[i], ref pos, mTextColors[i], mOutlineOffset);
				else
					spriteBatch.DrawString(font, mTexts[i], pos, mTextColors[i]);
			}

			for(int i = 0; i < mTopImages.Count; ++i)
				mTopImages[i].Draw(spriteBatch, mGuiManager);
		}

		public void AddButtonGroup(TButtonGroup buttonGroup)
		{
			mButtonGroups.Add(buttonGroup);
		}

		/// <summary>
		/// Focus is dropped before removal and then given again to the first focusable group. The
		/// focused button therefore never remains one from the removed group, but focus also moves
		/// back to the start even if it was elsewhere.
		/// </summary>
		public void RemoveButtonGroup(TButtonGroup buttonGroup)
		{
			LostFocus();
			mButtonGroups.Remove(buttonGroup);
			Focus();
		}

		public void RemoveButtonGroup(int index)
		{
			RemoveButtonGroup(mButtonGroups[index]);
		}

		/// <summary>
		/// Also empties every group's buttons. Unlike RemoveButtonGroup it does not call Focus, so
		/// the layout is left with no focus until a Focus or FocusMove call.
		/// </summary>
		public void ClearButtonGroups()
		{
			LostFocus();
			foreach(TButtonGroup group in mButtonGroups)
			{
				group.RemoveAllButtons();
			}
			mButtonGroups.Clear();
		}

		public TButtonGroup GetButtonGroup(int index)
		{
			return mButtonGroups[index];
		}

		public void AddBackgroundImage(TBackgroundImage image)
		{
			mBackgroundImages.Add(image);
		}

		public void RemoveBackgroundImage(int index)
		{
			mBackgroundImages.RemoveAt(index);
		}

		public void AddTopImage(TBackgroundImage image)
		{
			mTopImages.Add(image);
		}

		/// <summary>
		/// Tells the old button it lost focus before the new one gains it; passing null just clears
		/// the focused button.
		/// </summary>
		public void SetFocus( TButton button )
		{
			if(mFocusButton != null)
				mFocusButton.LostFocus();

			mFocusButton = button;
			if(mFocusButton != null)
				mFocusButton.Focus();
		}

		/// <summary>
		/// Scans from group 0 and focuses the first group whose CanFocus is true; with groups
		/// [blocked, open] it stops at index 1. If no group qualifies, the index ends equal to
		/// Count and the focus fields are left as they were.
		/// </summary>
		public void Focus()
		{
			if(mButtonGroups.Count > 0)
			{
				mCurrentGroupIndex = 0;
				while(mCurrentGroupIndex < mButtonGroups.Count)
				{
					if(mButtonGroups[mCurrentGroupIndex].CanFocus)
					{
						mFocusButtonGroup = mButtonGroups[mCurrentGroupIndex];
						mFocusButtonGroup.Focus();
						mFocusButton = mFocusButtonGroup.FocusButton;
						break;
					}
					++mCurrentGroupIndex;
				}
			}
		}

		public void LostFocus()
		{
			if(mFocusButton != null)
				mFocusButton.LostFocus();
			mFocusButtonGroup = null;
			mFocusButton = null;
			mCurrentGroupIndex = 0;
		}

		/// <summary>
		/// Focuses the group at index. If that group cannot take focus, it recurses one step in the
		/// given direction; Right climbs until a group qualifies or the index passes the end. Past
		/// the end, the last group is used only if it can focus and has buttons, otherwise nothing
		/// changes. Left stops at index 0, so a blocked group 0 ends the search.
		/// </summary>
		public void FocusGroup(int index, TDirection direction)
		{
			if(mButtonGroups.Count > 0)
			{
				if(mButtonGroups.Count <= index)
				{
					if(mButtonGroups[mButtonGroups.Count-1].CanFocus && mButtonGroups[mButtonGroups.Count-1].ButtonCount > 0)
					{
						// Focus last group
						mCurrentGroupIndex = mButtonGroups.Count-1;
						mFocusButtonGroup = mButtonGroups[mButtonGroups.Count-1];
						mFocusButtonGroup.Focus();
						SetFocus(mFocusButtonGroup.FocusButton);
					}
				}
				else
				{
					if(mButtonGroups[index].CanFocus)
					{
						mCurrentGroupIndex = index;
						mFocusButtonGroup = mButtonGroups[mCurrentGroupIndex];
						mFocusButtonGroup.Focus();
						SetFocus(mFocusButtonGroup.FocusButton);
					}
					else
					{
						if(direction == TDirection.Right)
							FocusGroup(index+1, direction);
						else if(direction == TDirection.Left && index > 0)
							FocusGroup(index-1, direction);
					}
				}
			}
		}

		/// <summary>
		/// Clears focus, then clamps groupIndex to the last group; for example, index 5 with 3
		/// groups focuses group 2. CanFocus is not checked here, and buttonIndex is handed to the
		/// group's own Focus.
		/// </summary>
		public void FocusButton(int groupIndex, int buttonIndex)
		{
			LostFocus();
			if(mButtonGroups.Count > 0)
			{
				if(mButtonGroups.Count <= groupIndex)
				{
					// Focus last group
					mCurrentGroupIndex = mButtonGroups.Count-1;
					mFocusButtonGroup = mButtonGroups[mButtonGroups.Count-1];
					mFocusButtonGroup.Focus(buttonIndex);
					SetFocus(mFocusButtonGroup.FocusButton);
				}
				else
				{
					mCurrentGroupIndex = groupIndex;
					mFocusButtonGroup = mButtonGroups[mCurrentGroupIndex];
					mFocusButtonGroup.Focus(buttonIndex);
					SetFocus(mFocusButtonGroup.FocusButton);
				}
			}
		}

		/// <summary>
		/// Squared distance keeps the same ordering as true distance without a square root; (0,0)
		/// to (3,4) gives 25.
		/// </summary>
		private int GetButtonSquaredDist(ref Point center1, ref Point center2)
		{
			int dx = (center2.X - center1.X);
			int dy = (center2.Y - center1.Y);
			return (dx*dx + dy*dy);
		}

		/// <summary>
		/// The next group is first focused at the current group's focus index. Only if that yields
		/// a button does the index advance. If the old group had a focused button and the new group
		/// has more than one, that choice is then replaced by the button whose center is closest.
		/// </summary>
		public void FocusNextGroup()
		{
			if(mCurrentGroupIndex < mButtonGroups.Count-1)
			{
				if(mButtonGroups[mCurrentGroupIndex + 1].CanFocus
				   && mButtonGroups[mCurrentGroupIndex + 1].ButtonCount > 0)
				{
					mButtonGroups[mCurrentGroupIndex + 1].Focus(mButtonGroups[mCurrentGroupIndex].CurrentFocusIndex);
					if(mButtonGroups[mCurrentGroupIndex + 1].FocusButton != null)
					{
						mCurrentGroupIndex++;
						TButtonGroup group = mButtonGroups[mCurrentGroupIndex];
						if(mFocusButtonGroup.FocusButton != null && group.ButtonCount > 1 )
						{
							// Focus closest button
							Point center1 = mFocusButtonGroup.FocusButton.Center;
							Point center2 = group.GetButton(0).Center;

							int minDistButtonIndex = 0;
							int minDist = GetButtonSquaredDist(ref center1, ref center2);
							for(int i = 1; i < group.ButtonCount; ++i)
							{
								center2 = group.GetButton(i).Center;
								int dist = GetButtonSquaredDist(ref center1, ref center2);
								// A strict less-than keeps the lowest index on ties.
								if(dist < minDist)
								{
									minDistButtonIndex = i;
									minDist = dist;
								}
							}

							group.Focus(minDistButtonIndex);
						}
						mFocusButtonGroup = mButtonGroups[mCurrentGroupIndex];
						SetFocus(mFocusButtonGroup.FocusButton);
					}
				}
				else
				{
					// The next group is blocked or empty, so the search starts one further on and
					// continues rightward.
					FocusGroup(mCurrentGroupIndex+2, TDirection.Right);
				}
			}
			else if(mIsCircular == true)
			{
				// Reached only when the current group is the last one. The wrap keeps the button
				// index but does no nearest-button search.
				if(mButtonGroups[0].CanFocus)
				{
					mButtonGroups[0].Focus(mButtonGroups[mCurrentGroupIndex].CurrentFocusIndex);
					if(mButtonGroups[0].FocusButton != null)
					{
						mCurrentGroupIndex = 0;
						mFocusButtonGroup = mButtonGroups[mCurrentGroupIndex];
						SetFocus(mFocusButtonGroup.FocusButton);
					}
				}
				else
				{
					// Group 0 cannot focus, so the rightward search starts from group 1.
					FocusGroup(1, TDirection.Right);
				}
			}
			else if(mFocusReachBoundEvent != null)
			{
				mFocusReachBoundEvent(TDirection.Down);
			}
		}

		/// <summary>
		/// Mirror of FocusNextGroup toward lower indices: the same index hand-off, nearest-button
		/// choice and skipping, with wrap to the last group or the Up event.
		/// </summary>
		public void FocusPreviousGroup()
		{
			if(mCurrentGroupIndex > 0)
			{
				if(mButtonGroups[mCurrentGroupIndex - 1].CanFocus
				   && mButtonGroups[mCurrentGroupIndex - 1].ButtonCount > 0)
				{
					mButtonGroups[mCurrentGroupIndex - 1].Focus(mButtonGroups[mCurrentGroupIndex].CurrentFocusIndex);
					if(mButtonGroups[mCurrentGroupIndex - 1].FocusButton != null)
					{
						mCurrentGroupIndex--;
						TButtonGroup group = mButtonGroups[mCurrentGroupIndex];
						if(mFocusButtonGroup.FocusButton != null && group.ButtonCount > 1 )
						{
							// Focus closest button
							Point center1 = mFocusButtonGroup.FocusButton.Center;
							Point center2 = group.GetButton(0).Center;

							int minDistButtonIndex = 0;
							int minDist = GetButtonSquaredDist(ref center1, ref center2);
							for(int i = 1; i < group.ButtonCount; ++i)
							{
								center2 = group.GetButton(i).Center;
								int dist = GetButtonSquaredDist(ref center1, ref center2);
								if(dist < minDist)
								{
									minDistButtonIndex = i;
									minDist = dist;
								}
							}

							group.Focus(minDistButtonIndex);
						}
						mFocusButtonGroup = mButtonGroups[mCurrentGroupIndex];
						SetFocus(mFocusButtonGroup.FocusButton);
					}
				}
				else
				{
					FocusGroup(mCurrentGroupIndex-1, TDirection.Left);
				}
			}
			else if(mIsCircular == true)
			{
				if(mButtonGroups[mButtonGroups.Count-1].CanFocus)
				{
					mButtonGroups[mButtonGroups.Count-1].Focus(mButtonGroups[mCurrentGroupIndex].CurrentFocusIndex);
					if(mButtonGroups[mButtonGroups.Count-1].FocusButton != null)
					{
						mCurrentGroupIndex = mButtonGroups.Count-1;
						mFocusButtonGroup = mButtonGroups[mCurrentGroupIndex];
						SetFocus(mFocusButtonGroup.FocusButton);
					}
				}
				else
				{
					// The last group cannot focus, so the leftward search starts from the one
					// before it.
					FocusGroup(mButtonGroups.Count-2, TDirection.Left);
				}
			}
			else if(mFocusReachBoundEvent != null)
			{
				mFocusReachBoundEvent(TDirection.Up);
			}
		}

		/// <summary>
		/// With no focused group, the first press only establishes focus. In a vertical group, the
		/// last button of a non-circular group hands off to the group's own ReachBoundEvent if set,
		/// otherwise to the next group. In a horizontal group, down always changes group.
		/// </summary>
		public void FocusMoveDown()
		{
			if(mFocusButtonGroup == null)
			{
				Focus();
				return;
			}

			if(mFocusButtonGroup.ButtonDirection == TButtonDirection.Vertical)
			{
				if(mFocusButtonGroup.CurrentFocusIndex == mFocusButtonGroup.ButtonCount-1 && mFocusButtonGroup.IsCircular == false)
				{
					if(mFocusButtonGroup.ReachBoundEvent != null)
						mFocusButtonGroup.ReachBoundEvent(TDirection.Down);
					else
						FocusNextGroup();
				}
				else
				{
					mFocusButtonGroup.FocusNext();
					SetFocus(mFocusButtonGroup.FocusButton);

				}
			}
			else
			{
				FocusNextGroup();
			}
		}

		/// <summary>
		/// Mirror of FocusMoveDown: the bound check is at button index 0 and the move goes to the
		/// previous group.
		/// </summary>
		public void FocusMoveUp()
		{
			if(mFocusButtonGroup == null)
			{
				Focus();
				return;
			}

			if(mFocusButtonGroup.ButtonDirection == TButtonDirection.Vertical)
			{
				if(mFocusButtonGroup.CurrentFocusIndex == 0 && mFocusButtonGroup.IsCircular == false)
				{
					if(mFocusButtonGroup.ReachBoundEvent != null)
						mFocusButtonGroup.ReachBoundEvent(TDirection.Up);
					else
						FocusPreviousGroup();
				}
				else
				{
					mFocusButtonGroup.FocusPrevious();
					SetFocus(mFocusButtonGroup.FocusButton);

				}
			}
			else
			{
				FocusPreviousGroup();
			}
		}

		/// <summary>
		/// Horizontal groups move within themselves, and any wrap is the group's own concern.
		/// Vertical groups leave for the previous group only when CanMoveToNextGroupByOppoDirection
		/// is true; otherwise the press is ignored.
		/// </summary>
		public void FocusMoveLeft()
		{
			if(mFocusButtonGroup == null)
			{
				Focus();
				return;
			}

			if(mFocusButtonGroup.ButtonDirection == TButtonDirection.Horizontal)
			{
				mFocusButtonGroup.FocusPrevious();
				SetFocus(mFocusButtonGroup.FocusButton);
			}
			else if(mFocusButtonGroup.CanMoveToNextGroupByOppoDirection == true)
			{
				FocusPreviousGroup();
			}
		}

		/// <summary>
		/// Mirror of FocusMoveLeft toward the next button or the next group.
		/// </summary>
		public void FocusMoveRight()
		{
			if(mFocusButtonGroup == null)
			{
				Focus();
				return;
			}

			if(mFocusButtonGroup.ButtonDirection == TButtonDirection.Horizontal)
			{
				mFocusButtonGroup.FocusNext();
				SetFocus(mFocusButtonGroup.FocusButton);
			}
			else if(mFocusButtonGroup.CanMoveToNextGroupByOppoDirection == true)
			{
				FocusNextGroup();
			}
		}

		/// <summary>
		/// Lines added this way are drawn without an outline.
		/// </summary>
		public void AddText(string text, Vector2 position, Color color)
		{
			mTexts.Add(text);
			mTextPositions.Add(position);
			mTextColors.Add(color);
			mTextEffects.Add(TTextEffect.None);
		}

		public void AddText(string text, Vector2 position, Color color, TTextEffect textEffect)
		{
			mTexts.Add(text);
			mTextPositions.Add(position);
			mTextColors.Add(color);
			mTextEffects.Add(textEffect);
		}

		/// <summary>
		/// Removes the same index from all four lists so later lines keep their positions, colors
		/// and effects.
		/// </summary>
		public void RemoveText(int index)
		{
			mTexts.RemoveAt(index);
			mTextPositions.RemoveAt(index);
			mTextColors.RemoveAt(index);
			mTextEffects.RemoveAt(index);
		}

		public void SetText(int index, string text)
		{
			mTexts[index] = text;
		}

		/// <summary>
		/// Color and effect of the line are left unchanged.
		/// </summary>
		public void SetText(int index, string text, ref Vector2 position)
		{
			mTexts[index] = text;
			mTextPositions[index] = position;
		}
	}
}
