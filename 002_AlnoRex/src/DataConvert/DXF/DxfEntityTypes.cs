/*
 * Codes DXF entity kinds from 0 to 12, covering lines, polylines, shapes, text, attributes, layers
 * and blocks. Unknown sits apart at 99.
 */
using System;

namespace AlnoRex.DataConvert.DXF
{
    /// <summary>
    /// エンティティタイプ
    /// </summary>
    public enum DxfEntityTypes
    {
        Unknown = 99,
        Line = 0,
        Polyline = 1,
        LwPolyline = 2,
        Circle = 3,
        Arc = 4,
        Solid = 5,
        Trace = 6,
        Point = 7,
        Text = 8,
        Attribute = 9,
        Compound = 10,
        Layer = 11,
        Block = 12
    }
}
