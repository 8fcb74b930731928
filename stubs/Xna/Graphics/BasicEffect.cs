// Stands in for Microsoft.Xna.Framework.Graphics.BasicEffect of the XNA Framework (a renderer; this
// stand-in draws nothing): keeps the matrices, colours, lights and texture callers set, and hands
// them back. World, View and Projection start as Identity, Alpha and DiffuseColor at 1.
namespace Microsoft.Xna.Framework.Graphics
{
	public class BasicEffect : Effect
	{
		public BasicEffect(GraphicsDevice device)
		{
			World = View = Projection = Matrix.Identity;
			Alpha = 1;
			DiffuseColor = new Vector3(1, 1, 1);
			DirectionalLight0 = new DirectionalLight();
			DirectionalLight1 = new DirectionalLight();
			DirectionalLight2 = new DirectionalLight();
		}

		public Matrix World { get; set; }
		public Matrix View { get; set; }
		public Matrix Projection { get; set; }
		public float Alpha { get; set; }
		public Vector3 AmbientLightColor { get; set; }
		public Vector3 DiffuseColor { get; set; }
		public Vector3 SpecularColor { get; set; }
		public float SpecularPower { get; set; }
		public bool LightingEnabled { get; set; }
		public bool TextureEnabled { get; set; }
		public bool VertexColorEnabled { get; set; }
		public Texture2D Texture { get; set; }
		public DirectionalLight DirectionalLight0 { get; private set; }
		public DirectionalLight DirectionalLight1 { get; private set; }
		public DirectionalLight DirectionalLight2 { get; private set; }
	}
}
