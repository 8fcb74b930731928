namespace AlnoRex.DataConvert.Shape
{
	/// <summary>
	/// シェイプタイプ。値は .shp ファイルに書かれるコード。
	/// </summary>
	public enum ShapeTypes
	{
		NullShape = 0,
		/// <summary> まだ決まっていない。Null のみのファイルと同じ 0 で、最初の Null 以外のシェイプで決まる </summary>
		Unknown = NullShape,
		Point = 1,
		SHP_POINT = Point,
		PolyLine = 3,
		Polyline = PolyLine,
		Polygon = 5,
		PointZ = 11
	}
}
