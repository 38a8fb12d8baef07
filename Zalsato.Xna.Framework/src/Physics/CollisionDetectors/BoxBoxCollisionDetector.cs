/*
 * Finds the contact between two oriented boxes with a separating-axis test over fifteen axes: the
 * three axes of each box and the nine cross products of one axis from each. Any axis along which
 * the boxes are apart by more than the context tolerance ends the test with no callback. Otherwise
 * the axis with the smallest overlap becomes the contact normal, and the contact points come from
 * clipping each box's edges against the other box's faces. If clipping yields nothing, a single
 * point comes from the box corners or from the two crossing edges. The points are passed to
 * context.OnCollided. Two static buffers are shared by every call and every instance.
 */
namespace Zalsato.Xna.Framework.Physics.CollisionDetectors
{
    using System;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Collision detector for box vs box collision pairs.
    /// </summary>
    public class BoxBoxCollisionDetector : CollisionDetector
    {
        /// <summary>
        /// Holds the eight corners of the box being clipped, expressed in the other box's local
        /// frame; GetIntersectionPoints overwrites it on each call.
        /// </summary>
        private static Vector3[] corners = new Vector3[8];

        /// <summary>
        /// Detects collision between the two specified shapes.
        /// </summary>
        /// <param name="shape0">The first shape.</param>
        /// <param name="shape1">The second shape.</param>
        /// <param name="context">The context used for collision response.</param>
        public override void Detect(CollisionShape shape0, CollisionShape shape1, CollisionContext context)
        {
            // Both casts throw if either shape is not a CollisionBox; CollisionSystem only picks
            // this detector for a box-box pair.
            var box0 = (CollisionBox)shape0;
            var box1 = (CollisionBox) shape1;

            // Points from box0's center to box1's center; its sign along an axis decides which way
            // the final normal faces.
            var difference = new Vector3 { X = box1.Position.X - box0.Position.X, Y = box1.Position.Y - box0.Position.Y, Z = box1.Position.Z - box0.Position.Z };
            var penetrationDepth = float.MaxValue;
            // Encodes the winning axis: 0–2 are box0's axes, 3–5 are box1's axes, and 6–14 are the
            // cross products, numbered 6 + i * 3 + j.
            var bestAxis = -1;
            var axis = Vector3.Zero;
            var normal = Vector3.Zero;
            
            // box0 axes
            for (var i = 0; i < 3; i++)
            {
                MatrixExtension.GetAxis(ref box0.Orientation, (MatrixAxis)i, out axis);
                float depth;
                // GetPenetrationDepth normalizes axis in place, so normal always keeps a unit
                // vector; a true result means the boxes are separated along this axis.
                if (GetPenetrationDepth(box0, box1, ref axis, ref difference, context.Tolerance, out depth))
                {
                    return;
                }
                if (depth < penetrationDepth)
                {
                    normal = axis;
                    penetrationDepth = depth;
                    bestAxis = i;
                }
                MatrixExtension.GetAxis(ref box1.Orientation, (MatrixAxis)i, out axis);
                if (GetPenetrationDepth(box0, box1, ref axis, ref difference, context.Tolerance, out depth))
                {
                    return;
                }
                if (depth < penetrationDepth)
                {
                    normal = axis;
                    penetrationDepth = depth;
                    bestAxis = i + 3;
                }
            }

            Vector3 axis0;
            Vector3 axis1;
            // Two nearly parallel axes give a near-zero cross product. GetPenetrationDepth reports
            // float.MaxValue for it, so that pair can never win.
            for (var i = 0; i < 3; i++)
            {
                MatrixExtension.GetAxis(ref box0.Orientation, (MatrixAxis)i, out axis0);
                for (var j = 0; j < 3; j++)
                {
                    MatrixExtension.GetAxis(ref box1.Orientation, (MatrixAxis)j, out axis1);
                    Vector3.Cross(ref axis0, ref axis1, out axis);
                    float depth;
                    if (GetPenetrationDepth(box0, box1, ref axis, ref difference, context.Tolerance, out depth))
                    {
                        return;
                    }
                    if (depth < penetrationDepth)
                    {
                        normal = axis;
                        penetrationDepth = depth;
                        // For example, box0's axis 1 crossed with box1's axis 2 gives 6 + 1 * 3 +
                        // 2 = 11.
                        bestAxis = 6 + (i * 3) + j;
                    }
                }
            }

            // Flips the normal so it points from box1 toward box0. For example, if box1 lies at +X
            // of box0 and X wins, the dot product is positive and the normal becomes -X.
            if ((difference.X * normal.X) + (difference.Y * normal.Y) + (difference.Z * normal.Z) > 0f)
            {
                normal.X = -normal.X;
                normal.Y = -normal.Y;
                normal.Z = -normal.Z;
            }

            // The shared list still holds the previous call's points until it is cleared here.
            intersectionPoints.Clear();

            // The depth can be slightly negative when the boxes are apart but within tolerance. In
            // that case clipping is skipped and the fallback point below carries the negative
            // depth.
            if (penetrationDepth > -MathExtension.Epsilon)
            {
                // Clips box1's edges against box0's faces, then box0's edges against box1's faces,
                // adding world-space points to the same list.
                GetIntersectionPoints(box0, box1, intersectionPoints);
                GetIntersectionPoints(box1, box0, intersectionPoints);
            }

            var collisionPoints = CollisionPointCollection.Retrieve();
            if (intersectionPoints.Count > 0)
            {
                for (var i = 0; i < intersectionPoints.Count; i++)
                {
                    var collisionPoint = CollisionPoint.Retrieve();
                    // Offsets are taken from each collision group's position, not from the shape's
                    // own Position, which also includes OffsetPosition. Every point gets the same
                    // depth.
                    collisionPoint.RelativePosition0.X = intersectionPoints[i].X - shape0.CollisionGroup.Position.X;
                    collisionPoint.RelativePosition0.Y = intersectionPoints[i].Y - shape0.CollisionGroup.Position.Y;
                    collisionPoint.RelativePosition0.Z = intersectionPoints[i].Z - shape0.CollisionGroup.Position.Z;
                    collisionPoint.RelativePosition1.X = intersectionPoints[i].X - shape1.CollisionGroup.Position.X;
                    collisionPoint.RelativePosition1.Y = intersectionPoints[i].Y - shape1.CollisionGroup.Position.Y;
                    collisionPoint.RelativePosition1.Z = intersectionPoints[i].Z - shape1.CollisionGroup.Position.Z;
                    collisionPoint.Depth = penetrationDepth;
                    collisionPoints.Add(collisionPoint);
                }
            }
            else
            {
                // Produces one fallback contact point. A face axis uses the deepest corner of the
                // other box; an edge pair uses a point between the two edges.
                if (bestAxis < 3)
                {
                    // GetExtremePoint returns the point with the smallest projection on its
                    // direction. With -normal, this is box1's point reaching furthest into box0.
                    GetExtremePoint(box1, -normal, out axis);
                }
                else if (bestAxis < 6)
                {
                    GetExtremePoint(box0, normal, out axis);
                }
                else
                {
                    // Decodes the edge pair. For example, 11 becomes 5, giving box0's axis 5 / 3 =
                    // 1 and box1's axis 5 % 3 = 2.
                    bestAxis -= 6;

                    int index0 = bestAxis / 3;
                    int index1 = bestAxis % 3;

                    MatrixExtension.GetAxis(ref box0.Orientation, (MatrixAxis)index0, out axis0);
                    MatrixExtension.GetAxis(ref box1.Orientation, (MatrixAxis)index1, out axis1);
                    // This axis is the normal of the plane that holds box1's edge direction and
                    // the contact normal.
                    Vector3.Cross(ref normal, ref axis1, out axis);

                    var den = (axis0.X * axis.X) + (axis0.Y * axis.Y) + (axis0.Z * axis.Z);

                    // A near-zero den means box0's edge lies parallel to that plane and no single
                    // crossing point exists. The pooled collection goes back to Recycle and no
                    // collision is reported.
                    if (Math.Abs(den) < MathExtension.Epsilon)
                    {
                        CollisionPointCollection.Recycle(collisionPoints);
                        return;
                    }

                    Vector3 point0;
                    GetExtremePoint(box0, normal, out point0);
                    Vector3 point1;
                    GetExtremePoint(box1, -normal, out point1);

                    var projection1 = (axis.X * point1.X) + (axis.Y * point1.Y) + (axis.Z * point1.Z);
                    var projection0 = (axis.X * point0.X) + (axis.Y * point0.Y) + (axis.Z * point0.Z) ;

                    // Solves axis · (point0 + t * axis0) = axis · point1, so point0 slides along
                    // box0's edge onto the plane through box1's edge.
                    var t = (projection1 - projection0) / den;

                    point0.X = point0.X + (axis0.X * t);
                    point0.Y = point0.Y + (axis0.Y * t);
                    point0.Z = point0.Z + (axis0.Z * t);

                    var halfDepth = penetrationDepth * 0.5f;

                    // Moves half the depth along the normal, toward box0's side, to place the
                    // point between the two edges.
                    axis.X = point0.X + (normal.X * halfDepth);
                    axis.Y = point0.Y + (normal.Y * halfDepth);
                    axis.Z = point0.Z + (normal.Z * halfDepth);
                }

                var collisionPoint = CollisionPoint.Retrieve();
                collisionPoint.RelativePosition0.X = axis.X - shape0.CollisionGroup.Position.X;
                collisionPoint.RelativePosition0.Y = axis.Y - shape0.CollisionGroup.Position.Y;
                collisionPoint.RelativePosition0.Z = axis.Z - shape0.CollisionGroup.Position.Z;
                collisionPoint.RelativePosition1.X = axis.X - shape1.CollisionGroup.Position.X;
                collisionPoint.RelativePosition1.Y = axis.Y - shape1.CollisionGroup.Position.Y;
                collisionPoint.RelativePosition1.Z = axis.Z - shape1.CollisionGroup.Position.Z;
                collisionPoint.Depth = penetrationDepth;
                collisionPoints.Add(collisionPoint);
            }
            
            // The collection is handed to Recycle right after the callback returns.
            context.OnCollided(shape0, shape1, ref normal, collisionPoints);
            CollisionPointCollection.Recycle(collisionPoints);
        }

