// Stand-in for XNA Framework 3.x: the Guide; the store answers unpaid, so showing it only makes it visible until the next frame.
using System;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool IsVisible { get; internal set; }

        public static void ShowMarketplace(PlayerIndex player)
        {
            IsVisible = true;
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            IsVisible = true;
        }

        // The selector completes at once with the connected device.
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return CompletedAsyncResult.Run(() => new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)CompletedAsyncResult.End(result);
        }
    }

    // An operation that ran to its end when it began; End rethrows what it threw.
    internal sealed class CompletedAsyncResult : IAsyncResult
    {
        private object result;
        private Exception error;
        private ManualResetEvent waitHandle;

        public static IAsyncResult Run(Func<object> operation, AsyncCallback callback, object state)
        {
            CompletedAsyncResult ar = new CompletedAsyncResult();
            ar.AsyncState = state;
            try
            {
                ar.result = operation();
            }
            catch (Exception ex)
            {
                ar.error = ex;
            }
            if (callback != null)
                callback(ar);
            return ar;
        }

        public static object End(IAsyncResult asyncResult)
        {
            CompletedAsyncResult ar = (CompletedAsyncResult)asyncResult;
            if (ar.error != null)
                throw ar.error;
            return ar.result;
        }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get { return waitHandle ?? (waitHandle = new ManualResetEvent(true)); }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }
    }
}
