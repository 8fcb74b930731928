/*
 * Manages the named selection buffers of one map. Creating a buffer also adds a layer under the
 * map's Work path that shows the buffer's legend, and removing the buffer removes that layer. The
 * static SelectBufferChanged event is raised when buffers are created or removed. The set
 * operations copy their sources into snapshot lists, then recreate the destination with Create,
 * which empties it if it exists, and refill it; this lets the destination be one of the sources.
 * They return -1 when a source buffer is missing and 0 otherwise.
 */
using System;
using System.Collections;

namespace AlnoRex
{
    // 選択バッファ集合クラス
    [CLSCompliant(true)]
    public class SelectBuffers
    {
        public delegate void SelectBufferChangedEvent(object sender);
        /// <summary>
        /// The event is static, so a handler hears about the buffers of every map and must use the
        /// sender to tell them apart.
        /// </summary>
        public static event SelectBufferChangedEvent SelectBufferChanged = null;
        
        private Hashtable m_buffers = null; // 選択バッファ集合
        private MapSource m_map = null;    // マップオブジェクト
        private int m_layerCount = 0;      // 作成したレイヤ数
        public SelectBuffers(MapSource map)
        {
            m_buffers = new Hashtable();
            m_map = map;
        }
        
        // 選択バッファ個数
        public int Count 
        {
            get { return m_buffers.Count; }
        }
        
        // 選択バッファ
        //   name : 選択バッファ名
        public SelectBuffer this[string name]
        {
            get 
            {
                // Reading an unknown name creates the buffer and its layer as a side effect.
                if (!m_buffers.Contains(name))
                    Create(name);
                
                return (SelectBuffer)m_buffers[name];
            }
        }
        
        // 選択バッファが存在するか
        //   bufferName : 選択バッファ名
        public bool Exists(string bufferName)
        {
            return m_buffers.Contains(bufferName);
        }
        
        // 選択バッファ作成
        //   bufferName : 選択バッファ名
        public int Create(string bufferName)
        {
            // An existing buffer is emptied and keeps its layer, and no change event is raised in
            // this case.
            if (m_buffers.Contains(bufferName))
            {
                ((SelectBuffer)m_buffers[bufferName]).Clear();
                return 0;
            }
            
            m_buffers.Add(bufferName, new SelectBuffer());
            
            // マップに選択バッファ用のレイヤを追加する
            GeoLayer layer = new GeoLayer();
            layer.Name = bufferName;
            layer.Path = "Work";
            // Layer IDs are offset by one million plus a running count of created layers, e.g. the
            // third buffer gets 1000003; Remove does not lower the count, so an ID is never
            // given out twice.
            m_layerCount++;
            layer.ID = 1000000 + m_layerCount;
            // The buffer's own legend object is shared with the layer, so changes to its drawing
            // settings reach the map directly.
            layer.Legends.Add(((SelectBuffer)m_buffers[bufferName]).Legend);
            
            m_map.Layers.AddLayer(layer);
            
            if (SelectBufferChanged != null)
                SelectBufferChanged(this);
            
            return 0;
        }
        
        // 解放
        //   bufferName : 選択バッファ名
        public void Remove(string bufferName)
        {
            if (m_buffers.Contains(bufferName))
            {
                // The layer added by Create leaves the map with the buffer.
                m_buffers.Remove(bufferName);
                RemoveLayer(bufferName);
                
                if (SelectBufferChanged != null)
                SelectBufferChanged(this);
            }
        }
        
        // すべて解放
        public void RemoveAll()
        {
            // Layers are removed while the names are still in the table, since the names come from
            // it. The event is raised once, after everything is cleared.
            foreach (string name in GetBufferNames())
                RemoveLayer(name);
            m_buffers.Clear();
            if (SelectBufferChanged != null)
                SelectBufferChanged(this);
        }
        
        // 選択バッファ用のレイヤをマップから削除する
        private void RemoveLayer(string bufferName)
        {
            // The layer is looked up by name under the Work layer, not by the ID that Create
            // assigned.
            GeoLayer work = m_map.Layers.Root.GetChildByName("Work");
            GeoLayer layer = (work != null) ? work.GetChildByName(bufferName) : null;
            if (layer != null)
                m_map.Layers.RemoveLayer(layer.ID);
        }
        
        // 選択バッファ名リストを作成する
        public string[] GetBufferNames()
        {
            // Names come out in Hashtable enumeration order, which is not guaranteed to follow
            // creation order.
            string[] names = new string[m_buffers.Count];
            
            IDictionaryEnumerator iter = m_buffers.GetEnumerator();
            int i = 0;
            while (iter.MoveNext())
                names[i++] = (string)iter.Key;
            
            return names;
        }
        
        // 指定された名称の選択バッファ内をクリア
        //   bufferName : 選択バッファ名
        public void Clear(string bufferName)
        {
            // Clearing keeps the buffer and its layer, and raises no event.
            if (m_buffers.Contains(bufferName))
                ((SelectBuffer)m_buffers[bufferName]).Clear();
        }
        