        /// <summary>
        /// Collects the clipped contact points for one Detect call; Detect clears it at the start
        /// of each call.
        /// </summary>
        private static readonly System.Collections.Generic.List<Vector3> intersectionPoints = new System.Collections.Generic.List<Vector3>(16);


        /// <summary>
        /// Computes the overlap of the two boxes projected on axis, which need not be a unit
        /// vector. Each box contributes the sum of extent * |axis · box axis|, and the projected
        /// center distance is subtracted. For example, unit-extent boxes with identity orientation
        /// and centers 1.5 apart on X give 1 + 1 − 1.5 = 0.5 along X.
        /// </summary>
        private static bool GetPenetrationDepth(CollisionBox box0, CollisionBox box1, ref Vector3 axis, ref Vector3 difference, float collisionTolerance, out float depth)
        {
            var lengthSquared = (axis.X * axis.X) + (axis.Y * axis.Y) + (axis.Z * axis.Z);
            // A degenerate axis is neither accepted nor reported as separating; it returns
            // float.MaxValue and is left unnormalized.
            if (lengthSquared < MathExtension.Epsilon)
            {
                depth = float.MaxValue;
                return false;
            }

            var axisDotCenterDifference = (difference.X * axis.X) + (difference.Y * axis.Y) + (difference.Z * axis.Z);

            depth = box0.Extents.X * Math.Abs((axis.X * box0.Orientation.M11) + (axis.Y * box0.Orientation.M12) + (axis.Z * box0.Orientation.M13)) +
                    box0.Extents.Y * Math.Abs((axis.X * box0.Orientation.M21) + (axis.Y * box0.Orientation.M22) + (axis.Z * box0.Orientation.M23)) +
                    box0.Extents.Z * Math.Abs((axis.X * box0.Orientation.M31) + (axis.Y * box0.Orientation.M32) + (axis.Z * box0.Orientation.M33)) +
                    box1.Extents.X * Math.Abs((axis.X * box1.Orientation.M11) + (axis.Y * box1.Orientation.M12) + (axis.Z * box1.Orientation.M13)) +
                    box1.Extents.Y * Math.Abs((axis.X * box1.Orientation.M21) + (axis.Y * box1.Orientation.M22) + (axis.Z * box1.Orientation.M23)) +
                    box1.Extents.Z * Math.Abs((axis.X * box1.Orientation.M31) + (axis.Y * box1.Orientation.M32) + (axis.Z * box1.Orientation.M33)) -
                    Math.Abs(axisDotCenterDifference);

            // The separation test uses the unscaled depth. Only the depth and axis returned from a
            // non-separating call are scaled to unit length.
            if (depth < -(collisionTolerance + MathExtension.Epsilon))
            {
                return true;
            }

            // For a cross axis of length 0.5, the scale is 2, so the depth doubles.
            var scale = 1.0f / (float)Math.Sqrt(lengthSquared);
            axis.X = axis.X * scale;
            axis.Y = axis.Y * scale;
            axis.Z = axis.Z * scale;
            depth = depth * scale;

            return false;
        }


