/*
 * Tests an oriented box, the first shape, against a sphere, the second. It moves the sphere's
 * center into the box's local frame, clamps it to the box to get the nearest box point, and
 * compares that distance with the radius widened by the tolerance. On contact, the nearest point,
 * taken back to world space, becomes the single contact. The contact carries the unit normal from
 * the sphere's center toward that point and a depth of radius minus distance; a center inside the
 * box takes the nearest face point, the reversed normal and radius plus distance. It goes to the
 * context's collided notification in a pooled collection that is recycled afterwards.
 */
using System;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics.CollisionDetectors
{
    /// <summary>
    /// Detects collision between a box and a sphere.
    /// </summary>
    public class BoxSphereCollisionDetector : CollisionDetector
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
            CollisionBox box = (CollisionBox)shape0;
            // Argument order matters: the box must be shape0 and the sphere shape1, or a cast
            // throws.
            CollisionSphere sphere = (CollisionSphere)shape1;

            // Let sphereRadius be equal to the collision shape's radius and apply the collision detection tolerance.
            float sphereRadius = sphere.Radius + context.Tolerance;

            // Convert the sphere's center point from world to the box's local space
            Vector3 sphereCenter;
            // Row n of the orientation is dotted with the world offset to get local axis n, which
            // applies the transpose of the rotation part. For a pure rotation that is its inverse,
            // putting the box at the origin with Extents as its half-sizes.
            sphereCenter.X = (sphere.Position.X - box.Position.X) * box.Orientation.M11 +
                             (sphere.Position.Y - box.Position.Y) * box.Orientation.M12 +
                             (sphere.Position.Z - box.Position.Z) * box.Orientation.M13;
            sphereCenter.Y = (sphere.Position.X - box.Position.X) * box.Orientation.M21 +
                             (sphere.Position.Y - box.Position.Y) * box.Orientation.M22 +
                             (sphere.Position.Z - box.Position.Z) * box.Orientation.M23;
            // The axis tests that follow reject a sphere lying more than its widened radius past a
            // face on any one axis. Near edges and corners a sphere can pass them while still
            // missing, and the closest-point test settles those cases.
            sphereCenter.Z = (sphere.Position.X - box.Position.X) * box.Orientation.M31 +
                             (sphere.Position.Y - box.Position.Y) * box.Orientation.M32 +
                             (sphere.Position.Z - box.Position.Z) * box.Orientation.M33;

            // If the sphere lies beyond the box's extents on any axis, return.
            if (Math.Abs(sphereCenter.X) - sphereRadius > box.Extents.X ||
                Math.Abs(sphereCenter.Y) - sphereRadius > box.Extents.Y ||
                Math.Abs(sphereCenter.Z) - sphereRadius > box.Extents.Z)
                return;

            // AABB/sphere collision test

            // Closest point within the box
            Vector3 reference =
                new Vector3(
                    MathHelper.Clamp(sphereCenter.X, -box.Extents.X, box.Extents.X),
                    MathHelper.Clamp(sphereCenter.Y, -box.Extents.Y, box.Extents.Y),
                    MathHelper.Clamp(sphereCenter.Z, -box.Extents.Z, box.Extents.Z));

            // A center inside the box is its own closest point, so the reference point moves onto
            // the nearest face instead; the normal is then turned around and the distance added.
            float inside = reference == sphereCenter ? -1.0f : 1.0f;
            if (inside < 0.0f)
            {
                Vector3 gap = box.Extents - new Vector3(Math.Abs(sphereCenter.X), Math.Abs(sphereCenter.Y), Math.Abs(sphereCenter.Z));
                if (gap.X <= gap.Y && gap.X <= gap.Z)
                    reference.X = sphereCenter.X < 0.0f ? -box.Extents.X : box.Extents.X;
                else if (gap.Y <= gap.Z)
                    reference.Y = sphereCenter.Y < 0.0f ? -box.Extents.Y : box.Extents.Y;
                else
                    reference.Z = sphereCenter.Z < 0.0f ? -box.Extents.Z : box.Extents.Z;
            }

            // find delta between the reference point and the object
            float deltaX = reference.X - sphereCenter.X;
            // Clamping each local coordinate to the half-sizes gives the box point nearest the
            // sphere's center.
            float deltaY = reference.Y - sphereCenter.Y;
            // Example: extents (1,1,1), local center (3,0,0), radius 2.5 and zero tolerance give
            // reference (1,0,0) and distance squared 4. That is under 6.25, so they touch, and the
            // depth below is 0.5.
            float deltaZ = reference.Z - sphereCenter.Z;

            // distance between the reference point and object squared
            float distanceSquared = deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ;

            // if distance squared is less than our radius squared, we are colliding
            // similiar to sphere collision, do not alculate square roots unless we are colliding
            // http://xna.moacommunity.com/forums/yaf_postst716_XNA-3D-Collision-Detection.aspx
            if (inside > 0.0f && distanceSquared > sphereRadius * sphereRadius)
                return;

            // Convert the reference point back to world space
            deltaX = box.Position.X + (reference.X * box.Orientation.M11 +
                                       reference.Y * box.Orientation.M21 +
                                       reference.Z * box.Orientation.M31);
            // deltaX, deltaY and deltaZ are reused to hold the reference point in world space,
            // rotated back with the orientation itself and offset by the box position.
            deltaY = box.Position.Y + (reference.X * box.Orientation.M12 +
                                       reference.Y * box.Orientation.M22 +
                                       reference.Z * box.Orientation.M32);
            deltaZ = box.Position.Z + (reference.X * box.Orientation.M13 +
                                       reference.Y * box.Orientation.M23 +
                                       reference.Z * box.Orientation.M33);

            // Normal is from sphere's center to box's reference point
            Vector3 normal;
            normal.X = (deltaX - sphere.Position.X) * inside;
            normal.Y = (deltaY - sphere.Position.Y) * inside;
            normal.Z = (deltaZ - sphere.Position.Z) * inside;
            // For a pure rotation, when the sphere's center lies on the box the reference point
            // equals it, so this vector is zero.
            Vector3Extension.SafeNormalize(ref normal);

            // The sphere's radius minus the distance between reference point and sphere's center is the depth of the collision
            float depth = sphere.Radius - inside * (float)Math.Sqrt(distanceSquared);

            // Retrieve an intersection point
            CollisionPoint collisionPoint = CollisionPoint.Retrieve();
            // Depth leaves out the tolerance, so a contact accepted only because of it has
            // negative depth.
            collisionPoint.RelativePosition0.X = deltaX - shape0.CollisionGroup.Position.X;
            collisionPoint.RelativePosition0.Y = deltaY - shape0.CollisionGroup.Position.Y;
            collisionPoint.RelativePosition0.Z = deltaZ - shape0.CollisionGroup.Position.Z;
            collisionPoint.RelativePosition1.X = deltaX - shape1.CollisionGroup.Position.X;
            collisionPoint.RelativePosition1.Y = deltaY - shape1.CollisionGroup.Position.Y;
            collisionPoint.RelativePosition1.Z = deltaZ - shape1.CollisionGroup.Position.Z;
            collisionPoint.Depth = depth;

            // Create collision point collection
            CollisionPointCollection collisionPoints = CollisionPointCollection.Retrieve();
            collisionPoints.Add(collisionPoint);

            // Notify the collided event if it has been set
            context.OnCollided(shape0, shape1, ref normal, collisionPoints);

            // Recycled as soon as OnCollided returns, as in the sphere detector.
            CollisionPointCollection.Recycle(collisionPoints);
        }
    }
}
