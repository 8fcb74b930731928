using System.Diagnostics;

namespace AlnoRex
{
    /// <summary>
    /// GEO インスタンスの状態
    /// </summary>
    public class GeoStorageState
    {
        /// <summary> デフォルト </summary>
        private const int StateDefault = 0x00;
        /// <summary> 読み取り専用 </summary>
        private const int StateReadOnly = 0x01;
        /// <summary> ロック </summary>
        private const int StateLocked = 0x02;
        /// <summary> 編集 </summary>
        private const int StateEdited = 0x04;
        /// <summary> 新規ファイル </summary>
        private const int StateNewFile = 0x08;

        /// <summary>
        /// 状態保持値
        /// </summary>
        private int state = StateDefault;

        public GeoStorageState()
        {
        }

        public void Clear()
        {
            state = StateDefault;
        }

        /// <summary>
        /// 状態を取り出す
        /// </summary>
        public int Value
        {
            get { return state; }
            // Writes the raw bitmask, replacing every flag at once, including the lock bit, which
            // has no property of its own.
            set { state = value; }
        }

        /// <summary>
        /// 読み取り専用
        /// </summary>
        public bool IsReadOnly
        {
            get { return ((state & StateReadOnly) != 0); }
            // Set or clear only this bit, leaving the other flags intact; the same pattern applies
            // to each flag below.
            set { state = value ? state | StateReadOnly : state & ~StateReadOnly; }
        }

        /// <summary>
        /// 編集フラグ
        /// </summary>
        public bool IsEdited
        {
            get { return ((state & StateEdited) != 0); }
            set { state = value ? state | StateEdited : state & ~StateEdited; }
        }

        /// <summary>
        /// 新規ファイル
        /// </summary>
        public bool IsNewFile
        {
            get { return ((state & StateNewFile) != 0); }
            set { state = value ? state | StateNewFile : state & ~StateNewFile; }
        }
    }

    /// <summary>
    /// １つのファイルを格納するリソース
    /// </summary>
    abstract class GeoStorage
    {
        /// <summary>
        /// 全 GEO インスタンスを認識するための ID
        /// </summary>
        static private short m_lastStorageID = 0;

        /// <summary>
        /// ストレージの ID
        /// </summary>
        protected short m_storageID;

        /// <summary>
        /// ルートフォルダ
        /// </summary>
        protected string m_root;

        /// <summary>
        /// ストレージの名前
        /// </summary>
        protected string m_name;

        /// <summary>
        /// ストレージの状態
        /// </summary>
        protected GeoStorageState m_state = new GeoStorageState();

        /// <summary>
        /// ストレージの内包する座標範囲
        /// </summary>
        protected double[] m_bounds = new double[4];

        /// <summary>
        /// 図形データ固有の座標系
        /// </summary>
        protected AlnoRex.Coordinate.GeoCoord m_mapCoord = null;

        /// <summary>
        /// ハンドルが使用できるかどうか
        /// </summary>
        protected bool m_ready = false;

        /// <summary>
        /// 最後のエラー
        /// </summary>
        public string LastError = "";

        public GeoStorage()
        {
            // Process-wide counter shared by all instances and not thread-safe. As a short it
            // wraps to negative after 32767 instances.
            m_lastStorageID++;
            m_storageID = m_lastStorageID;
        }

        /// <summary>
        /// ストレージの状態
        /// </summary>
        public GeoStorageState State
        {
            get { return m_state; }
        }

        /// <summary>
        /// 初期化で作成されたストレージ ID を返す
        /// </summary>
        public short StorageID
        {
            get { return m_storageID; }
        }

        /// <summary>
        /// ストレージの名前
        /// </summary>
        public string StorageName
        {
            get { return m_name; }
        }

        /// <summary>
        /// 取得した座標は保存されていないので、変更を禁止します。
        /// </summary>
        public virtual double[] Bounds
        {
            // The array itself is returned, so a caller's writes change this storage's bounds.
            get { return m_bounds; }
        }

        public virtual void DataToSystem(ref double x, ref double y)
        {
            // Derived classes that convert coordinates must override these; the base only asserts
            // in debug builds and leaves the values unchanged.
            System.Diagnostics.Debug.Assert(false);
            return;
        }

        public virtual void DataToSystem(int pointCount, double[] points)
        {
            System.Diagnostics.Debug.Assert(false);
            return;
        }

        public virtual void SystemToData(ref double x, ref double y)
        {
            System.Diagnostics.Debug.Assert(false);
            return;
        }

        public virtual void SystemToData(int pointCount, double[] points)
        {
            System.Diagnostics.Debug.Assert(false);
            return;
        }
    }
}
