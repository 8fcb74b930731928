/*
 * Holds one selection: a list of object identifiers without repeats, plus the colour, legend and
 * visibility used to draw it. Identity is compared by ID64, so two GeoObjID values with the same
 * ID64 count as one entry.
 */
using System;
using System.Collections;
using System.Drawing;

namespace AlnoRex
{
    // 選択バッファクラス
    [CLSCompliant(true)]
    public class SelectBuffer
    {
        private Color m_color;  // 選択バッファ内のオブジェクトの描画色
        private ArrayList m_buffer = null; // オブジェクトブロック識別子バッファ
        private bool m_visible = false; // 表示状態
        private GeoLegend m_legend = null;  // 描画凡例
        public SelectBuffer()
        {
            m_buffer = new ArrayList();
            m_color = Color.Blue;
            // The legend is created once and never replaced; SelectBuffers attaches this same
            // object to the buffer's map layer.
            m_legend = new GeoLegend();
        }
        
        // 個数
        public int Count 
        {
            get { return m_buffer.Count; }
        }
        
        // 各オブジェクトの識別子
        public GeoObjID this[int index]
        {
            get { return (GeoObjID)m_buffer[index]; }
        }
        
        // クリア
        public void Clear()
        {
            m_buffer.Clear();
        }
        
        // 追加する
        public void Add(GeoObjID id)
        {
            // Adding an ID whose ID64 is already present leaves the buffer unchanged, so entries
            // keep the order in which they were first added.
            for (int i = 0; i < m_buffer.Count; i++)
            {
                if (((GeoObjID)m_buffer[i]).ID64 == id.ID64)
                    return;
            }
            m_buffer.Add(id);
        }
        
        // オブジェクト ID を追加する
        public void Add(ArrayList objIDs)
        {
            foreach (GeoObjID id in objIDs)
                Add(id);
        }
        
        // 削除する
        public void Remove(GeoObjID id)
        {
            // Removes the entry with the same ID64; an ID that is not present is ignored.
            for (int i = 0; i < m_buffer.Count; i++)
            {
                if (((GeoObjID)m_buffer[i]).ID64 == id.ID64)
                    m_buffer.RemoveAt(i);
            }
        }
        
        // オブジェクト ID を削除する
        public void Remove(ArrayList objIDs)
        {
            foreach (GeoObjID id in objIDs)
                Remove(id);
        }
        
        // 選択バッファ内にオブジェクトが登録されているか
        public bool Contains(GeoObjID id)
        {
            for (int i = 0; i < m_buffer.Count; i++)
            {
                if (((GeoObjID)m_buffer[i]).ID64 == id.ID64)
                    return true;
            }
            return false;
        }
        
        // 識別子の一覧
        public ArrayList Items
        {
            // Returns the internal list itself, so anything added through it bypasses the ID64
            // check in Add.
            get { return m_buffer; }
        }
        
        // 表示／非表示
        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; }
        }
        
        // 描画色
        public Color Color
        {
            get { return m_color; }
            set { m_color = value; }
        }
        
        // 描画状態
        public GeoLegend Legend
        {
            get { return m_legend; }
        }
    }
}
