// Stands in for Microsoft.Xna.Framework.ContainmentType of the XNA Framework (a renderer; this
// stand-in computes its math for real and draws nothing): how one volume holds another.
namespace Microsoft.Xna.Framework
{
	public enum ContainmentType
	{
		Disjoint,
		Contains,
		Intersects,
	}
}
