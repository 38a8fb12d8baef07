// Stand-in for XNA Framework 3.x: a storage device, always connected.
namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        internal StorageDevice()
        {
        }

        public bool IsConnected
        {
            get { return true; }
        }
    }
}
