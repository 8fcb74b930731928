/*
 * Reuses the point-specifying dialog with its own title and guide text. SelectedX and SelectedY
 * each ask the base class to convert the entered position into system coordinates and return one
 * half of that pair.
 */
using System;

using AlnoRex;
using AlnoRex.StdCtrls;

namespace GrmMobile
{
	/// <summary>
	/// ナビゲーションの目的地を指定するダイアログ（座標系と緯度経度/XYで指定）
	/// </summary>
	public class GpsTargetPlaceForm : PointSpecifyForm
	{
		public GpsTargetPlaceForm()
		{
			bool isJp = GIS.Localizer.IsLangJp;
			this.Text = isJp ? "目的地の設定" : "Set destination";
			this.GuideMessage = isJp ? "目的地の座標系と位置を指定してください。" : "Specify the coordinate system and position of the destination.";
		}

		/// <summary>目的地のX（システム座標）</summary>
		public double SelectedX
		{
			get
			{
				double x = 0, y = 0;
				GetPositionAsSystemCoord(ref x, ref y);
				return x;
			}
		}

		/// <summary>目的地のY（システム座標）</summary>
		public double SelectedY
		{
			get
			{
				double x = 0, y = 0;
				GetPositionAsSystemCoord(ref x, ref y);
				return y;
			}
		}
	}
}
