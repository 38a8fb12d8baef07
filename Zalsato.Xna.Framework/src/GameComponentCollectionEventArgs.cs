/*
 * Event data carrying the component added to or removed from a keyed component collection. Item
 * can be reassigned inside the assembly, so one instance serves many events.
 */
using System;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework
{
    public class GameComponentCollectionEventArgs<T> : EventArgs where T : IGameComponent
    {
        private T item;

        internal GameComponentCollectionEventArgs()
        {

        }

        internal GameComponentCollectionEventArgs(T item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            this.item = item;
        }

        public T Item
        {
            get { return item; }
            internal set { item = value; }
        }
    }
}
