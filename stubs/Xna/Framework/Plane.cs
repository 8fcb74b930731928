// Stands in for Microsoft.Xna.Framework.Plane of the XNA Framework (a renderer; this stand-in
// computes its math for real and draws nothing). The points p with Dot(Normal, p) + D = 0.
namespace Microsoft.Xna.Framework
{
	public struct Plane
	{
		public Vector3 Normal;
		public float D;

		public Plane(Vector3 normal, float d)
		{
			Normal = normal;
			D = d;
		}
	}
}
