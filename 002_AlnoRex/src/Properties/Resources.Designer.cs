namespace AlnoRex.Properties
{
	/// <summary>
	/// プログラムの画像リソース（Properties/Resources.resx）
	/// </summary>
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;

		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if ( resourceMan == null )
					resourceMan = new global::System.Resources.ResourceManager("AlnoRex.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}


		internal static System.Drawing.Icon ArrowMemo64 {
			get { return (System.Drawing.Icon)ResourceManager.GetObject("ArrowMemo64", resourceCulture); }
		}

		internal static System.Drawing.Bitmap BaloonClose16 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("BaloonClose16", resourceCulture); }
		}

		internal static System.Drawing.Bitmap ButtonFocused {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ButtonFocused", resourceCulture); }
		}

		internal static System.Drawing.Bitmap ButtonGray {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ButtonGray", resourceCulture); }
		}

		internal static System.Drawing.Bitmap CallDirection {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("CallDirection", resourceCulture); }
		}

		internal static System.Drawing.Bitmap DegicameIcon64 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("DegicameIcon64", resourceCulture); }
		}

		internal static System.Drawing.Bitmap FlagFinish {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("FlagFinish", resourceCulture); }
		}

		internal static System.Drawing.Bitmap FlagNow {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("FlagNow", resourceCulture); }
		}

		internal static System.Drawing.Bitmap FlagStart {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("FlagStart", resourceCulture); }
		}

		internal static System.Drawing.Bitmap ImageLegend16 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ImageLegend16", resourceCulture); }
		}

		internal static System.Drawing.Bitmap ImgFile32 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ImgFile32", resourceCulture); }
		}

		internal static System.Drawing.Bitmap InfoFile32 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("InfoFile32", resourceCulture); }
		}

		internal static System.Drawing.Bitmap JStFile32 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("JStFile32", resourceCulture); }
		}

		internal static System.Drawing.Bitmap LayerNode16 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("LayerNode16", resourceCulture); }
		}

		internal static System.Drawing.Bitmap MapSourceNode {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("MapSourceNode", resourceCulture); }
		}

		internal static System.Drawing.Bitmap MapSourceNodeCheckOFF {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("MapSourceNodeCheckOFF", resourceCulture); }
		}

		internal static System.Drawing.Bitmap MapSourceNodeCheckON {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("MapSourceNodeCheckON", resourceCulture); }
		}

		internal static System.Drawing.Bitmap MapSourceNodeSelected {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("MapSourceNodeSelected", resourceCulture); }
		}

		internal static System.Drawing.Bitmap MemoIcon64 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("MemoIcon64", resourceCulture); }
		}

		internal static System.Drawing.Bitmap Ope16 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Ope16", resourceCulture); }
		}

		internal static System.Drawing.Bitmap PinInfo32 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("PinInfo32", resourceCulture); }
		}

		internal static System.Drawing.Bitmap PinOFF16 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("PinOFF16", resourceCulture); }
		}

		internal static System.Drawing.Bitmap PinON16 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("PinON16", resourceCulture); }
		}

		internal static System.Drawing.Bitmap PlaceFile32 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("PlaceFile32", resourceCulture); }
		}

		internal static System.Drawing.Bitmap PlayButton16 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("PlayButton16", resourceCulture); }
		}

		internal static System.Drawing.Bitmap ShpAttr32 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ShpAttr32", resourceCulture); }
		}

		internal static System.Drawing.Bitmap ShpFile32 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ShpFile32", resourceCulture); }
		}

		internal static System.Drawing.Bitmap TrackFile32 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("TrackFile32", resourceCulture); }
		}

		internal static System.Drawing.Bitmap UpperFolder {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("UpperFolder", resourceCulture); }
		}

		internal static System.Drawing.Bitmap WmsMap32 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("WmsMap32", resourceCulture); }
		}

		internal static System.Drawing.Bitmap ZoomOut48 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ZoomOut48", resourceCulture); }
		}

		internal static System.Drawing.Bitmap ZoomUp48 {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ZoomUp48", resourceCulture); }
		}

		internal static System.Drawing.Icon ArrowSnap64 {
			get { return (System.Drawing.Icon)ResourceManager.GetObject("ArrowSnap64", resourceCulture); }
		}

		internal static System.Drawing.Icon Grm {
			get { return (System.Drawing.Icon)ResourceManager.GetObject("Grm", resourceCulture); }
		}
	}
}
