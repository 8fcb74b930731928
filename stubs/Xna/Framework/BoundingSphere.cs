// Stands in for Microsoft.Xna.Framework.BoundingSphere of the XNA Framework (a renderer; this
// stand-in computes its math for real and draws nothing).
using System;

namespace Microsoft.Xna.Framework
{
	public struct BoundingSphere
	{
		public Vector3 Center;
		public float Radius;

		public BoundingSphere(Vector3 center, float radius)
		{
			Center = center;
			Radius = radius;
		}

		/// <summary>
		/// The t of the first point where the ray enters the sphere (the distance when
		/// ray.Direction has length 1), 0 when the ray starts inside, or null when it misses.
		/// </summary>
		public float? Intersects(Ray ray)
		{
			double mx = (double)ray.Position.X - Center.X, my = (double)ray.Position.Y - Center.Y, mz = (double)ray.Position.Z - Center.Z;
			double dx = ray.Direction.X, dy = ray.Direction.Y, dz = ray.Direction.Z;
			double c = mx * mx + my * my + mz * mz - (double)Radius * Radius;
			if (c <= 0) return 0f;
			double a = dx * dx + dy * dy + dz * dz;
			double b = mx * dx + my * dy + mz * dz;
			double disc = b * b - a * c;
			if (disc < 0) return null;
			double t = (-b - Math.Sqrt(disc)) / a;
			if (t < 0) return null;
			return (float)t;
		}
	}
}
