// Stands in for the DataReceived event of System.IO.Ports.SerialPort (System.dll): Mono's SerialPort never raises it,
// it reads only when asked. Compiled into the GPS plug-in (GrmMobile.csproj, with System referenced under the alias
// "sys" as well as global), where this class wins over the framework's (CS0436): the framework's port with a reader
// thread, started by Open, that raises DataReceived while bytes wait to be read (as the framework's does on a worker
// thread), until the port is closed. Internal: the plug-in's own code alone sees it.
extern alias sys;

using System.Reflection;
using System.Threading;

namespace System.IO.Ports
{
	internal class SerialPort : sys::System.IO.Ports.SerialPort
	{
		private SerialDataReceivedEventHandler m_dataReceived;

		public new event SerialDataReceivedEventHandler DataReceived
		{
			add { m_dataReceived += value; }
			remove { m_dataReceived -= value; }
		}

		public new void Open()
		{
			base.Open();
			Thread reader = new Thread(ReadLoop);
			reader.IsBackground = true;
			reader.Start();
		}

		private void ReadLoop()
		{
			SerialDataReceivedEventArgs args = (SerialDataReceivedEventArgs)Activator.CreateInstance(typeof(SerialDataReceivedEventArgs),
				BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SerialData.Chars }, null);
			try
			{
				while (IsOpen)
				{
					SerialDataReceivedEventHandler handler = m_dataReceived;
					if (handler != null && BytesToRead > 0)
						handler(this, args);
					else
						Thread.Sleep(20);
				}
			}
			catch (Exception)
			{
				// the port was closed or lost meanwhile
			}
		}
	}
}