        // 複写
        //   srcBufferName : コピー元バッファ名
        //   dstBufferName : コピー先バッファ名
        public int Copy(string srcBufferName, string dstBufferName)
        {
            if (!m_buffers.Contains(srcBufferName))
                return -1;
            
            SelectBuffer srcBuffer = (SelectBuffer)m_buffers[srcBufferName];
            
            // The snapshot is taken before Create, because Create empties the destination and the
            // source and destination may be the same buffer.
            ArrayList srcItems = new ArrayList(srcBuffer.Items);
            Create(dstBufferName);
            SelectBuffer dstBuffer = (SelectBuffer)m_buffers[dstBufferName];
            
            foreach (GeoObjID id in srcItems)
                dstBuffer.Add(id);
            
            return 0;
        }
        
        // 論理積
        //   srcBufferName1, srcBufferName2 : 論理積を求める選択バッファ名
        //   dstBufferName : 論理積結果を格納する選択バッファ名
        public int AND(string srcBufferName1, string srcBufferName2, string dstBufferName)
        {
            if (!m_buffers.Contains(srcBufferName1) || !m_buffers.Contains(srcBufferName2))
                return -1;
            
            SelectBuffer srcBuffer1 = (SelectBuffer)m_buffers[srcBufferName1];
            SelectBuffer srcBuffer2 = (SelectBuffer)m_buffers[srcBufferName2];
            
            // The sources are read into lists before Create empties the destination, which may be
            // one of them.
            ArrayList items1 = new ArrayList(srcBuffer1.Items);
            ArrayList items2 = new ArrayList(srcBuffer2.Items);
            Create(dstBufferName);
            SelectBuffer dstBuffer = (SelectBuffer)m_buffers[dstBufferName];
            
            foreach (GeoObjID id1 in items1)
            {
                // Membership is tested with ArrayList.Contains, which uses the identifiers'
                // Equals; Add then drops duplicates by ID64.
                if (items2.Contains(id1))
                    dstBuffer.Add(id1);
            }
            
            return 0;
        }
        
        // 論理和
        //   srcBufferName1, srcBufferName2 : 論理和を求める選択バッファ名
        //   dstBufferName : 論理和結果を格納する選択バッファ名
        public int OR(string srcBufferName1, string srcBufferName2, string dstBufferName)
        {
            if (!m_buffers.Contains(srcBufferName1) || !m_buffers.Contains(srcBufferName2))
                return -1;
            
            SelectBuffer srcBuffer1 = (SelectBuffer)m_buffers[srcBufferName1];
            SelectBuffer srcBuffer2 = (SelectBuffer)m_buffers[srcBufferName2];
            // Taken before Copy, which empties the destination if it names the second source.
            ArrayList src2Items = new ArrayList(srcBuffer2.Items);
            
            int hr = Copy(srcBufferName1, dstBufferName);
            if (hr < 0)
                return hr;
            
            SelectBuffer dstBuffer = (SelectBuffer)m_buffers[dstBufferName];
            
            foreach (GeoObjID id2 in src2Items)
            {
                // Checks the first source's live list. If that buffer is also the destination,
                // Copy has already refilled it.
                if (!srcBuffer1.Items.Contains(id2))
                    dstBuffer.Add(id2);
            }
            
            return 0;
        }
        
        // 論理差
        //   srcBufferName1, srcBufferName2 : 論理差を求める選択バッファ名
        //   dstBufferName : 論理差結果を格納する選択バッファ名
        public int SUB(string srcBufferName1, string srcBufferName2, string dstBufferName)
        {
            if (!m_buffers.Contains(srcBufferName1) || !m_buffers.Contains(srcBufferName2))
                return -1;
            
            SelectBuffer srcBuffer1 = (SelectBuffer)m_buffers[srcBufferName1];
            SelectBuffer srcBuffer2 = (SelectBuffer)m_buffers[srcBufferName2];
            
            ArrayList items1 = new ArrayList(srcBuffer1.Items);
            ArrayList items2 = new ArrayList(srcBuffer2.Items);
            Create(dstBufferName);
            SelectBuffer dstBuffer = (SelectBuffer)m_buffers[dstBufferName];
            foreach (GeoObjID id1 in items1)
            {
                // Keeps the entries of the first source that are not in the second; for example,
                // {a, b, c} minus {b} gives {a, c}.
                if (!items2.Contains(id1))
                    dstBuffer.Add(id1);
            }
            
            return 0;
        }
        
        // 排他的論理
        //   srcBufferName1, srcBufferName2 : 排他的論理を求める選択バッファ名
        //   dstBufferName : 排他的論理結果を格納する選択バッファ名
        public int XOR(string srcBufferName1, string srcBufferName2, string dstBufferName)
        {
            return 0;
        }
    }
}
