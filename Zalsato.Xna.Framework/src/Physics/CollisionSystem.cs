/*
 * Base type for the collision systems. A system holds the collision groups, chooses which of them
 * a rigid body is tested against, and tests two groups shape by shape: first their bounding boxes,
 * widened by the tolerance, then the detector for that pair of shape kinds.
 */
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Zalsato.Xna.Framework.Physics.CollisionDetectors;

namespace Zalsato.Xna.Framework.Physics
{
    public abstract class CollisionSystem
    {
        #region Fields

        /// <summary>
        /// The detectors by shape kind, the kind with the higher value first; the pairs without a
        /// detector are null.
        /// </summary>
        private static readonly CollisionDetector[,] detectors = CreateDetectors();

        #endregion

        #region Initialization

        protected CollisionSystem()
        {
            this.CollisionGroups = new Collection<CollisionGroup>();
        }

        #endregion

        #region Properties

        public Collection<CollisionGroup> CollisionGroups { get; private set; }

        #endregion

        #region Methods

        public abstract void DetectCollisions(RigidBody rigidBody, CollisionContext context);

        /// <summary>
        /// Detects the collisions between the shapes of two different collision groups.
        /// </summary>
        public void DetectCollisions(CollisionGroup collisionGroup0, CollisionGroup collisionGroup1, CollisionContext context)
        {
            if (collisionGroup0 == collisionGroup1)
                return;

            for (int i = 0; i < collisionGroup0.CollisionShapes.Count; i++)
            {
                for (int j = 0; j < collisionGroup1.CollisionShapes.Count; j++)
                {
                    CollisionShape shape0 = collisionGroup0.CollisionShapes[i];
                    CollisionShape shape1 = collisionGroup1.CollisionShapes[j];

                    if (!Overlaps(ref shape0.AABB, ref shape1.AABB, context.Tolerance))
                        continue;

                    // Each detector takes the kind with the higher value first (box before plane
                    // and sphere, sphere before plane).
                    if (shape0.shapeType < shape1.shapeType)
                    {
                        CollisionShape shape = shape0;
                        shape0 = shape1;
                        shape1 = shape;
                    }

                    CollisionDetector detector = detectors[(int)shape0.shapeType, (int)shape1.shapeType];
                    if (detector != null)
                        detector.Detect(shape0, shape1, context);
                }
            }
        }

        private static bool Overlaps(ref BoundingBox box0, ref BoundingBox box1, float tolerance)
        {
            return box0.Min.X <= box1.Max.X + tolerance && box1.Min.X <= box0.Max.X + tolerance &&
                   box0.Min.Y <= box1.Max.Y + tolerance && box1.Min.Y <= box0.Max.Y + tolerance &&
                   box0.Min.Z <= box1.Max.Z + tolerance && box1.Min.Z <= box0.Max.Z + tolerance;
        }

        private static CollisionDetector[,] CreateDetectors()
        {
            CollisionDetector[,] result = new CollisionDetector[5, 5];
            result[(int)CollisionShapeType.Box, (int)CollisionShapeType.Box] = new BoxBoxCollisionDetector();
            result[(int)CollisionShapeType.Box, (int)CollisionShapeType.Plane] = new BoxPlaneCollisionDetector();
            result[(int)CollisionShapeType.Box, (int)CollisionShapeType.Sphere] = new BoxSphereCollisionDetector();
            result[(int)CollisionShapeType.Sphere, (int)CollisionShapeType.Sphere] = new SphereSphereCollisionDetector();
            return result;
        }

        #endregion
    }
}
