// Stands in for Microsoft.Xna.Framework.Graphics.SamplerStateCollection of the XNA Framework (a
// renderer; this stand-in draws nothing): the device's sampler slots, each keeping what was set,
// LinearWrap at first.
namespace Microsoft.Xna.Framework.Graphics
{
	public sealed class SamplerStateCollection
	{
		private SamplerState[] m_states = new SamplerState[16];

		internal SamplerStateCollection()
		{
			for (int i = 0; i < m_states.Length; i++) m_states[i] = SamplerState.LinearWrap;
		}

		public SamplerState this[int index]
		{
			get { return m_states[index]; }
			set { m_states[index] = value; }
		}
	}
}
