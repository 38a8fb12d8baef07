/*
 * Pins an anchor point on one rigid body to an anchor point on another. PreStep turns each
 * body-local anchor offset into a world offset and measures the gap between the two anchor points.
 * When that gap is beyond Tolerance, it stores a correction velocity. Solve then applies equal and
 * opposite impulses at the anchors' midpoint, so the anchor velocities plus that correction
 * cancel. Both bodies must be set before stepping, and while registered the constraint is listed
 * in each body's constraint list.
 */
using Microsoft.Xna.Framework;

using System;

namespace Zalsato.Xna.Framework.Physics
{
	public class PointToPointConstraint : Constraint
	{

		private RigidBody rigidBody0;
		private RigidBody rigidBody1;

		/// <summary>
		/// Anchor offsets in each body's local frame; PreStep rotates them into world space on
		/// every step.
		/// </summary>
		public Vector3 RelativePosition0;
		public Vector3 RelativePosition1;

		/// <summary>
		/// World-space offsets of the anchors from each body's position, filled by PreStep and read
		/// by Solve.
		/// </summary>
		private Vector3 position0;
		private Vector3 position1;

		/// <summary>
		/// Midpoint between the two world anchor points; both impulses are applied at this point.
		/// </summary>
		private Vector3 worldPosition;
		/// <summary>
		/// Velocity term that Solve adds to pull the anchors together; it is zero while the gap
		/// stays within Tolerance.
		/// </summary>
		private Vector3 correctionVector;

		public PointToPointConstraint() : base()
		{

			this.Tolerance = 0.05f;
			this.Timescale = 1.0f;
		}

		public RigidBody RigidBody0
		{
			get { return this.rigidBody0; }
			// While registered, the constraint moves from the old body's constraint list to the
			// new body's list. Otherwise only the field changes, and OnAdded adds the constraint
			// to the list later.
			set
			{
				if ((this.Flags & ConstraintFlags.Registered) == ConstraintFlags.Registered)
				{
					if (this.rigidBody0 != null)
					{
						this.rigidBody0.Constraints.Items.Remove(this);
					}
					if (value != null)
					{
						value.Constraints.Items.Add(this);
					}
				}
				this.rigidBody0 = value;
			}
		}

		public RigidBody RigidBody1
		{
			get { return this.rigidBody1; }
			set
			{
				if ((this.Flags & ConstraintFlags.Registered) == ConstraintFlags.Registered)
				{
					if (this.rigidBody1 != null)
					{
						this.rigidBody1.Constraints.Items.Remove(this);
					}
					if (value != null)
					{
						value.Constraints.Items.Add(this);
					}
				}
				this.rigidBody1 = value;
			}
		}

		public float Tolerance { get; set; }

		public float Timescale { get; set; }

		/// <summary>
		/// Adds the constraint to the lists of whichever bodies are already set; OnRemoved undoes
		/// this.
		/// </summary>
		protected internal override void OnAdded()
		{

			base.OnAdded();

			if (this.rigidBody0 != null)
			{
				this.rigidBody0.Constraints.Items.Add(this);
			}

			if (this.rigidBody1 != null)
			{
				this.rigidBody1.Constraints.Items.Add(this);
			}

		}

		protected internal override void OnRemoved()
		{

			base.OnRemoved();

			if (this.rigidBody0 != null)
			{
				this.rigidBody0.Constraints.Items.Remove(this);
			}

			if (this.rigidBody1 != null)
			{
				this.rigidBody1.Constraints.Items.Remove(this);
			}

		}

