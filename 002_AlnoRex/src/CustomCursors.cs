/*
 * Static registry of cursors built from icon resources. Initialize must run before Snap returns
 * anything but null, and Dispose releases every cursor and then the icons they were made from.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex
{
    using AlnoRex.Properties;

    [CLSCompliant(true)]
    public class CustomCursors
    {
        private static ArrayList m_icons = new ArrayList();
        private static Hashtable m_cursors = new Hashtable();
        
        public static bool Initialize()
        {
            Icon ic;

            ic = Resources.ArrowSnap64;
            if (ic != null)
            {
                m_icons.Add(ic);
                // Hashtable.Add throws on a duplicate key, so a second Initialize without Dispose
                // throws.
                m_cursors.Add("Snap", new Cursor(ic.Handle));
            }

            return true;
        }

        public static void Dispose()
        {
            IDictionaryEnumerator i;
            i = m_cursors.GetEnumerator();
            while (i.MoveNext())
                ((Cursor)i.Value).Dispose();
            m_cursors.Clear();

            foreach (Icon o in m_icons)
                o.Dispose();
            m_icons.Clear();
        }

        public static Cursor Snap { get { return (Cursor)m_cursors["Snap"]; } }
    }
}
