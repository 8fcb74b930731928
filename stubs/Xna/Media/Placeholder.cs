// Stands in for the namespace Microsoft.Xna.Framework.Media of the XNA Framework (a renderer): the
// program only imports it, so it holds this one internal type that lets the using directive bind.
namespace Microsoft.Xna.Framework.Media
{
	internal static class Placeholder
	{
	}
}