		protected internal override void PreStep(float elapsed)
		{

			// Multiplies the offset, as a row vector, by the upper 3x3 of the orientation, the
			// same rotation Vector3.TransformNormal applies.
			this.position0.X = this.RelativePosition0.X * this.rigidBody0.Orientation.M11 + this.RelativePosition0.Y * this.rigidBody0.Orientation.M21 + this.RelativePosition0.Z * this.rigidBody0.Orientation.M31;
			this.position0.Y = this.RelativePosition0.X * this.rigidBody0.Orientation.M12 + this.RelativePosition0.Y * this.rigidBody0.Orientation.M22 + this.RelativePosition0.Z * this.rigidBody0.Orientation.M32;
			this.position0.Z = this.RelativePosition0.X * this.rigidBody0.Orientation.M13 + this.RelativePosition0.Y * this.rigidBody0.Orientation.M23 + this.RelativePosition0.Z * this.rigidBody0.Orientation.M33;

			this.position1.X = this.RelativePosition1.X * this.rigidBody1.Orientation.M11 + this.RelativePosition1.Y * this.rigidBody1.Orientation.M21 + this.RelativePosition1.Z * this.rigidBody1.Orientation.M31;
			this.position1.Y = this.RelativePosition1.X * this.rigidBody1.Orientation.M12 + this.RelativePosition1.Y * this.rigidBody1.Orientation.M22 + this.RelativePosition1.Z * this.rigidBody1.Orientation.M32;
			this.position1.Z = this.RelativePosition1.X * this.rigidBody1.Orientation.M13 + this.RelativePosition1.Y * this.rigidBody1.Orientation.M23 + this.RelativePosition1.Z * this.rigidBody1.Orientation.M33;

			Vector3 rbPosition0;
			rbPosition0.X = this.rigidBody0.Position.X + this.position0.X;
			rbPosition0.Y = this.rigidBody0.Position.Y + this.position0.Y;
			rbPosition0.Z = this.rigidBody0.Position.Z + this.position0.Z;

			Vector3 rbPosition1;
			rbPosition1.X = this.rigidBody1.Position.X + this.position1.X;
			rbPosition1.Y = this.rigidBody1.Position.Y + this.position1.Y;
			rbPosition1.Z = this.rigidBody1.Position.Z + this.position1.Z;

			this.worldPosition.X = (rbPosition0.X + rbPosition1.X) * 0.5f;
			this.worldPosition.Y = (rbPosition0.Y + rbPosition1.Y) * 0.5f;
			this.worldPosition.Z = (rbPosition0.Z + rbPosition1.Z) * 0.5f;

			// The error points from body1's anchor to body0's anchor.
			Vector3 errorVector;
			errorVector.X = rbPosition0.X - rbPosition1.X;
			errorVector.Y = rbPosition0.Y - rbPosition1.Y;
			errorVector.Z = rbPosition0.Z - rbPosition1.Z;

			float length = errorVector.Length();
			if (length > this.Tolerance)
			{

				// Scales the error to its excess over Tolerance, divided by Timescale, which must
				// be nonzero. Example: a gap of 0.25 with Tolerance 0.05 and Timescale 1 gives a
				// factor of 0.8, so the correction is 0.2 long along the error.
				float correctionScale = (length - this.Tolerance) / (length * this.Timescale);
				this.correctionVector.X = errorVector.X * correctionScale;
				this.correctionVector.Y = errorVector.Y * correctionScale;
				this.correctionVector.Z = errorVector.Z * correctionScale;

				this.satisfied = false;

			}
			else
			{
				this.correctionVector = Vector3.Zero;
				this.satisfied = true;
			}

		}

