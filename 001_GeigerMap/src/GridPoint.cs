/*
 * Holds one grid measurement as a lattice-point label and its value. Clone returns a new object
 * carrying the same label string and value.
 */
using System;

namespace GeigerMap
{
    /// <summary>
    /// グリッドの計測点
    /// </summary>
    public class GridPoint
    {
        /// <summary>格子点のラベル（列番号＋行記号、例 "3B"）</summary>
        public string Label = "";
        /// <summary>計測値</summary>
        public double Value = 0;

        public GridPoint(string label, double value)
        {
            Label = label;
            Value = value;
        }

        public GridPoint Clone()
        {
            return new GridPoint(Label, Value);
        }
    }
}
