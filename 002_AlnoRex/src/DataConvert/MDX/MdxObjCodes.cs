namespace AlnoRex.DataConvert.MDX
{
    /// <summary>
    /// MDXオブジェクト分類コード. Each name ends in the code stored as Int16 at the head of an
    /// entity record; a code read from a file that is not listed here maps to GeoObjTypes.Non.
    /// </summary>
    public enum MdxObjCodes : short
    {
        Unknown = 0,
        Polyline40 = 40,
        Polyline41 = 41,
        Polyline42 = 42,
        Polyline43 = 43,
        Polyline44 = 44,
        Polygon50 = 50,
        Polygon53 = 53,
        Symbol60 = 60,
        Text70 = 70,
        GroupLine91 = 91,
        GroupLine92 = 92,
        Kukuri151 = 151
    }
}
