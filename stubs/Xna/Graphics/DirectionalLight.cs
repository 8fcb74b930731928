// Stands in for Microsoft.Xna.Framework.Graphics.DirectionalLight of the XNA Framework (a renderer;
// this stand-in lights nothing): keeps the light settings callers make.
namespace Microsoft.Xna.Framework.Graphics
{
	public sealed class DirectionalLight
	{
		internal DirectionalLight()
		{
		}

		public bool Enabled { get; set; }
		public Vector3 DiffuseColor { get; set; }
		public Vector3 Direction { get; set; }
		public Vector3 SpecularColor { get; set; }
	}
}
