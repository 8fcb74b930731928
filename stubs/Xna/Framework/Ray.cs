// Stands in for Microsoft.Xna.Framework.Ray of the XNA Framework (a renderer; this stand-in
// computes its math for real and draws nothing). The points Position + t * Direction, t >= 0.
using System;

namespace Microsoft.Xna.Framework
{
	public struct Ray
	{
		public Vector3 Position;
		public Vector3 Direction;

		public Ray(Vector3 position, Vector3 direction)
		{
			Position = position;
			Direction = direction;
		}

		/// <summary>
		/// The t at which the ray meets the plane (the distance when Direction has length 1), or
		/// null when the ray runs parallel to the plane or the plane lies behind it.
		/// </summary>
		public float? Intersects(Plane plane)
		{
			double den = Vector3.Dot(plane.Normal, Direction);
			if (Math.Abs(den) < 1e-6) return null;
			double t = (-plane.D - (double)Vector3.Dot(plane.Normal, Position)) / den;
			if (t < 0) return null;
			return (float)t;
		}
	}
}
