/*
 * The shapes of a collision group; a shape added to it joins the group and is placed at the
 * group's position.
 */
using System.Collections.ObjectModel;

namespace Zalsato.Xna.Framework.Physics
{
    public class CollisionShapeCollection : Collection<CollisionShape>
    {
        private readonly CollisionGroup collisionGroup;

        internal CollisionShapeCollection(CollisionGroup collisionGroup)
        {
            this.collisionGroup = collisionGroup;
        }

        protected override void InsertItem(int index, CollisionShape item)
        {
            base.InsertItem(index, item);
            item.CollisionGroup = this.collisionGroup;
            item.UpdatePosition();
        }
    }
}