        /// <summary>
        /// Starts at the box center and, for each box axis, steps one extent against the sign of
        /// its projection on the given direction. This gives the corner whose projection on that
        /// direction is smallest. An axis with a projection within Epsilon of zero leaves the
        /// center unchanged along it, giving an edge or face midpoint instead.
        /// </summary>
        private static void GetExtremePoint(CollisionBox box, Vector3 axis, out Vector3 result)
        {
            result.X = box.Position.X;
            result.Y = box.Position.Y;
            result.Z = box.Position.Z;

            var projection = (axis.X * box.Orientation.M11) + (axis.Y * box.Orientation.M12) + (axis.Z * box.Orientation.M13);

            if (projection < -MathExtension.Epsilon)
            {
                result.X = result.X + (box.Orientation.M11 * box.Extents.X);
                result.Y = result.Y + (box.Orientation.M12 * box.Extents.X);
                result.Z = result.Z + (box.Orientation.M13 * box.Extents.X);
            }
            else if (projection >= MathExtension.Epsilon)
            {
                result.X = result.X - (box.Orientation.M11 * box.Extents.X);
                result.Y = result.Y - (box.Orientation.M12 * box.Extents.X);
                result.Z = result.Z - (box.Orientation.M13 * box.Extents.X);
            }

            projection = (axis.X * box.Orientation.M21) + (axis.Y * box.Orientation.M22) + (axis.Z * box.Orientation.M23);
            if (projection < -MathExtension.Epsilon)
            {
                result.X = result.X + (box.Orientation.M21 * box.Extents.Y);
                result.Y = result.Y + (box.Orientation.M22 * box.Extents.Y);
                result.Z = result.Z + (box.Orientation.M23 * box.Extents.Y);
            }
            else if (projection >= MathExtension.Epsilon)
            {
                result.X = result.X - (box.Orientation.M21 * box.Extents.Y);
                result.Y = result.Y - (box.Orientation.M22 * box.Extents.Y);
                result.Z = result.Z - (box.Orientation.M23 * box.Extents.Y);
            }

            projection = (axis.X * box.Orientation.M31) + (axis.Y * box.Orientation.M32) + (axis.Z * box.Orientation.M33);
            if (projection < -MathExtension.Epsilon)
            {
                result.X = result.X + (box.Orientation.M31 * box.Extents.Z);
                result.Y = result.Y + (box.Orientation.M32 * box.Extents.Z);
                result.Z = result.Z + (box.Orientation.M33 * box.Extents.Z);
            }
            else if (projection >= MathExtension.Epsilon)
            {
                result.X = result.X - (box.Orientation.M31 * box.Extents.Z);
                result.Y = result.Y - (box.Orientation.M32 * box.Extents.Z);
                result.Z = result.Z - (box.Orientation.M33 * box.Extents.Z);
            }
        }

