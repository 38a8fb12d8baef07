// Stand-in for XNA Framework 3.x: the content manager.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Load reads RootDirectory/assetName.xnb (relative to the program's folder) in the format
    /// ContentReader describes; '/', '//' and '\' in a name are alike, and an asset is cached
    /// under its name until Unload, which disposes what was loaded. An asset that has no file is
    /// missing art: XNA's own graphics types and Song get a blank placeholder.
    /// </summary>
    public class ContentManager : IDisposable
    {
        private IServiceProvider serviceProvider;
        private string rootDirectory;
        private Dictionary<string, object> loadedAssets = new Dictionary<string, object>();
        private List<IDisposable> disposableAssets = new List<IDisposable>();

        public ContentManager(IServiceProvider serviceProvider)
            : this(serviceProvider, "")
        {
        }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");
            if (rootDirectory == null)
                throw new ArgumentNullException("rootDirectory");
            this.serviceProvider = serviceProvider;
            this.rootDirectory = rootDirectory;
        }

        public string RootDirectory
        {
            get { return rootDirectory; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                rootDirectory = value;
            }
        }

        public virtual T Load<T>(string assetName)
        {
            string name = Normalize(assetName);
            object asset;
            if (!loadedAssets.TryGetValue(name, out asset))
            {
                asset = ReadAsset<T>(name, null);
                loadedAssets.Add(name, asset);
            }
            if (!(asset is T))
                throw new InvalidOperationException(string.Format("{0} was loaded as {1}, not {2}.", name, asset.GetType(), typeof(T)));
            return (T)asset;
        }

        /// <summary>
        /// Reads a new copy of the asset, uncached; its disposable parts go to
        /// recordDisposableObject, or to this manager's Unload when that is null.
        /// </summary>
        protected T ReadAsset<T>(string assetName, Action<IDisposable> recordDisposableObject)
        {
            string name = Normalize(assetName);
            string path = Path.Combine(AppContext.BaseDirectory, rootDirectory, name + ".xnb");
            object asset;
            if (File.Exists(path))
            {
                using (ContentReader reader = new ContentReader(this, File.OpenRead(path), name))
                {
                    asset = reader.ReadObject<T>();
                }
            }
            else if (typeof(T) == typeof(Song))
            {
                asset = new Song(name);
            }
            else
            {
                IGraphicsDeviceService service = serviceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
                asset = Placeholder.Create(typeof(T), service == null ? null : service.GraphicsDevice);
                if (asset == null)
                    throw new FileNotFoundException("No content file for " + name + ".", path);
            }

            IDisposable disposable = asset as IDisposable;
            if (disposable != null)
            {
                if (recordDisposableObject != null)
                    recordDisposableObject(disposable);
                else
                    disposableAssets.Add(disposable);
            }
            return (T)asset;
        }

        public virtual void Unload()
        {
            foreach (IDisposable disposable in disposableAssets)
                disposable.Dispose();
            disposableAssets.Clear();
            loadedAssets.Clear();
        }

        public void Dispose()
        {
            Unload();
        }

        private static string Normalize(string assetName)
        {
            if (string.IsNullOrEmpty(assetName))
                throw new ArgumentNullException("assetName");
            return string.Join("/", assetName.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
