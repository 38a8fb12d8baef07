/*
 * A set of collision shapes that move together, such as the shapes of one rigid body. Setting
 * Position moves every shape with it.
 */
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics
{
    public class CollisionGroup
    {
        private Vector3 position;

        public CollisionGroup()
        {
            this.CollisionShapes = new CollisionShapeCollection(this);
            this.Collisions = new ConstraintCollection();
        }

        public Vector3 Position
        {
            get { return this.position; }
            set
            {
                this.position = value;
                for (int i = 0; i < this.CollisionShapes.Count; i++)
                {
                    this.CollisionShapes[i].UpdatePosition();
                }
            }
        }

        public CollisionShapeCollection CollisionShapes { get; private set; }

        /// <summary>
        /// The contacts of the group.
        /// </summary>
        public ConstraintCollection Collisions { get; private set; }
    }
}
