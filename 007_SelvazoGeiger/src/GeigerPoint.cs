/*
 * Plain record of one log sample: map position, time text, latitude, longitude and reading.
 */
namespace SelvazoGeiger
{
	class GeigerPoint
	{
		public double X = 0.0;
		public double Y = 0.0;

		public string SysTime = "";

		public double Lat = 0.0;
		public double Lon = 0.0;

		public double Value = 0.0;

		public GeigerPoint()
		{
		}
	}
}
