/*
 * Holds a marker's link, bounds and tag, and Dispose frees the tag's bitmap.
 */
using System;
using System.Drawing;

namespace AlnoRex.Markers
{
    public class InfomationMarkerItem
    {
        public Rectangle Bounds;

        public string Link = "";
        public object Tag = null;

        public InfomationMarkerItem(string link)
        {
            Link = link;
        }
        public void Dispose()
        {
            if (Tag != null) {
                // Tag must be an object array whose first element is a Bitmap, or the casts throw.
                Object[] sets = (Object[])Tag;
                ((Bitmap)sets[ 0 ]).Dispose();
                Tag = null;
            }
        }

    }
}
