/*
 * Tests a box against a plane and reports up to four box corners that lie behind the plane, or
 * within tolerance of it, as contact points. A cheap test on the box centre rejects most pairs
 * before any corner is examined. Each qualifying corner becomes a pooled CollisionPoint holding
 * its depth and its offsets from both shapes' collision groups. The plane's normal is handed to
 * context.OnCollided as the contact normal, and the pooled collection is returned to its pool
 * right after that call.
 */
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics.CollisionDetectors
{
    /// <summary>
    /// Detects collisions between a BoundingBox and a Plane.
    /// </summary>
    public class BoxPlaneCollisionDetector : CollisionDetector
    {
        #region CollisionDetector Implementation

        /// <summary>
        /// Detects a potential collision from two collision shapes.
        /// </summary>
        /// <param name="shape0">
        /// The first CollisionShape to process.
        /// </param>
        /// <param name="shape1">
        /// The second CollisionShape to process.
        /// </param>
        /// <param name="context">
        /// The CollisionContext for the collision detection.
        /// </param>
        public override void Detect(CollisionShape shape0, CollisionShape shape1,
            CollisionContext context)
        {
            // Cast the CollisionShapes to a CollisionBox and
            // CollisionPlane.
            CollisionBox box = (CollisionBox)shape0;
            // The casts throw InvalidCastException unless the box is passed first and the plane
            // second, and the contact offsets and normal direction below depend on that order.
            CollisionPlane plane = (CollisionPlane)shape1;

            // Calculate the signed distance of the box's position
            // from the plane.
            float r = plane.Normal.X * box.Position.X + plane.Normal.Y *
                box.Position.Y + plane.Normal.Z * box.Position.Z + plane.Distance;

            // If the box is in front of the plane by more than the
            // length of the box's extents, then return.
            if (r > box.Extents.Length() + context.Tolerance)
                return;

            // Retrieve a collision point collection.
            CollisionPointCollection collisionPoints =
                CollisionPointCollection.Retrieve();

            // For each corner of the box, test which side of the
            // plane it lies on.  If the depth is positive, then the
            // corner is below the plane; if negative, then the corner
            // is above the plane.
            for (int i = 0; i < box.Corners.Length; i++)
            {
                // d is the corner's signed distance negated, so it is positive behind the plane.
                // For example, with normal (0,1,0) and Distance 0, a corner at y = -0.2 gives d =
                // 0.2. A corner at y = 0.05 with tolerance 0.1 gives d = -0.05, which still passes
                // and is reported with a negative depth.
                float d = -(plane.Normal.X * box.Corners[i].X + 
                    plane.Normal.Y * box.Corners[i].Y + 
                    plane.Normal.Z * box.Corners[i].Z + plane.Distance);

                // If the depth is greater than the negative tolerance...
                if (d > -context.Tolerance)
                {
                    // Retrieve an instance of a CollisionPoint.
                    CollisionPoint point = CollisionPoint.Retrieve();

                    // Position as relative offset for first collision shape.
                    point.RelativePosition0.X = box.Corners[i].X -
                        shape0.CollisionGroup.Position.X;
                    // Offsets are measured from the owning CollisionGroup's position rather than
                    // from the box's own position, so a box placed off-centre in its group gets
                    // lever arms about the group origin.
                    point.RelativePosition0.Y = box.Corners[i].Y -
                        shape0.CollisionGroup.Position.Y;
                    point.RelativePosition0.Z = box.Corners[i].Z -
                        shape0.CollisionGroup.Position.Z;

                    // Position as relative offset for second collision shape.
                    point.RelativePosition1.X = box.Corners[i].X -
                        shape1.CollisionGroup.Position.X;
                    // The plane's offset uses its own group's position, so a plane group sitting
                    // at the origin gets the corner coordinates unchanged.
                    point.RelativePosition1.Y = box.Corners[i].Y -
                        shape1.CollisionGroup.Position.Y;
                    point.RelativePosition1.Z = box.Corners[i].Z -
                        shape1.CollisionGroup.Position.Z;

                    // Calculate the penetration depth of the collision.
                    point.Depth = d;

                    // Add the point to the collection.
                    collisionPoints.Add(point);

                    // Once the max collision points are found,
                    // break out of the loop.
                    if (collisionPoints.Count >= 4)
                        break;
                }
            }

            // Collided is raised only when at least one corner qualified. The loop stops at four
            // points, so if all eight corners are submerged, only the first four in Corners order
            // are reported. The collection is recycled right after this call, so OnCollided must
            // copy anything it keeps.
            if (collisionPoints.Count > 0)
                context.OnCollided(shape0, shape1, ref plane.Normal, collisionPoints);

            // Recycle the collision point collection.
            CollisionPointCollection.Recycle(collisionPoints);
        }

        #endregion
    }
}
