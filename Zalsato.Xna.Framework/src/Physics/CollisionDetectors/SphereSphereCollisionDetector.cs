/*
 * Tests two spheres for overlap within a tolerance. On contact it reports one point midway through
 * the overlap, with its depth and the unit axis from the second sphere's center toward the first.
 * The point is given relative to each shape's collision group position and wrapped in a pooled
 * collection. That collection is passed to the context's collided notification and recycled
 * afterwards.
 */
using System;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics.CollisionDetectors
{
    /// <summary>
    /// Detects collision between two spheres.
    /// </summary>
    public class SphereSphereCollisionDetector : CollisionDetector
    {
        /// <summary>
        /// Calculates the fine detailed collision between two specified shapes.
        /// </summary>
        /// <param name="shape0">The first collision shape to test against.</param>
        /// <param name="shape1">The second collision shape to test against.</param>
        /// <param name="context">The context of the collision detection (contains tolerance).</param>
        public override void Detect(CollisionShape shape0, CollisionShape shape1, CollisionContext context)
        {
            // Make sure they are both the correct collision shapes.
            CollisionSphere sphere0 = (CollisionSphere)shape0;
            // The casts throw if either shape is not a CollisionSphere.
            CollisionSphere sphere1 = (CollisionSphere)shape1;

            // Get vector pointing from the position of sphere 1 to sphere 0 and...
            Vector3 axis;
            axis.X = sphere0.Position.X - sphere1.Position.X;
            axis.Y = sphere0.Position.Y - sphere1.Position.Y;
            axis.Z = sphere0.Position.Z - sphere1.Position.Z;
            // ...get squared length of vector.
            float distanceSquared = axis.X * axis.X + axis.Y * axis.Y + axis.Z * axis.Z;
            // Check if the sum of the radii greater or equal to the distance between their positions
            //  which means that there is a collision.
            float sum = sphere0.Radius + sphere1.Radius;
            // We also want to use the tolerance to offset the spheres slightly to
            //  fix some stability (StackedSpheres) and also fix tunneling (ThrownObject).
            float sum2 = sum + context.Tolerance;
            // Squared distances avoid a square root for spheres that are apart. Example: radii 1
            // and 2 with tolerance 0.1 give a threshold of 3.1 squared, 9.61. Centers 3.05 apart
            // (9.3025) still count as a contact, and the depth below then comes out as -0.05
            // because it leaves out the tolerance.
            if (distanceSquared >= sum2 * sum2)
                return;

            // Normalize the axis vector.
            float length = (float)Math.Sqrt(distanceSquared);
            // Coincident centers give no axis to push along, so no contact is reported for them.
            if (length <= 0.0f)
                return;

            float inverseLength = 1.0f / length;
            axis.X = axis.X * inverseLength;
            axis.Y = axis.Y * inverseLength;
            axis.Z = axis.Z * inverseLength;

            // We then find one intersecting point by adding the positions and the 
            // radii of the two spheres and then multiply that with the axis.
            // And then we find the distance/depth of the two collision shapes.
            // Offsetting the spheres with the tolerance in the previous step also
            //  affects the depth and therefore we need to subtract the tolerance
            //  in order to calculate the correct depth.
            float depth = sum - length;

            // Get the point where the second sphere is touching the other (point on sphere)
            float radius = sphere1.Radius - depth * 0.5f;
            // Taking sphere1's radius less half the depth puts the point at the middle of the
            // overlap along the axis. Example: radii 1 and 2 with centers 2.5 apart give depth
            // 0.5, so the point is 1.75 from sphere1's center, midway between 1.5 and 2.
            float pointX = sphere1.Position.X + axis.X * radius;
            float pointY = sphere1.Position.Y + axis.Y * radius;
            float pointZ = sphere1.Position.Z + axis.Z * radius;

            // Retrieve an intersection point
            CollisionPoint collisionPoint = CollisionPoint.Retrieve();
            collisionPoint.RelativePosition0.X = pointX - shape0.CollisionGroup.Position.X;
            collisionPoint.RelativePosition0.Y = pointY - shape0.CollisionGroup.Position.Y;
            collisionPoint.RelativePosition0.Z = pointZ - shape0.CollisionGroup.Position.Z;
            collisionPoint.RelativePosition1.X = pointX - shape1.CollisionGroup.Position.X;
            collisionPoint.RelativePosition1.Y = pointY - shape1.CollisionGroup.Position.Y;
            collisionPoint.RelativePosition1.Z = pointZ - shape1.CollisionGroup.Position.Z;
            collisionPoint.Depth = depth;

            // Create collision point collection
            CollisionPointCollection collisionPoints = CollisionPointCollection.Retrieve();
            collisionPoints.Add(collisionPoint);

            // Notify the collided event if it has been set
            context.OnCollided(shape0, shape1, ref axis, collisionPoints);

            // The collection goes back through Recycle as soon as OnCollided returns, so a handler
            // that needs the points later has to copy them.
            CollisionPointCollection.Recycle(collisionPoints);
        }
    }
}
