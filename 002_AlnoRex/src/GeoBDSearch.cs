/*
 * Indexes axis-aligned rectangles, each tagged with a long key, in a quadtree so keys can be
 * fetched by rectangle overlap and the whole tree saved to or loaded from a binary stream.
 * GeoBDSearch normalizes corners and hands each rectangle to a root BDNode. That node pushes the
 * rectangle down to the smallest quadrant that fully contains it, or keeps it in its own BDLeaf
 * list. A node splits into four quadrants when its list reaches a multiple of 100. Rectangles
 * outside the root are still stored at the root, and root searches skip the bounds test so they
 * stay findable; the data extent and a small int array travel alongside the tree.
 */
using System;
using System.IO;
using System.Collections;

namespace AlnoRex
{
    /// <summary>
    /// 境界探索木を管理するクラス
    /// </summary>
    [CLSCompliant(true)]
    public class GeoBDSearch
    {
        /// <summary>バージョン番号</summary>
        private const int m_version = 1;

        /// <summary>
        /// Holds one stored rectangle as min corner (xs, ys) and max corner (xe, ye) plus its key;
        /// on disk it takes 40 bytes, four doubles then an Int64.
        /// </summary>
        private class BDLeaf
        {   /// <summary>処理対象範囲</summary>
            public double xs;
            /// <summary>処理対象範囲</summary>
            public double ys;
            /// <summary>処理対象範囲</summary>
            public double xe;
            /// <summary>処理対象範囲</summary>
            public double ye;
            /// <summary>エンティティのキー</summary>
            public long key = -1;
            /// <summary>コンストラクタ</summary>
            public BDLeaf(double lbX, double lbY, double rtX, double rtY, long entityKey)
            {
                xs = lbX;
                ys = lbY;
                xe = rtX;
                ye = rtY;
                key = entityKey;
            }
            /// <summary>コンストラクタ</summary>
            public BDLeaf(BinaryReader br,double[] bounds)
            {
                Load(br,bounds);
            }
            /// <summary>読込</summary>
            public void Load(BinaryReader br,double[] bounds)
            {
                // Reads in the same order Save writes, then widens the shared bounds array so
                // that, after a full tree load, it holds the extent of every stored rectangle.
                xs = br.ReadDouble();
                ys = br.ReadDouble();
                xe = br.ReadDouble();
                ye = br.ReadDouble();
                key = br.ReadInt64();
                bounds[0] = Math.Min(xs, bounds[0]);
                bounds[1] = Math.Min(ys, bounds[1]);
                bounds[2] = Math.Max(xe, bounds[2]);
                bounds[3] = Math.Max(ye, bounds[3]);
            }
            /// <summary>書込</summary>
            public void Save(BinaryWriter bw)
            {
                bw.Write(xs);
                bw.Write(ys);
                bw.Write(xe);
                bw.Write(ye);
                bw.Write(key);
            }
        }
        /// <summary>
        /// One quadtree cell: Bounds is the cell as xs, ys, xe, ye; m_entities holds BDLeaf items
        /// that fit this cell but no single child; ChildNodes is either null or four quadrants
        /// created together by a split.
        /// </summary>
        private class BDNode
        {
            /// <summary>処理対象範囲</summary>
            public double[] Bounds = {double.MinValue,double.MinValue,
                                        double.MaxValue,double.MaxValue};
            /// <summary>子ノード BDNode[4]配列/null</summary>
            public BDNode[] ChildNodes = null;
            /// <summary>データ群</summary>
            public ArrayList m_entities = new ArrayList();
            /// <summary>コンストラクタ</summary>
            public BDNode(double xs, double ys, double xe, double ye)
            {
                Bounds[0] = xs;
                Bounds[1] = ys;
                Bounds[2] = xe;
                Bounds[3] = ye;
            }
            /// <summary>コンストラクタ</summary>
            public BDNode(BinaryReader br, double[] bounds)
            {
                Load(br,bounds);
            }
            /// <summary>クリア</summary>
            public void Clear()
            {
                // Drops the whole subtree and all entries but keeps Bounds, so later inserts reuse
                // the same cell.
                ChildNodes = null;
                m_entities.Clear();
            }
            /// <summary>対象ならtrue</summary>
            public bool IsInner(double xs, double ys, double xe, double ye)
            {
                // Containment is inclusive: a rectangle whose edge lies on the cell edge counts as
                // inside, e.g. (0,0,50,50) is inside a cell spanning 0..50.
                return xs >= Bounds[0] && xe <= Bounds[2] &&
                    ys >= Bounds[1] && ye <= Bounds[3];
            }
            /// <summary>挿入:entityを範囲内なら挿入する</summary>
            /// <return>挿入できたらtrue</return>
            public bool Insert(double xs, double ys, double xe, double ye, long key)
            {
                // Only rectangles fully contained in this cell are taken; returning false lets the
                // parent try the next sibling or keep the rectangle itself.
                if (xs >= Bounds[0] && xe <= Bounds[2] &&
                    ys >= Bounds[1] && ye <= Bounds[3])
                { //ヒットなら挿入
                    if (ChildNodes != null)
                    { //子ノードあり
                        // Children are tried in order, so a rectangle touching a shared quadrant
                        // edge goes to the first quadrant that contains it; if none contains it
                        // (it straddles a centre line) it stays in this node.
                        foreach (BDNode nd in ChildNodes)
                        {
                            if (nd.Insert(xs, ys, xe, ye, key))
                                return true;
                        }
                        m_entities.Add(new BDLeaf(xs, ys, xe, ye, key));
                        return true;
                    }
                    else
                    {
                        m_entities.Add(new BDLeaf(xs, ys, xe, ye, key));
                        // A split is attempted only when the list reaches exactly 100, 200, 300
                        // and so on; counts in between just append, e.g. the 150th entry returns
                        // here.
                        if (m_entities.Count < 100 || m_entities.Count % 100 != 0)
                            return true;
                    }

                    // Quadrants meet at the cell centre; for the default root spanning
                    // double.MinValue..double.MaxValue the sum is exactly 0, so the centre is (0,
                    // 0).
                    double xc = (Bounds[0] + Bounds[2]) * 0.5;
                    double yc = (Bounds[1] + Bounds[3]) * 0.5;
                    int[] cid = new int[4];
                    // Quadrant order is low x/low y, low x/high y, high x/high y, high x/low y;
                    // this order decides which child wins for rectangles lying on a centre line.
                    BDNode[] ch = {
						new BDNode(Bounds[0],Bounds[1],xc,yc),
						new BDNode(Bounds[0],yc,xc,Bounds[3]),
						new BDNode(xc,yc,Bounds[2],Bounds[3]),
						new BDNode(xc,Bounds[1],Bounds[2],yc),
					};
                    // Dry run: counts, per quadrant, the entries it would receive, using the same
                    // first-match rule as Insert; entries straddling the centre are counted
                    // nowhere.
                    for (int i = 0; i < m_entities.Count; i++)
                    {
                        BDLeaf lf = (BDLeaf)m_entities[i];
                        for (int j = 0; j < ch.Length; j++)
                        {
                            if (ch[j].IsInner(lf.xs,lf.ys,lf.xe,lf.ye))
                            {
                                cid[j]++;
                                break;
                            }
                        }
                    }
                    // If one quadrant would receive every entry, splitting would only move the
                    // whole list one level down, so the split is abandoned and the entries wait
                    // for the next multiple of 100. Example: 100 points all in the low-x/low-y
                    // quarter give cid = {100,0,0,0}, so no children are made.
                    bool doChild = true;
                    for (int i = 0; i < cid.Length; i++)
                    {
                        if (cid[i] == m_entities.Count)
                        {
                            doChild = false;
                            break;
                        }
                    }
                    if (doChild)
                    {
                        // Moves each entry that fits a quadrant into it and removes it from this
                        // list; i-- keeps the index on the element that shifted into the removed
                        // slot. A child can itself reach 100 entries here and split in turn.
                        for (int i = 0; i < m_entities.Count; i++)
                        {
                            BDLeaf lf = (BDLeaf)m_entities[i];
                            foreach (BDNode nd in ch)
                            {
                                if (nd.Insert(lf.xs,lf.ys,lf.xe,lf.ye,lf.key))
                                { //子に挿入できて居たら削除
                                    m_entities.RemoveAt(i);
                                    i--;
                                    break;
                                }
                            }
                        }
                        // Entries straddling a centre line remain in this node's m_entities
                        // alongside the new children.
                        ChildNodes = ch;
                    }
                    return true;
                }
                return false;
            }
            /// <summary>挿入:entityを範囲内で挿入できなくても挿入</summary>
            /// <return>常にtrue</return>
            public bool InsertForce(double xs, double ys, double xe, double ye, long key)
            {
                // Skips the containment test; GeoBDSearch uses it on the root for rectangles
                // outside the root's Bounds, which then live in the root list.
                m_entities.Add(new BDLeaf(xs, ys, xe, ye, key));
                return true;
            }
            /// <summary>削除</summary>
            public bool Remove(long key)
            {
                // Searches children before this node's own list and stops at the first entry with
                // the key, so a key inserted twice needs one Remove per copy. Returns false only
                // when no node in the subtree holds it.
                if (ChildNodes != null)
                {
                    foreach (BDNode nd in ChildNodes)
                    {
                        if (nd.Remove(key))
                            return true;
                    }
                }

                for (int n = 0; n < m_entities.Count; n++)
                {
                    BDLeaf lf = (BDLeaf)m_entities[n];
                    if (lf.key == key)
                    {
                        m_entities.RemoveAt(n);
                        return true;
                    }
                }
                return false;
            }
            /// <summary>検索:全て</summary>
            public void Search(ArrayList list)
            {
                // Collects every key in the subtree, this node's entries before its children's
                // (pre-order).
                foreach (BDLeaf lf in m_entities)
                    list.Add(lf.key);
                if (ChildNodes != null)
                {
                    foreach (BDNode nd in ChildNodes)
                        nd.Search(list);
                }
            }
            /// <summary>検索:ルート</summary>
            public void SearchRoot(double xs, double ys, double xe, double ye, ArrayList list)
            {
                // Unlike Search below, the root skips its own Bounds test so entries forced in by
                // InsertForce outside those bounds can still be matched; children, entered through
                // Search, are pruned by their Bounds.
                if (ChildNodes != null)
                {
                    foreach (BDNode nd in ChildNodes)
                        nd.Search(xs,ys,xe,ye,list);
                }
                foreach (BDLeaf lf in m_entities)
                {
                    // Overlap test with closed edges: a query that only touches an entry's edge is
                    // a hit, e.g. query xe = 10 against entry xs = 10.
                    if (xe < lf.xs || xs > lf.xe || ye < lf.ys || ys > lf.ye)
                    { //ヒットではない
                        continue;
                    }
                    list.Add(lf.key);
                }
            }
            /// <summary>検索:内部で子を探索</summary>
            public void Search(double xs, double ys, double xe, double ye, ArrayList list)
            {
                // Prunes the whole subtree when the query lies entirely outside this cell; entries
                // placed here by Insert lie inside the cell, so pruning loses none of them.
                if (xe < Bounds[0] || xs > Bounds[2] || ye < Bounds[1] || ys > Bounds[3]) return;

                if (ChildNodes != null)
                {
                    foreach (BDNode nd in ChildNodes)
                        nd.Search(xs,ys,xe,ye,list);
                }
                foreach (BDLeaf lf in m_entities)
                {
                    if (xe < lf.xs || xs > lf.xe || ye < lf.ys || ys > lf.ye)
                    { //ヒットではない
                        continue;
                    }
                    list.Add(lf.key);
                }
            }
            /// <summary>読込</summary>
            public void Load(BinaryReader br, double[] bounds)
            {
                // Node record layout: four doubles of Bounds, an Int32 entry count and that many
                // 40-byte leaves, then an Int32 child count followed by each child node
                // recursively; a count of 0 leaves ChildNodes null.
                for (int n = 0; n < Bounds.Length; n++)
                    Bounds[n] = br.ReadDouble();
                m_entities.Clear();
                int num = br.ReadInt32();
                for (int n = 0; n < num; n++)
                    m_entities.Add(new BDLeaf(br,bounds));
                ChildNodes = null;
                num = br.ReadInt32();
                if (num > 0)
                {
                    ChildNodes = new BDNode[num];
                    for (int n = 0; n < ChildNodes.Length; n++)
                        ChildNodes[n] = new BDNode(br, bounds);
                }
            }
            /// <summary>書込</summary>
            public void Save(BinaryWriter bw)
            {
                // Writes the layout Load expects; a null ChildNodes is written as a child count of
                // 0.
                for (int n = 0; n < Bounds.Length; n++)
                    bw.Write(Bounds[n]);
                bw.Write(m_entities.Count);
                foreach (BDLeaf lf in m_entities)
                    lf.Save(bw);
                if (ChildNodes == null)
                {
                    bw.Write(0);
                }
                else
                {
                    bw.Write(ChildNodes.Length);
                    foreach (BDNode nd in ChildNodes)
                    {
                        nd.Save(bw);
                    }
                }
            }
        }

