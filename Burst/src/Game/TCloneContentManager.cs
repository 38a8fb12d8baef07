/*
 * Content loader whose Load reads a fresh asset on each call instead of returning the copy the
 * base class caches for that name.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Game
{
    public class TCloneContentManager : ContentManager
    {
 
        #region Construction
        public TCloneContentManager(IServiceProvider serviceProvider)
            :base(serviceProvider)
        {
        }

        public TCloneContentManager(IServiceProvider serviceProvider, string rootDir)
            : base(serviceProvider, rootDir)
        {
        }

        #endregion

        #region Public Methods
        public override T Load<T>(string assetName)
        {
            // Two loads of one name therefore yield two separate objects.
            return base.ReadAsset<T>(assetName, null);
        }
        #endregion
    }
}
