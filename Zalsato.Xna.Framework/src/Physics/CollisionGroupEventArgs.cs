/*
 * Event data naming a CollisionGroup. GetInstance returns one shared static object and overwrites
 * its CollisionGroup on each call, so a handler that keeps the reference sees the value from the
 * latest call.
 */
namespace Zalsato.Xna.Framework.Physics
{
    using System;

    public class CollisionGroupEventArgs : EventArgs
    {
        internal CollisionGroupEventArgs()
        {
        }

        public CollisionGroupEventArgs(CollisionGroup collisionGroup)
        {
            this.CollisionGroup = collisionGroup;
        }

        public CollisionGroup CollisionGroup { get; internal set; }

        internal static CollisionGroupEventArgs GetInstance(CollisionGroup collisionGroup)
        {
            instance.CollisionGroup = collisionGroup;
            return instance;
        }

        private static CollisionGroupEventArgs instance = new CollisionGroupEventArgs();
    }
}