        /// <summary>
        /// m_root is replaced on Load; m_dataBounds is the running extent of inserted rectangles as
        /// xs, ys, xe, ye; m_extendData holds caller-set ints that are saved with the tree and
        /// stays null until set or loaded.
        /// </summary>
        BDNode m_root = null;
        double[] m_dataBounds = new double[4];
        int[] m_extendData = null;

        /// <summary>コンストラクタ</summary>
        public GeoBDSearch()
        {
            // The unbounded root contains any finite rectangle, so InsertForce is reached from it
            // only for rectangles with infinite or NaN coordinates.
            m_root = new BDNode(double.MinValue,double.MinValue,double.MaxValue,double.MaxValue);
            // Extent starts inverted (min at MaxValue, max at MinValue) so the first
            // Math.Min/Math.Max on insert takes that rectangle's values as they are.
            m_dataBounds[0] = double.MaxValue;
            m_dataBounds[1] = double.MaxValue;
            m_dataBounds[2] = double.MinValue;
            m_dataBounds[3] = double.MinValue;
        }
        /// <summary>コンストラクタ</summary>
        public GeoBDSearch(double lbX, double lbY, double rtX, double rtY)
        {
            // Rectangles outside this range are still stored, at the root, via InsertForce.
            m_root = new BDNode(lbX, lbY, rtX, rtY);
            m_dataBounds[0] = double.MaxValue;
            m_dataBounds[1] = double.MaxValue;
            m_dataBounds[2] = double.MinValue;
            m_dataBounds[3] = double.MinValue;
        }
        /// <summary>コンストラクタ</summary>
        public GeoBDSearch(string treeFile)
        {
            // m_dataBounds is allocated by its initializer before Load runs; Load then resets it
            // and rebuilds it from the stored leaves.
            Load(treeFile);
        }
        /// <summary>クリア</summary>
        public void Clear()
        {
            // Empties the tree but leaves m_dataBounds and m_extendData as they are.
            m_root.Clear();
        }
        /// <summary>データ群の範囲</summary>
        public double[] DataBounds
        {
            // Returns the live array rather than a copy, so changes by the caller alter the
            // recorded extent.
            get { return m_dataBounds; }
        }
        /// <summary>挿入</summary>
        public void Insert(double[] bounds, Int64 id)
        {
            // Expects bounds as xs, ys, xe, ye in that order, with at least four elements.
            this.Insert(bounds[0], bounds[1], bounds[2], bounds[3], id);
        }
        /// <summary>挿入:entityを範囲内なら挿入する</summary>
        private void Insert(double xs, double ys, double xe, double ye, Int64 id)
        {
            // Corners may come in either order; e.g. (10, 5, 2, 8) is stored as (2, 5, 10, 8),
            // which the containment and overlap tests rely on.
            if (xs > xe)
            {
                double t = xs;
                xs = xe;
                xe = t;
            }
            if (ys > ye)
            {
                double t = ys;
                ys = ye;
                ye = t;
            }

            // A rectangle not fully inside the root's Bounds is kept in the root list instead of
            // being dropped.
            if (! m_root.Insert(xs,ys,xe,ye,id))
                m_root.InsertForce(xs, ys, xe, ye, id);

            // The extent only grows here; Remove does not shrink it.
            m_dataBounds[0] = Math.Min(xs, m_dataBounds[0]);
            m_dataBounds[1] = Math.Min(ys, m_dataBounds[1]);
            m_dataBounds[2] = Math.Max(xe, m_dataBounds[2]);
            m_dataBounds[3] = Math.Max(ye, m_dataBounds[3]);
        }
        /// <summary>削除</summary>
        public void Remove(Int64 key)
        {
            // The node result is not passed on, so removing a missing key has no effect.
            m_root.Remove(key);
        }
        /// <summary>検索:すべて</summary>
        /// <returns>数</returns>
        public int Search(ArrayList list)
        {
            // The caller's list is emptied first; the returned count equals the number of keys
            // added, including any repeated keys.
            list.Clear();
            m_root.Search(list);
            return list.Count;
        }
        /// <summary>検索</summary>
        /// <param name="bounds">世界座標</param>
        /// <returns>数</returns>
        public int Search(double[] bounds,ArrayList list)
        {
            return this.Search(bounds[0], bounds[1], bounds[2], bounds[3], list);
        }
        /// <summary>検索</summary>
        /// <returns>数</returns>
        public int Search(double xs, double ys, double xe, double ye, ArrayList list)
        {
            // Normalizes the query like Insert so the overlap tests see min ≤ max.
            if (xs > xe)
            {
                double t = xs;
                xs = xe;
                xe = t;
            }
            if (ys > ye)
            {
                double t = ys;
                ys = ye;
                ye = t;
            }

            list.Clear();
            // Result order is child subtrees first, then entries held at the root.
            m_root.SearchRoot(xs, ys, xe, ye, list);
            return list.Count;
        }


