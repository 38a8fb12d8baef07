// Stand-in for XNA Framework 3.x: the collection of game components and its events.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework
{
    public class GameComponentCollectionEventArgs : EventArgs
    {
        private IGameComponent gameComponent;

        public GameComponentCollectionEventArgs(IGameComponent gameComponent)
        {
            this.gameComponent = gameComponent;
        }

        public IGameComponent GameComponent { get { return gameComponent; } }
    }

    /// <summary>
    /// An instance may be held once; each add and each removal (Clear included, announced before
    /// the list empties) raises its event, and replacing an item by index is refused.
    /// </summary>
    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
        public event EventHandler<GameComponentCollectionEventArgs> ComponentAdded;
        public event EventHandler<GameComponentCollectionEventArgs> ComponentRemoved;

        protected override void InsertItem(int index, IGameComponent item)
        {
            if (IndexOf(item) != -1)
                throw new ArgumentException("Cannot add the same game component more than once.");
            base.InsertItem(index, item);
            if (item != null && ComponentAdded != null)
                ComponentAdded(this, new GameComponentCollectionEventArgs(item));
        }

        protected override void RemoveItem(int index)
        {
            IGameComponent item = this[index];
            base.RemoveItem(index);
            if (item != null && ComponentRemoved != null)
                ComponentRemoved(this, new GameComponentCollectionEventArgs(item));
        }

        protected override void SetItem(int index, IGameComponent item)
        {
            throw new NotSupportedException("Cannot set items into a GameComponentCollection.");
        }

        protected override void ClearItems()
        {
            for (int i = 0; i < Count; i++)
            {
                if (ComponentRemoved != null)
                    ComponentRemoved(this, new GameComponentCollectionEventArgs(this[i]));
            }
            base.ClearItems();
        }
    }
}