		protected internal override bool Solve(float elapsed)
		{

			// The constraint is marked satisfied up front, so every path that returns without
			// applying an impulse leaves it satisfied.
			this.satisfied = true;

			// Applies nothing to the pair when both bodies are Disabled.
			if ((this.rigidBody0.Flags & this.rigidBody1.Flags & RigidBodyFlags.Disabled) == RigidBodyFlags.Disabled)
			{
				return false;
			}

			// Finds the velocity of each anchor point: the body's linear velocity plus Rotation
			// crossed with the anchor's world offset.
			float anchorVelocity0X = this.rigidBody0.Velocity.X + (this.rigidBody0.Rotation.Y * this.position0.Z - this.rigidBody0.Rotation.Z * this.position0.Y);
			float anchorVelocity0Y = this.rigidBody0.Velocity.Y + (this.rigidBody0.Rotation.Z * this.position0.X - this.rigidBody0.Rotation.X * this.position0.Z);
			float anchorVelocity0Z = this.rigidBody0.Velocity.Z + (this.rigidBody0.Rotation.X * this.position0.Y - this.rigidBody0.Rotation.Y * this.position0.X);

			float anchorVelocity1X = this.rigidBody1.Velocity.X + (this.rigidBody1.Rotation.Y * this.position1.Z - this.rigidBody1.Rotation.Z * this.position1.Y);
			float anchorVelocity1Y = this.rigidBody1.Velocity.Y + (this.rigidBody1.Rotation.Z * this.position1.X - this.rigidBody1.Rotation.X * this.position1.Z);
			float anchorVelocity1Z = this.rigidBody1.Velocity.Z + (this.rigidBody1.Rotation.X * this.position1.Y - this.rigidBody1.Rotation.Y * this.position1.X);

			Vector3 relativeVelocity;
			// Relative anchor velocity with the positional correction added, so a separated pair
			// at rest still gets pushed together.
			relativeVelocity.X = this.correctionVector.X + anchorVelocity0X - anchorVelocity1X;
			relativeVelocity.Y = this.correctionVector.Y + anchorVelocity0Y - anchorVelocity1Y;
			relativeVelocity.Z = this.correctionVector.Z + anchorVelocity0Z - anchorVelocity1Z;

			float length = relativeVelocity.Length();
			// Below 0.0009 nothing is applied. Above 25 the magnitude is clamped to 25 but the
			// direction is kept, so one large error cannot give an unbounded impulse.
			if (length <= 0.0009f)
			{
				return false;
			}
			else if (length > 25.0f)
			{
				relativeVelocity = relativeVelocity * (25.0f / length);
				length = 25.0f;
			}

			float invLength = 1.0f / length;

			Vector3 normalizedVelocity;
			normalizedVelocity.X = relativeVelocity.X * invLength;
			normalizedVelocity.Y = relativeVelocity.Y * invLength;
			normalizedVelocity.Z = relativeVelocity.Z * invLength;

			// Builds the effective inverse mass along the normalized direction n. For each body
			// this is inverseMass plus n dot ((I^-1 (r x n)) x r), where r is that body's anchor
			// offset.
			float crossX = this.position0.Y * normalizedVelocity.Z - this.position0.Z * normalizedVelocity.Y;
			float crossY = this.position0.Z * normalizedVelocity.X - this.position0.X * normalizedVelocity.Z;
			float crossZ = this.position0.X * normalizedVelocity.Y - this.position0.Y * normalizedVelocity.X;

			float angularX = crossX * this.rigidBody0.inverseInertiaTensorWorld.M11 + crossY * this.rigidBody0.inverseInertiaTensorWorld.M21 + crossZ * this.rigidBody0.inverseInertiaTensorWorld.M31;
			float angularY = crossX * this.rigidBody0.inverseInertiaTensorWorld.M12 + crossY * this.rigidBody0.inverseInertiaTensorWorld.M22 + crossZ * this.rigidBody0.inverseInertiaTensorWorld.M32;
			float angularZ = crossX * this.rigidBody0.inverseInertiaTensorWorld.M13 + crossY * this.rigidBody0.inverseInertiaTensorWorld.M23 + crossZ * this.rigidBody0.inverseInertiaTensorWorld.M33;

			crossX = angularY * this.position0.Z - angularZ * this.position0.Y;
			crossY = angularZ * this.position0.X - angularX * this.position0.Z;
			crossZ = angularX * this.position0.Y - angularY * this.position0.X;

			float denominator = this.rigidBody0.inverseMass + (normalizedVelocity.X * crossX + normalizedVelocity.Y * crossY + normalizedVelocity.Z * crossZ);

			crossX = this.position1.Y * normalizedVelocity.Z - this.position1.Z * normalizedVelocity.Y;
			crossY = this.position1.Z * normalizedVelocity.X - this.position1.X * normalizedVelocity.Z;
			crossZ = this.position1.X * normalizedVelocity.Y - this.position1.Y * normalizedVelocity.X;

			angularX = crossX * this.rigidBody1.inverseInertiaTensorWorld.M11 + crossY * this.rigidBody1.inverseInertiaTensorWorld.M21 + crossZ * this.rigidBody1.inverseInertiaTensorWorld.M31;
			angularY = crossX * this.rigidBody1.inverseInertiaTensorWorld.M12 + crossY * this.rigidBody1.inverseInertiaTensorWorld.M22 + crossZ * this.rigidBody1.inverseInertiaTensorWorld.M32;
			angularZ = crossX * this.rigidBody1.inverseInertiaTensorWorld.M13 + crossY * this.rigidBody1.inverseInertiaTensorWorld.M23 + crossZ * this.rigidBody1.inverseInertiaTensorWorld.M33;

			crossX = angularY * this.position1.Z - angularZ * this.position1.Y;
			crossY = angularZ * this.position1.X - angularX * this.position1.Z;
			crossZ = angularX * this.position1.Y - angularY * this.position1.X;

			denominator += this.rigidBody1.inverseMass + (normalizedVelocity.X * crossX + normalizedVelocity.Y * crossY + normalizedVelocity.Z * crossZ);

			// A tiny or non-positive denominator applies nothing, as when both bodies have zero
			// inverse mass and zero inverse inertia.
			if (denominator > MathExtension.Epsilon)
			{

				// Impulse magnitude that cancels the whole relative velocity along n; body0
				// receives it and body1 receives the negated impulse.
				float impulseMagnitude = -length / denominator;

				Vector3 impulse;
				impulse.X = normalizedVelocity.X * impulseMagnitude;
				impulse.Y = normalizedVelocity.Y * impulseMagnitude;
				impulse.Z = normalizedVelocity.Z * impulseMagnitude;

				this.rigidBody0.ApplyForceImpulse(ref impulse, ref this.worldPosition);

				impulse = -impulse;

				this.rigidBody1.ApplyForceImpulse(ref impulse, ref this.worldPosition);

				this.rigidBody0.CollisionGroup.Collisions.Reset();
				this.rigidBody0.Constraints.Reset();

				this.rigidBody1.CollisionGroup.Collisions.Reset();
				this.rigidBody1.Constraints.Reset();

				// Solve returns true only on this path, where an impulse was actually applied.
				this.satisfied = true;
				return true;

			}

			return false;

		}

	}
}
