/*
 * A keyed collection of game components that raises ComponentAdded and ComponentRemoved as items
 * come and go. Subclasses choose the key by overriding GetKeyForItem. Every add passes through
 * InsertItem, which rejects an item already present, and every removal passes through RemoveItem
 * or ClearItems. Replacing an item by index is refused, so each change is an add or a remove that
 * listeners are told about. A single event-args object is reused for every notification, so a
 * handler must read Item during the call and must not keep the args for later.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zalsato.Xna.Framework
{
    public abstract class KeyedGameComponentCollection<TKey, TValue> : KeyedCollection<TKey, TValue>
        where TValue : IGameComponent
    {
        /// <summary>
        /// Occurs when a component is added to the collection.
        /// </summary>
        public event EventHandler<GameComponentCollectionEventArgs<TValue>> ComponentAdded;
        /// <summary>
        /// Occurs when a component is removed from the collection.
        /// </summary>
        public event EventHandler<GameComponentCollectionEventArgs<TValue>> ComponentRemoved;

        /// <summary>
        /// Inserts an element into the <see cref="T:System.Collections.ObjectModel.Collection`1"/> array at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The <paramref name="item"/> to insert. The value can be null.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index"/> is less than zero.-or-<paramref name="index"/> is greater than <see cref="P:System.Collections.ObjectModel.Collection`1.Count"/>.</exception>
        protected override void InsertItem(int index, TValue item)
        {
            // The item is checked before insertion, so adding the same instance twice throws here.
            // The key check inside KeyedCollection then only catches a different item that has the
            // same key.
            if (IndexOf(item) != -1)
                throw new ArgumentException("Resources.CannotAddSameComponentMultipleTimes");

            // The base insert runs first, so handlers see the item already in the collection. If
            // the base throws on a duplicate key, no event is raised.
            base.InsertItem(index, item);
            // A null item is stored but announces nothing.
            if (item != null)
            {
                eventArgs.Item = item;
                OnComponentAdded(eventArgs);
            }
        }

        /// <summary>
        /// Removes the element at the specified index of the <see cref="T:System.Collections.ObjectModel.Collection`1"/>.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index"/> is less than zero.-or-<paramref name="index"/> is equal to or greater than <see cref="P:System.Collections.ObjectModel.Collection`1.Count"/>.</exception>
        protected override void RemoveItem(int index)
        {
            // The item is captured before the base call removes its slot. The event fires after
            // removal, so handlers see a collection that no longer holds it.
            TValue old = this[index];
            base.RemoveItem(index);
            if (old != null)
            {
                eventArgs.Item = old;
                OnComponentRemoved(eventArgs);
            }
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        protected override void SetItem(int index, TValue item)
        {
            // Assigning through the indexer always throws, so a component can only be swapped by a
            // remove and an add, each of which raises its event.
            throw new NotSupportedException("Resources.CannotSetItemsIntoGameComponentCollection");
        }

        /// <summary>
        /// Removes all elements from the <see cref="T:System.Collections.ObjectModel.Collection`1"/>.
        /// </summary>
        protected override void ClearItems()
        {
            // Removal events fire in index order while every item is still in the collection, and
            // only then is the list emptied. Unlike RemoveItem, null entries are announced too,
            // with Item set to null.
            for (int i = 0; i < Count; ++i)
            {
                eventArgs.Item = Items[i];
                OnComponentRemoved(eventArgs);
            }

            base.ClearItems();
        }

        /// <summary>
        /// Raises the <see cref="ComponentAdded"/> event.
        /// </summary>
        /// <param name="e"></param>
        private void OnComponentAdded(GameComponentCollectionEventArgs<TValue> e)
        {
            // The null check skips raising the event when nothing has subscribed.
            if (ComponentAdded != null)
                ComponentAdded(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ComponentRemoved"/> event.
        /// </summary>
        /// <param name="e"></param>
        private void OnComponentRemoved(GameComponentCollectionEventArgs<TValue> e)
        {
            if (ComponentRemoved != null)
                ComponentRemoved(this, e);
        }

        /// <summary>
        /// Reused by every add and remove event in this collection, with Item overwritten each
        /// time.
        /// </summary>
        private GameComponentCollectionEventArgs<TValue> eventArgs = new GameComponentCollectionEventArgs<TValue>();
    }
}
