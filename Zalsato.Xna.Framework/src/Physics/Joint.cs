/*
 * Keeps the old Joint name and its ErrorTolerance property working as plain aliases of
 * PointToPointConstraint and its Tolerance.
 */
using System;

namespace Zalsato.Xna.Framework.Physics
{
	[Obsolete("Use the PointToPointConstraint class instead.")]
	public class Joint : PointToPointConstraint
	{

		[Obsolete("Use the PointToPointConstraint.Tolerance property instead.")]
		public float ErrorTolerance
		{
			get { return this.Tolerance; }
			set { this.Tolerance = value; }
		}

	}
}