        private static void GetIntersectionPoints(CollisionBox box0, CollisionBox box1, System.Collections.Generic.List<Vector3> intersectionPoints)
        {
            var difference = new Vector3 {X = box1.Position.X - box0.Position.X, Y = box1.Position.Y - box0.Position.Y, Z = box1.Position.Z - box0.Position.Z};
            // Turns box1's center into box0's local coordinates by dotting the offset with each of
            // box0's axes.
            var boxDifference = new Vector3
                                    {
                                        X = (difference.X * box0.Orientation.M11) + (difference.Y * box0.Orientation.M12) + (difference.Z * box0.Orientation.M13),
                                        Y = (difference.X * box0.Orientation.M21) + (difference.Y * box0.Orientation.M22) + (difference.Z * box0.Orientation.M23),
                                        Z = (difference.X * box0.Orientation.M31) + (difference.Y * box0.Orientation.M32) + (difference.Z * box0.Orientation.M33)
                                    };

            // Row k of this matrix is box1's axis k expressed in box0's frame; each entry is a dot
            // product of one box1 axis with one box0 axis.
            Matrix orientation = new Matrix
            {
                M11 = (box1.Orientation.M11 * box0.Orientation.M11) + (box1.Orientation.M12 * box0.Orientation.M12) + (box1.Orientation.M13 * box0.Orientation.M13),
                M12 = (box1.Orientation.M11 * box0.Orientation.M21) + (box1.Orientation.M12 * box0.Orientation.M22) + (box1.Orientation.M13 * box0.Orientation.M23),
                M13 = (box1.Orientation.M11 * box0.Orientation.M31) + (box1.Orientation.M12 * box0.Orientation.M32) + (box1.Orientation.M13 * box0.Orientation.M33),
                M21 = (box1.Orientation.M21 * box0.Orientation.M11) + (box1.Orientation.M22 * box0.Orientation.M12) + (box1.Orientation.M23 * box0.Orientation.M13),
                M22 = (box1.Orientation.M21 * box0.Orientation.M21) + (box1.Orientation.M22 * box0.Orientation.M22) + (box1.Orientation.M23 * box0.Orientation.M23),
                M23 = (box1.Orientation.M21 * box0.Orientation.M31) + (box1.Orientation.M22 * box0.Orientation.M32) + (box1.Orientation.M23 * box0.Orientation.M33),
                M31 = (box1.Orientation.M31 * box0.Orientation.M11) + (box1.Orientation.M32 * box0.Orientation.M12) + (box1.Orientation.M33 * box0.Orientation.M13),
                M32 = (box1.Orientation.M31 * box0.Orientation.M21) + (box1.Orientation.M32 * box0.Orientation.M22) + (box1.Orientation.M33 * box0.Orientation.M23),
                M33 = (box1.Orientation.M31 * box0.Orientation.M31) + (box1.Orientation.M32 * box0.Orientation.M32) + (box1.Orientation.M33 * box0.Orientation.M33),
                M44 = 1.0f
            };

            // Passes box1's local center, axes and extents to CollisionBox.GetBoxCorners along
            // with the shared corners array, which the edge loop below reads.
            CollisionBox.GetBoxCorners(ref boxDifference, ref orientation, ref box1.Extents, corners);

            var count = 0;
            for (var i = 0; i < CollisionBox.Edges.Length; i++)
            {
                Vector3 cornerPoint0 = corners[(int) CollisionBox.Edges[i].CornerType0];
                Vector3 cornerPoint1 = corners[(int) CollisionBox.Edges[i].CornerType1];

                count += GetIntersectionPoints(box0, ref cornerPoint0, ref cornerPoint1, intersectionPoints);

                // Stops clipping further edges once this call has added eight or more points. Each
                // edge can add two, so the count can reach nine.
                if (count >= 8)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Clips one edge, given in box's local frame, against the box faces it crosses. It adds
        /// each crossing point that lies on the face to the list in world space, and returns after
        /// at most two points.
        /// </summary>
        private static int GetIntersectionPoints(CollisionBox box, ref Vector3 edgePoint0, ref Vector3 edgePoint1, System.Collections.Generic.List<Vector3> intersectionPoints)
        {
            var difference = new Vector3 {X = edgePoint1.X - edgePoint0.X, Y = edgePoint1.Y - edgePoint0.Y, Z = edgePoint1.Z - edgePoint0.Z};
            // The unit direction lets the 0.1 threshold below skip face pairs the edge runs nearly
            // parallel to.
            Vector3Extension.SafeNormalize(ref difference);

            var count = 0;
            for (var i = 0; i < 3; i++)
            {
                if (Math.Abs(Vector3Extension.GetComponent(ref difference, (VectorIndex)i)) < 0.1f)
                {
                    // This axis must have some difference, discard it
                    continue;
                }

                // The other two axis are parallel to the plane we're testing
                var axis0 = (i + 1) % 3;
                var axis1 = (i + 2) % 3;

                var modifier = -Vector3Extension.GetComponent(ref box.Extents, (VectorIndex)i);

                // The condition that the line segment must be on one side or the plane, is tested twice, one for each side of the box
                for (var j = 0; j < 2; j++)
                {
                    // These are the signed distances of the endpoints from the face plane at
                    // coordinate modifier: -extent on the first pass, +extent on the second.
                    var p0 = (Vector3Extension.GetComponent(ref edgePoint0, (VectorIndex)i)) - modifier;
                    var p1 = (Vector3Extension.GetComponent(ref edgePoint1, (VectorIndex)i)) - modifier;

                    var t = float.MinValue;

                    // Opposite signs mean the edge crosses the plane. For example, with extent 1
                    // and an edge from x = -3 to x = 1, p0 = -2 and p1 = 2, so t = 0.5 and the
                    // point is at x = -1.
                    if (p0 * p1 < -MathExtension.Epsilon)
                    {
                        t = -p0 / (p1 - p0);
                    }
                    else if (Math.Abs(p0) < MathExtension.Epsilon)
                    {
                        // An endpoint lying on the plane counts as the crossing even though the
                        // signs do not differ.
                        t = 0;
                    }
                    else if (Math.Abs(p1) < MathExtension.Epsilon)
                    {
                        t = 1;
                    }

                    // When no case applied, t stays at float.MinValue and the face is skipped.
                    if (t >= 0)
                    {
                        var w = 1f - t;
                        Vector3 intersectionPoint;
                        intersectionPoint.X = edgePoint0.X*w + edgePoint1.X*t;
                        intersectionPoint.Y = edgePoint0.Y*w + edgePoint1.Y*t;
                        intersectionPoint.Z = edgePoint0.Z*w + edgePoint1.Z*t;

                        var c1 = Vector3Extension.GetComponent(ref intersectionPoint, (VectorIndex)axis0);
                        var c2 = Vector3Extension.GetComponent(ref intersectionPoint, (VectorIndex)axis1);

                        // Epsilon widens the face slightly, so crossings exactly on its border are
                        // kept.
                        var extent0 = Vector3Extension.GetComponent(ref box.Extents, (VectorIndex)axis0) + MathExtension.Epsilon;
                        var extent1 = Vector3Extension.GetComponent(ref box.Extents, (VectorIndex)axis1) + MathExtension.Epsilon;
                        if (c1 > -extent0 && c1 < extent0 && c2 > -extent1 && c2 < extent1)
                        {
                            Vector3 addPoint;
                            // Maps the local point back to world space as Position plus x, y and z
                            // times the box's three axis rows.
                            addPoint.X = box.Position.X + ((intersectionPoint.X * box.Orientation.M11) + (intersectionPoint.Y * box.Orientation.M21) + (intersectionPoint.Z * box.Orientation.M31));
                            addPoint.Y = box.Position.Y + ((intersectionPoint.X * box.Orientation.M12) + (intersectionPoint.Y * box.Orientation.M22) + (intersectionPoint.Z * box.Orientation.M32));
                            addPoint.Z = box.Position.Z + ((intersectionPoint.X * box.Orientation.M13) + (intersectionPoint.Y * box.Orientation.M23) + (intersectionPoint.Z * box.Orientation.M33));
                            intersectionPoints.Add(addPoint);

                            if (++count == 2)
                            {
                                return count;
                            }
                        }
                    }
                    
                    // Switches to the opposite face for the second pass.
                    modifier = -modifier;
                }
            }
            
            return count;
        }
    }
}
