/*
 * Keeps a fixed number of on-screen messages with the newest at index 0, shifting older ones down
 * as new ones arrive. One shared timer removes the oldest message each time MessageLife seconds
 * pass. For example, with the defaults of 10 slots and 15 seconds, three messages shrink to two
 * after 15 seconds and to one after 30.
 */
#region

using System;
using System.Linq;

#endregion

namespace Burst.System
{
	public class TMessageLogger
	{
		private String[] mMessages;
		private float mMessageLife;
		private float mCurrentTimer;
		private int mCurrentMessageCount;

		public TMessageLogger()
		{
			mMessages = new string[10];
			    
			mMessageLife = 15.0f; // Give it a regular life span.
		}

		public TMessageLogger(int messageCount)
		{
			mMessages = new string[messageCount];

			mMessageLife = 15.0f; // Give it a regular life span.
		}

		public TMessageLogger(int messageCount, float messageLife)
		{
			mMessages = new string[messageCount];

			mMessageLife = messageLife;
		}
		public void Update(float dt)
		{
			if (mCurrentMessageCount > 0)
			{
					// Each to count
					mCurrentTimer += dt;
					// Time beyond MessageLife is discarded by resetting to zero, so at most one
					// message expires per call.
					if (mCurrentTimer >= mMessageLife)
					{
						// The oldest message is the last used slot, so this clears it and lowers
						// the count.
						mMessages[--mCurrentMessageCount] = null;
						mCurrentTimer = 0.0f;
					}
			}
		}

		public void AddMessage(String message)
		{
			// Check to add last index
			if (mCurrentMessageCount == mMessages.Length)
			{
				for (int i = mCurrentMessageCount - 1; i > 0; --i)
				{
					mMessages[i] = mMessages[i - 1];
				}
			}
			else if (mCurrentMessageCount > 0)
			{
				// Prepare for Message Shift
				for (int i = mCurrentMessageCount; i > 0; --i)
				{
					mMessages[i] = mMessages[i - 1];
				}
			}
			else
			{
				// First Message, Set Current Time.
				mCurrentTimer = 0.0f;
			}
			// A capacity of zero makes this write throw.
			mMessages[0] = message;
			mCurrentMessageCount++;
			mCurrentMessageCount = Math.Min(mCurrentMessageCount, mMessages.Length);
		}

		public String GetMessage(int index)
		{
			// Slots at or past MessageCount hold null, and indexes beyond the capacity throw.
			return mMessages[index];
		}
		
		#region Property
		public float MessageLife
		{
			set { mMessageLife = value; }
			get { return mMessageLife; }
		}

		public int MessageCount
		{
			get { return mCurrentMessageCount; }
		}
		#endregion
	}
}
