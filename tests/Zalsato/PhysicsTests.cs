/*
 * Checks the physics library's collision detectors, the simple collision system, a sphere's ray
 * test and mass properties, and the point-to-point constraint. Each shape is put in a
 * CollisionGroup whose position decides where the shape is, and contacts reach a Recorder through
 * a CollisionContext. CheckDetector applies one pattern to the detector tests: an overlapping
 * placement must give exactly one contact of known depth and normal, and a separated one must give
 * none. The Link subclass exposes the constraint's solver steps and its add and remove hooks, so
 * they can be driven without a running simulation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;
using Zalsato.Xna.Framework.Physics;
using Zalsato.Xna.Framework.Physics.CollisionDetectors;
using Zalsato.Xna.Framework.Physics.CollisionSystems;

namespace Tests.Zalsato
{
    public class PhysicsTests
    {
        // Keeps what the last contact handed to the callback held.
        private class Recorder : ICollisionCallback
        {
            public int Count;
            public CollisionShape Shape0;
            public CollisionShape Shape1;
            public Vector3 Normal;
            public float Depth;

            /// <summary>
            /// Reads the first contact point's depth, so each callback is expected to carry at
            /// least one point; the fields are overwritten, leaving only the latest contact.
            /// </summary>
            public bool OnCollided(CollisionShape shape0, CollisionShape shape1, ref Vector3 normal, IList<CollisionPoint> points)
            {
                Count++;
                Shape0 = shape0;
                Shape1 = shape1;
                Normal = normal;
                Depth = points[0].Depth;
                return true;
            }
        }

        // Runs the constraint's solver steps, which only the physics solver calls.
        private class Link : PointToPointConstraint
        {
            /// <summary>
            /// Calls PreStep and then Solve with the same elapsed time, and returns Solve's result.
            /// </summary>
            public bool Step(float elapsed)
            {
                PreStep(elapsed);
                return Solve(elapsed);
            }

            public void Added() { OnAdded(); }
            public void Removed() { OnRemoved(); }
        }

        private static CollisionBox Box()
        {
            return new CollisionBox { Extents = new Vector3(1, 1, 1) };
        }

        private static CollisionSphere Sphere()
        {
            return new CollisionSphere { Radius = 1 };
        }

        // Puts the shape in a group of its own at (x, 0, 0).
        private static T Place<T>(T shape, float x) where T : CollisionShape
        {
            // A new group per call means shape.CollisionGroup is this group, which the collision
            // system test reads back for the box and the far sphere.
            var group = new CollisionGroup();
            group.CollisionShapes.Add(shape);
            group.Position = new Vector3(x, 0, 0);
            return shape;
        }

        // Shape0 sits at the origin; shape1At(1.5) overlaps it by 0.5 along X, shape1At(3) is apart.
        private static void CheckDetector(CollisionDetector detector, CollisionShape shape0, Func<float, CollisionShape> shape1At)
        {
            // With unit box extents and a unit sphere radius, shape1 at x = 1.5 overlaps by 1 + 1
            // - 1.5 = 0.5, and at x = 3 it leaves a gap of 1.
            Place(shape0, 0);
            var touching = new Recorder();
            detector.Detect(shape0, shape1At(1.5f), new CollisionContext(touching));
            Assert.Equal(1, touching.Count);
            Assert.Equal(0.5f, touching.Depth, 4);
            // The normal must point along -X, from shape1 back toward shape0 at the origin.
            Assert.Equal(-1f, touching.Normal.X, 4);

            var apart = new Recorder();
            detector.Detect(shape0, shape1At(3f), new CollisionContext(apart));
            Assert.Equal(0, apart.Count);
        }

        [Fact]
        public void SphereSphereDetector_ReportsOnlyTouchingPair()
        {
            CheckDetector(new SphereSphereCollisionDetector(), Sphere(), x => Place(Sphere(), x));
        }

        [Fact]
        public void BoxSphereDetector_ReportsOnlyTouchingPair()
        {
            CheckDetector(new BoxSphereCollisionDetector(), Box(), x => Place(Sphere(), x));

            // A center inside the box is pushed out through the nearest face.
            var inside = new Recorder();
            new BoxSphereCollisionDetector().Detect(Place(Box(), 0), Place(Sphere(), 0.75f), new CollisionContext(inside));
            // The center at 0.75 lies 0.25 from the face at x = 1, so the depth is 0.25 plus the
            // radius 1, which is 1.25.
            Assert.Equal(1.25f, inside.Depth, 4);
            Assert.Equal(-1f, inside.Normal.X, 4);
        }

        [Fact]
        public void BoxBoxDetector_ReportsOnlyTouchingPair()
        {
            CheckDetector(new BoxBoxCollisionDetector(), Box(), x => Place(Box(), x));
        }

        /// <summary>
        /// For x = 1.5 the plane sits at 0.5, which is 0.5 inside the box's face at 1; for x = 3 it
        /// sits at 2, beyond the face.
        /// </summary>
        [Fact]
        public void BoxPlaneDetector_ReportsOnlyTouchingPair()
        {
            // The plane faces the box from x = shape1's x - 1.
            CheckDetector(new BoxPlaneCollisionDetector(), Box(),
                x => Place(new CollisionPlane { Normal = new Vector3(-1, 0, 0), Distance = x - 1 }, 0));
        }

        [Fact]
        public void SimpleCollisionSystem_ReportsBodyContactsInDetectorOrder()
        {
            // The body's sphere sits at the body's position, the origin. The box at 1.5 overlaps
            // it by 0.5, and the far sphere at 10 is out of reach.
            var body = new RigidBody();
            var sphere = Sphere();
            body.CollisionGroup.CollisionShapes.Add(sphere);
            var box = Place(Box(), 1.5f);
            var far = Place(Sphere(), 10f);
            var system = new SimpleCollisionSystem();
            system.CollisionGroups.Add(body.CollisionGroup);
            system.CollisionGroups.Add(box.CollisionGroup);
            system.CollisionGroups.Add(far.CollisionGroup);
            var recorder = new Recorder();
            var context = new CollisionContext(recorder);

            // The body's own group is skipped and the box detector gets the box first.
            system.DetectCollisions(body, context);
            // Count adds up across calls because the same recorder serves both of them.
            Assert.Equal(1, recorder.Count);
            // In the box-sphere pair, the box arrives as shape0 and the body's sphere as shape1.
            Assert.Same(box, recorder.Shape0);
            Assert.Same(sphere, recorder.Shape1);

            // Moving the body moves its sphere next to the far one.
            body.Position = new Vector3(8.5f, 0, 0);
            system.DetectCollisions(body, context);
            // At 8.5 the body's sphere is 1.5 from the far sphere and overlaps it by 0.5, while
            // the box is now 7 away, so exactly one contact is added.
            Assert.Equal(2, recorder.Count);
            Assert.Same(far, recorder.Shape1);
        }

        [Fact]
        public void CollisionSphere_HitsRayAndGivesSolidSphereMass()
        {
            var sphere = Sphere();
            var ray = new CollisionRay { Position = new Vector3(-3, 0, 0), Vector = new Vector3(4, 0, 0) };
            Vector3 position, normal;
            float t;
            // The segment runs from x = -3 to x = 1 and meets the surface at x = -1, where t = (-1
            // - (-3)) / 4 = 0.5 and the outward normal is -X.
            Assert.True(sphere.IntersectsWith(ref ray, out position, out normal, out t));
            Assert.Equal(0.5f, t, 4);
            Assert.Equal(-1f, position.X, 4);
            Assert.Equal(-1f, normal.X, 4);
            ray.Position.Y = 2;
            // Raised to y = 2, the segment passes outside the radius of 1.
            Assert.False(sphere.IntersectsWith(ref ray, out position, out normal, out t));
            // A segment shorter than the radius still hits where it crosses the surface.
            ray = new CollisionRay { Position = new Vector3(-1.2f, 0, 0), Vector = new Vector3(0.5f, 0, 0) };
            Assert.True(sphere.IntersectsWith(ref ray, out position, out normal, out t));
            // From -1.2, the surface at -1 is 0.2 along a segment of length 0.5, so t = 0.4.
            Assert.Equal(0.4f, t, 4);

            sphere.Radius = 2;
            float mass;
            Matrix inertia;
            // With the first argument 1 and radius 2, the mass equals the volume 4/3·π·2³ ≈ 33.51,
            // and each diagonal inertia term is 2/5·m·r².
            sphere.CalculateMassProperties(1, out mass, out inertia);
            Assert.Equal(33.51f, mass, 2);
            Assert.Equal(0.4f * mass * 4, inertia.M11, 3);
            Assert.Equal(inertia.M11, inertia.M33);
        }

        [Fact]
        public void PointToPointConstraint_PullsAnchorsTogether()
        {
            // The anchors sit 0.5 right of body0 and 0.5 left of body1. With the bodies at x = 0
            // and x = 2, the anchors fall at 0.5 and 1.5, which is 1 apart.
            var link = new Link { RelativePosition0 = new Vector3(0.5f, 0, 0), RelativePosition1 = new Vector3(-0.5f, 0, 0) };
            var bodies = new RigidBody[2];
            for (int i = 0; i < 2; i++)
            {
                var sphere = new CollisionSphere { Radius = 0.5f };
                bodies[i] = new RigidBody();
                bodies[i].CollisionGroup.CollisionShapes.Add(sphere);
                bodies[i].Position = new Vector3(2 * i, 0, 0);
                float mass;
                Matrix inertia;
                sphere.CalculateMassProperties(1, out mass, out inertia);
                // Both bodies get the mass properties of the same radius-0.5 sphere, so they weigh
                // the same.
                bodies[i].SetMassProperties(mass, inertia);
            }
            link.RigidBody0 = bodies[0];
            link.RigidBody1 = bodies[1];
            // Added to the simulation, the link is in each body's list once; removed, in none.
            link.Added();
            Assert.Same(link, Assert.Single(bodies[1].Constraints.Items));

            // The anchors are 1 apart; the bodies close the gap beyond the 0.05 tolerance in one second.
            Assert.True(link.Step(1f / 60));
            // body0 is pulled toward body1, on its +X side.
            Assert.True(bodies[0].Velocity.X > 0);
            Assert.Equal(0.95f, bodies[0].Velocity.X - bodies[1].Velocity.X, 4);
            link.Removed();
            Assert.Empty(bodies[0].Constraints.Items);
        }
    }
}