        /// <summary>拡張データ取得</summary>
        public int GetExtendData(int index)
        {
            // Unset data or an index past the end reads as 0; a negative index is not guarded and
            // throws.
            if (m_extendData != null && index < m_extendData.Length)
                return m_extendData[index];
            else
                return 0;
        }
        /// <summary>拡張データ保存</summary>
        public void SetExtendData(int index, int value)
        {
            // The first Set allocates six slots, and an index of 6 or more is then ignored without
            // error; after Load the array has the length stored in the file instead.
            if (m_extendData == null)
                m_extendData = new int[6];

            if (m_extendData != null && index < m_extendData.Length)
                m_extendData[index] = value;
        }
        /// <summary>読込</summary>
        public int Load(string filePath)
        {
            // Opens read-only; FileMode.Open throws if the file does not exist.
            FileStream fs = new FileStream(filePath,FileMode.Open,FileAccess.Read);
			fs.Seek(0, SeekOrigin.Begin);
			BinaryReader br = new BinaryReader(fs);
            int s = Load(br);
            br.Close();
            fs.Close();
            return s;
        }
        /// <summary>読込</summary>
        public int Load(BinaryReader br)
        {
            // Stream layout read here: Int32 version, Int32 count of extend ints, the ints
            // themselves, then the root node record.
            int version = br.ReadInt32();
            m_extendData = null;
            int numData = br.ReadInt32();
            if (numData > 0)
            {
				m_extendData = new int[numData];
                for (int n = 0; n < numData; n++)
				    m_extendData[n] = br.ReadInt32();
            }
            // Reset before reading so the leaf loads rebuild the extent from the file's rectangles
            // only.
            m_dataBounds[0] = double.MaxValue;
            m_dataBounds[1] = double.MaxValue;
            m_dataBounds[2] = double.MinValue;
            m_dataBounds[3] = double.MinValue;
            m_root = new BDNode(br,m_dataBounds);
            return 0;
        }
        /// <summary>保存</summary>
        public int Save(string filePath)
        {
			// FileMode.Create overwrites any existing file at this path.
			FileStream fs = new FileStream(filePath,FileMode.Create,FileAccess.Write);
			fs.Seek(0, SeekOrigin.Begin);
			BinaryWriter bw = new BinaryWriter(fs);
            int s = Save(bw);
            bw.Close();
            fs.Close();
            return s;
        }
        /// <summary>保存</summary>
        public int Save(BinaryWriter bw)
        {
			// Writes the version constant 1 and the extend ints ahead of the tree, in the order
			// Load reads them; a null extend array is written as count 0.
			bw.Write(m_version);
            int count = (m_extendData != null)?m_extendData.Length:0;
			bw.Write(count);
            if (m_extendData != null)
            {
				for (int n = 0; n < count; n++)
					bw.Write(m_extendData[n]);
            }
            m_root.Save(bw);
            return 0;
        }
    }
}
