/*
 * Keeps a list of GeoObject references with a visibility flag and a legend. Items returns the same
 * ArrayList the buffer uses, so changes made through it change the buffer directly.
 */
using System;
using System.Collections;

namespace AlnoRex
{
    [System.CLSCompliant(true)]
    public class WorkObjBuffer
    {
        private ArrayList m_buffer = new ArrayList();
        private bool m_visible = false;
        private GeoLegend m_legend = null;

        public WorkObjBuffer()
        {
        }
        public int Count { get { return m_buffer.Count; } }
        public GeoObject this[int index] { get { return (GeoObject)m_buffer[index]; } }
        public void Clear() { m_buffer.Clear(); }
        public void Add(GeoObject o) { m_buffer.Add(o); }
        /// <summary>
        /// Compares entries with the == operator on GeoObject; an object that is not in the buffer
        /// leaves it unchanged.
        /// </summary>
        public void Remove(GeoObject o)
        {
            for (int i = 0; i < m_buffer.Count; i++)
            {
                if ((GeoObject)m_buffer[i] == o) m_buffer.RemoveAt(i);
            }
        }
        public ArrayList Items { get { return m_buffer; } }
        public bool Visible { get { return m_visible; } set { m_visible = value; } }
        public GeoLegend Legend { get { return m_legend; } set { m_legend = value; } }
    }
}
