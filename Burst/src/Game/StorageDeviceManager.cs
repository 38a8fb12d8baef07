#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace Burst.Game
{
    /// <summary>
    /// Asks the player for a storage device through the Guide and asks again,
    /// as the event handlers answer, when the selector is canceled or the device is gone.
    /// </summary>
    public class StorageDeviceManager : GameComponent
    {
        private StorageDevice mStorageDevice;
        private bool mIsPromptPending;

        public event EventHandler<StorageDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<StorageDeviceEventArgs> DeviceDisconnected;

        public StorageDeviceManager(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
        }

        public void PromptForDevice()
        {
            mIsPromptPending = true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (mStorageDevice != null && !mStorageDevice.IsConnected)
            {
                mStorageDevice = null;
                Follow(DeviceDisconnected);
            }

            if (mIsPromptPending && !Guide.IsVisible)
            {
                mIsPromptPending = false;
                Guide.BeginShowStorageDeviceSelector(DeviceSelected, null);
            }
        }

        private void DeviceSelected(IAsyncResult result)
        {
            mStorageDevice = Guide.EndShowStorageDeviceSelector(result);
            if (mStorageDevice == null || !mStorageDevice.IsConnected)
            {
                mStorageDevice = null;
                Follow(DeviceSelectorCanceled);
            }
        }

        // Raises the event and shows the selector again unless the handler answered None.
        private void Follow(EventHandler<StorageDeviceEventArgs> handler)
        {
            StorageDeviceEventArgs args = new StorageDeviceEventArgs();
            if (handler != null)
            {
                handler(this, args);
            }
            if (args.EventResponse != StorageDeviceSelectorEventResponse.None)
            {
                mIsPromptPending = true;
            }
        }
    }
}
