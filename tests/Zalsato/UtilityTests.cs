/*
 * Checks the framework's math and utility extensions against XNA's full-matrix operations and
 * hand-worked values. It covers matrix axes and 3x3 operations, inertia transfer, yaw/pitch/roll
 * decomposition, quaternion axes and rotations, integer helpers, random draws, triangle extraction
 * from models, an object pool and a keyed component collection. The two Near overloads and
 * FloatComparer compare floats within 1e-4, while exact comparisons are kept for values that must
 * match bit for bit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using Zalsato.Xna.Framework;
using Zalsato.Xna.Framework.Viewpoint;
using Zalsato.Xna.Framework.Viewpoint.Cameras;

namespace Tests.Zalsato
{
    public class UtilityTests
    {
        /// <summary>
        /// Fails if any of the 16 entries of expected - actual reaches 1e-4 in magnitude; the
        /// failure message prints both matrices.
        /// </summary>
        private static void Near(Matrix expected, Matrix actual)
        {
            Matrix difference = expected - actual;
            foreach (float value in new[] { difference.M11, difference.M12, difference.M13, difference.M14,
                difference.M21, difference.M22, difference.M23, difference.M24, difference.M31, difference.M32,
                difference.M33, difference.M34, difference.M41, difference.M42, difference.M43, difference.M44 })
                Assert.True(Math.Abs(value) < 1e-4f, string.Format("expected {0}, got {1}", expected, actual));
        }

        private static void Near(Vector3 expected, Vector3 actual)
        {
            // Compares by the length of the difference, so the tolerance covers all three
            // components together.
            Assert.True((expected - actual).Length() < 1e-4f, string.Format("expected {0}, got {1}", expected, actual));
        }

        [Fact]
        public void MatrixExtension_AxesAreTheRowsOfTheMatrix()
        {
            Matrix m = Matrix.CreateFromYawPitchRoll(0.3f, 0.2f, 0.1f) * Matrix.CreateTranslation(new Vector3(1, 2, 3));
            // GetAxis returns matrix rows: X is M11..M13 (Right), and Z is M31..M33, which XNA
            // calls Backward.
            Assert.Equal(m.Right, m.GetAxis(MatrixAxis.X));
            Assert.Equal(m.Backward, m.GetAxis(MatrixAxis.Z));
            Vector3 axis;
            MatrixExtension.GetAxis(ref m, MatrixAxis.Y, out axis);
            Assert.Equal(m.Up, axis);

            Vector3 right = m.Right;
            // Only the fourth row's first three entries change; M44 stays 1 and the rotation rows
            // are untouched.
            MatrixExtension.SetAxis(ref m, MatrixAxis.Translation, new Vector3(4, 5, 6));
            Assert.Equal(new Vector3(4, 5, 6), m.Translation);
            Assert.Equal(1f, m.M44);
            Assert.Equal(right, m.Right);
        }

        [Fact]
        public void MatrixExtension_3x3OperationsAndViewAgreeWithFullMatrices()
        {
            // a has a non-uniform scale, so Invert33 is checked on a general matrix; b is a pure
            // rotation.
            Matrix a = Matrix.CreateScale(1, 2, 3) * Matrix.CreateFromYawPitchRoll(0.3f, 0.2f, 0.1f);
            Matrix b = Matrix.CreateFromYawPitchRoll(-0.5f, 0.4f, 0.2f);
            Matrix result;

            // Neither matrix has a translation, so the full XNA product agrees with the 3x3 one in
            // all 16 entries.
            Near(a * b, MatrixExtension.Multiply33(a, b));
            MatrixExtension.Multiply33(ref a, ref b, out result);
            Near(a * b, result);

            // A rotation's transpose is its inverse.
            Near(Matrix.Invert(b), MatrixExtension.Transpose33(b));
            MatrixExtension.Transpose33(ref b, out result);
            Near(Matrix.Invert(b), result);

            // MultiplyTranspose33(a, b) is a times b transposed, which equals a * Invert(b) only
            // because b is a rotation.
            Near(a * Matrix.Invert(b), MatrixExtension.MultiplyTranspose33(a, b));
            MatrixExtension.MultiplyTranspose33(ref a, ref b, out result);
            Near(a * Matrix.Invert(b), result);

            Near(Matrix.Invert(a), MatrixExtension.Invert33(a));
            MatrixExtension.Invert33(ref a, out result);
            Near(Matrix.Invert(a), result);

            // a expressed in b's axes.
            Near(Matrix.Invert(b) * a * b, MatrixExtension.ConvertBasis33(a, b));
            MatrixExtension.ConvertBasis33(ref a, ref b, out result);
            Near(Matrix.Invert(b) * a * b, result);

            // The view is the inverse of the camera's world transform.
            Vector3 position = new Vector3(1, 2, 3);
            // The world transform rotates by b and then moves to position; its inverse is the
            // view.
            Near(Matrix.Invert(b * Matrix.CreateTranslation(position)), MatrixExtension.CreateView(position, b));
            MatrixExtension.CreateView(ref position, ref b, out result);
            Near(Matrix.Invert(b * Matrix.CreateTranslation(position)), result);
        }

        [Fact]
        public void MatrixExtension_TransferAxisShiftsTheInertiaByTheParallelAxisRule()
        {
            Matrix inertia = Matrix.CreateScale(1, 2, 3);
            Vector3 offset = new Vector3(1, 2, 0);
            // Parallel-axis rule with mass 2 and d = (1, 2, 0), so |d|² = 5. The diagonal terms
            // are 1 + 2·(5 - 1) = 9, 2 + 2·(5 - 4) = 4 and 3 + 2·5 = 13, the xy terms are -2·1·2 =
            // -4, and M44 keeps the 1 from CreateScale.
            Matrix expected = new Matrix(9, -4, 0, 0, -4, 4, 0, 0, 0, 0, 13, 0, 0, 0, 0, 1);
            Near(expected, MatrixExtension.TransferAxis(inertia, offset, 2));
            Matrix result;
            MatrixExtension.TransferAxis(ref inertia, offset, 2, out result);
            Near(expected, result);
        }

        [Fact]
        public void MatrixExtension_DecomposeGivesBackYawPitchAndRoll()
        {
            float yaw, pitch, roll;
            // A yaw and pitch with no roll come back within 1e-4.
            Matrix.CreateFromYawPitchRoll(0.4f, -0.3f, 0).Decompose(out yaw, out pitch, out roll);
            Assert.Equal(new[] { 0.4f, -0.3f, 0f }, new[] { yaw, pitch, roll }, new FloatComparer());

            // A pure roll comes back with yaw and pitch at zero.
            Matrix rolled = Matrix.CreateFromYawPitchRoll(0, 0, 0.5f);
            MatrixExtension.Decompose(ref rolled, out yaw, out pitch, out roll);
            Assert.Equal(new[] { 0f, 0f, 0.5f }, new[] { yaw, pitch, roll }, new FloatComparer());

            // Rolled a quarter turn, pitch can't be told from yaw: all of it is yaw.
            Matrix.CreateFromYawPitchRoll(0.3f, 0, MathHelper.PiOver2).Decompose(out yaw, out pitch, out roll);
            Assert.Equal(new[] { 0.3f, 0f, MathHelper.PiOver2 }, new[] { yaw, pitch, roll }, new FloatComparer());
        }

        [Fact]
        public void QuaternionExtension_AxesAreTheRotatedUnitVectors()
        {
            Quaternion q = Quaternion.CreateFromRotationMatrix(Matrix.CreateFromYawPitchRoll(0.3f, 0.2f, 0.1f));
            Matrix m = Matrix.CreateFromQuaternion(q);
            // Each quaternion helper must match the matrix built from the same quaternion; the
            // forward helpers are checked against the matrix's Backward row, which is +Z.
            Near(m.Right, QuaternionExtension.GetRightAxis(q));
            Near(m.Up, QuaternionExtension.GetUpAxis(q));
            Near(m.Backward, QuaternionExtension.GetForwardAxis(q));
            Near(m.Up, q.GetAxis(QuaternionAxis.Up));
            Near(m.Right, QuaternionExtension.GetAxis(ref q, QuaternionAxis.Right));
            Vector3 forward, right, up;
            QuaternionExtension.GetAxis(ref q, QuaternionAxis.Forward, out forward);
            Near(m.Backward, forward);
            QuaternionExtension.GetForwardAxis(ref q, out forward);
            QuaternionExtension.GetRightAxis(ref q, out right);
            QuaternionExtension.GetUpAxis(ref q, out up);
            Near(m.Backward, forward);
            Near(m.Right, right);
            Near(m.Up, up);
            QuaternionExtension.Decompose(ref q, out forward, out right, out up);
            Near(m.Backward, forward);
            Near(m.Right, right);
            Near(m.Up, up);
            // A value outside the named axes must throw ArgumentException.
            Assert.Throws<ArgumentException>(() => q.GetAxis((QuaternionAxis)3));
        }

        [Fact]
        public void QuaternionExtension_CreateRotationToTurnsSourceOntoDestination()
        {
            // Turning UnitX onto UnitY is a quarter turn about Z.
            Near(Vector3.UnitY, Vector3.Transform(Vector3.UnitX,
                Matrix.CreateFromQuaternion(QuaternionExtension.CreateRotationTo(Vector3.UnitX, Vector3.UnitY))));
            // Opposite directions take a half turn about an axis across them.
            Near(Vector3.Left, Vector3.Transform(Vector3.UnitX,
                Matrix.CreateFromQuaternion(QuaternionExtension.CreateRotationTo(Vector3.UnitX, Vector3.Left))));
            // Equal directions must give exactly the identity, compared without tolerance.
            Assert.Equal(Quaternion.Identity, QuaternionExtension.CreateRotationTo(Vector3.UnitZ, Vector3.UnitZ));
        }

        [Fact]
        public void MathExtension_IntegerAndRoundingRules()
        {
            // InvSqrt is checked to only two decimals, so an approximate result passes.
            Assert.Equal(0.5f, MathExtension.InvSqrt(4), 2);
            // Odd must also hold for negative numbers.
            Assert.True(MathExtension.Odd(-3));
            Assert.False(MathExtension.Odd(4));
            Assert.Equal(10, MathExtension.Log2(1024));
            // Log2 rounds down for values that aren't powers of two: 10 lies between 8 and 16,
            // which gives 3.
            Assert.Equal(3, MathExtension.Log2(10));
            Assert.True(MathExtension.PowerOfTwo(64));
            Assert.False(MathExtension.PowerOfTwo(6));
            // Zero is not counted as a power of two.
            Assert.False(MathExtension.PowerOfTwo(0));
            // RoundTo goes to the nearest multiple: 7 is 2 from 5 and 3 from 10, while 8 is 3 from
            // 5 and 2 from 10.
            Assert.Equal(5f, MathExtension.RoundTo(7, 5));
            Assert.Equal(10f, MathExtension.RoundTo(8, 5));
            // Clamp caps a value at 3 from above and raises it to 1 from below.
            Assert.Equal(3, MathExtension.Clamp(7, 1, 3));
            Assert.Equal(1, MathExtension.Clamp(-7, 1, 3));
        }

        [Fact]
        public void RandomExtension_DrawsStayInEachAxisRange()
        {
            // The fixed seed keeps the 100 rounds of draws the same from run to run.
            var random = new Random(1);
            for (int i = 0; i < 100; i++)
            {
                float single = random.NextSingle(2, 5);
                Assert.InRange(single, 2, 5);
                // With one argument, the range runs between that value and 0.
                Assert.InRange(random.NextSingle(-10), -10, 0);
                // The arguments pair up as min and max per axis, in X, Y, Z order.
                Vector3 v = random.NextVector3(0, 1, 10, 11, -5, -4);
                Assert.InRange(v.X, 0, 1);
                Assert.InRange(v.Y, 10, 11);
                Assert.InRange(v.Z, -5, -4);
                // A yaw drawn between 1 and 2 turns the quaternion by that angle.
                Assert.InRange(2 * Math.Acos(random.NextQuaternion(0, 0, 1, 2, 0, 0).W), 1, 2);
            }
        }

        [Fact]
        public void ModelExtension_ExtractsPlacedTrianglesAndDropsDegenerateOnes()
        {
            var device = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware, IntPtr.Zero, new PresentationParameters());
            var vertices = new VertexPositionNormalTexture[5];
            // Vertex 0 is used only by the second mesh. Vertices 2 and 4 share the position UnitX,
            // which makes the first mesh's second triangle degenerate.
            Vector3[] corners = { new Vector3(9, 9, 9), Vector3.Zero, Vector3.UnitX, Vector3.UnitY, Vector3.UnitX };
            for (int i = 0; i < 5; i++)
                vertices[i] = new VertexPositionNormalTexture(corners[i], Vector3.Up, Vector2.Zero);
            int stride = VertexPositionNormalTexture.SizeInBytes;
            var vertexBuffer = new VertexBuffer(device, 5 * stride, BufferUsage.None);
            vertexBuffer.SetData(vertices);
            var shortIndices = new IndexBuffer(device, 18, BufferUsage.None, IndexElementSize.SixteenBits);
            // Nine shorts fill the 18 bytes; the first three entries lie before the start index of
            // 3 that the first mesh's part uses.
            shortIndices.SetData(new short[] { 7, 7, 7, 0, 1, 2, 1, 3, 2 });
            var intIndices = new IndexBuffer(device, 12, BufferUsage.None, IndexElementSize.ThirtyTwoBits);
            intIndices.SetData(new[] { 0, 1, 2 });

            var root = new ModelBone("Root", 0, Matrix.Identity, null);
            var moved = new ModelBone("Moved", 1, Matrix.CreateTranslation(new Vector3(0, 0, 5)), root);
            // From the second vertex and the second triangle; its last triangle has two equal corners.
            var first = new ModelMesh(moved, new BoundingSphere(), vertexBuffer, shortIndices,
                new[] { new ModelMeshPart(0, 1, 4, 3, 2, stride, null, null) });
            // Uses all three 32-bit indices from vertex 0, under the identity root bone.
            var second = new ModelMesh(root, new BoundingSphere(), vertexBuffer, intIndices,
                new[] { new ModelMeshPart(0, 0, 3, 0, 1, stride, null, null) });
            var model = new Model(new[] { root, moved }, new[] { first, second });

            // The list starts with one entry, so the first extracted vertex lands at index 1;
            // Extract appends to the list rather than replacing it.
            var positions = new List<Vector3> { Vector3.One };
            var indices = new List<int>();
            model.Extract(positions, indices);

            // Positions 1 to 4 are vertices 1 to 4 moved 5 along Z by the Moved bone, kept even
            // though the degenerate triangle is dropped; positions 5 to 7 are the second mesh's
            // vertices 0 to 2, unmoved.
            Assert.Equal(new[] { Vector3.One, new Vector3(0, 0, 5), new Vector3(1, 0, 5), new Vector3(0, 1, 5), new Vector3(1, 0, 5),
                new Vector3(9, 9, 9), Vector3.Zero, Vector3.UnitX }, positions);
            // Each triangle's corners come out reversed: the kept triangle 1,2,3 becomes 3,2,1,
            // and the second mesh's 5,6,7 becomes 7,6,5.
            Assert.Equal(new[] { 3, 2, 1, 7, 6, 5 }, indices);

            // Rebased 16-bit indices run past 65535 without wrapping.
            positions = new List<Vector3>(new Vector3[65536]);
            indices.Clear();
            model.Extract(positions, indices);
            // With 65536 positions already present, every index is 65535 higher than before; for
            // example, 3 becomes 65538.
            Assert.Equal(new[] { 65538, 65537, 65536, 65542, 65541, 65540 }, indices);
        }

        [Fact]
        public void ObjectPool_HandsBackRecycledObjectsLastInFirstOut()
        {
            // Retrieving more objects than the capacity of 2 still yields distinct new objects.
            var pool = new ObjectPool<List<int>>(2);
            List<int> a = pool.Retrieve(), b = pool.Retrieve(), c = pool.Retrieve();
            Assert.Equal(3, new HashSet<List<int>> { a, b, c }.Count);
            pool.Recycle(a);
            pool.Recycle(c);
            // a was recycled before c, so c comes back first.
            Assert.Same(c, pool.Retrieve());
            Assert.Same(a, pool.Retrieve());
            // Once the recycled objects are used up, a new one is made.
            Assert.NotSame(a, pool.Retrieve());
        }

        [Fact]
        public void KeyedGameComponentCollection_AnnouncesEachAddAndRemoveOnce()
        {
            var game = new Game();
            CameraCollection cameras = new ViewpointComponent(game).Cameras;
            var log = new List<string>();
            // Each log entry records the event's sign, the camera's name and whether the
            // collection held the item while the event ran.
            cameras.ComponentAdded += (sender, e) => log.Add("+" + e.Item.Name + cameras.Contains(e.Item));
            cameras.ComponentRemoved += (sender, e) => log.Add("-" + e.Item.Name + cameras.Contains(e.Item));
            var a = new StaticCamera(game, "A");
            var b = new StaticCamera(game, "B");
            cameras.Add(a);
            cameras.Add(b);
            // Adding the same instance again, or another camera with the same name, throws without
            // raising ComponentAdded.
            Assert.Throws<ArgumentException>(() => cameras.Add(a));
            Assert.Throws<ArgumentException>(() => cameras.Add(new StaticCamera(game, "A")));
            // Replacing an item by index is not supported.
            Assert.Throws<NotSupportedException>(() => cameras[0] = new StaticCamera(game, "C"));
            Assert.Same(b, cameras["B"]);
            cameras.Remove("A");
            cameras.Add(a);
            cameras.Clear();

            // Remove raises its event after the item is gone, while Clear raises one for each item
            // still present, in collection order: B, then A, since A was re-added last.
            Assert.Equal(new[] { "+ATrue", "+BTrue", "-AFalse", "+ATrue", "-BTrue", "-ATrue" }, log);
            Assert.Empty(cameras);
        }

        private class FloatComparer : IEqualityComparer<float>
        {
            public bool Equals(float x, float y)
            {
                return Math.Abs(x - y) < 1e-4f;
            }

            /// <summary>
            /// A constant hash sends every pair of values to Equals, which a tolerance comparison
            /// needs because nearly equal floats can hash differently.
            /// </summary>
            public int GetHashCode(float value)
            {
                return 0;
            }
        }
    }
}
