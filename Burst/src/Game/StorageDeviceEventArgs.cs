/*
 * Event data for storage device events, carrying one settable response that the raising code reads
 * back after the handlers return.
 */
#region Using Statements
using System;
#endregion

namespace Burst.Game
{
    public class StorageDeviceEventArgs : EventArgs
    {
        private StorageDeviceSelectorEventResponse mEventResponse;

        // Set by the handler; the StorageDeviceManager follows it.
        public StorageDeviceSelectorEventResponse EventResponse
        {
            get { return mEventResponse; }
            set { mEventResponse = value; }
        }
    }
}
