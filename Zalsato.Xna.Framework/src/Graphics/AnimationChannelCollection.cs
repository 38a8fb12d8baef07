/*
 * Exposes a list of animation channels as a read-only collection and also indexes the same
 * channels by Name. The name dictionary is filled once in the constructor, while the base class
 * wraps the given list itself. Later changes made through that original list therefore do not
 * reach the name lookup.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zalsato.Xna.Framework.Graphics
{
    public class AnimationChannelCollection : ReadOnlyCollection<AnimationChannel>
    {
        #region Private Members

        private Dictionary<string, AnimationChannel> channels =
            new Dictionary<string,AnimationChannel>();

        #endregion

        #region Constructor

        public AnimationChannelCollection(IList<AnimationChannel> list)
            : base(list)
        {
            // A duplicate channel name throws ArgumentException and a null name throws
            // ArgumentNullException, so construction fails for such lists.
            foreach (AnimationChannel channel in list)
                channels.Add(channel.Name, channel);
        }

        #endregion

        #region Indexer

        public AnimationChannel this [ string name ]
        {
            get
            {
                // An unknown name returns null rather than throwing. A null name throws
                // ArgumentNullException from ContainsKey.
                if (channels.ContainsKey(name))
                    return channels[name];
                return null;
            }
        }

        #endregion
    }
}
