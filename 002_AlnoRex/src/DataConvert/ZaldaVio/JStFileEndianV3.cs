/*
 * Remaps each byte through a lazily built 256-entry table: Read applies one table and Write
 * applies its inverse, so Read after Write restores the original bytes. ReadInt32 applies the read
 * table to each of an integer's four bytes. Every public method builds the tables on first use.
 */
namespace AlnoRex.DataConvert.ZaldaVio
{
    public class JStFileEndianV3
    {
        /// <summary>
        /// Set only after both tables are filled; each public method checks it first.
        /// </summary>
        private static bool m_ready = false;
        private static byte[] m_tableR = null;
        private static byte[] m_tableW = null;
        private const int ctTableSize = 256;

        private static void Init()
        {
            if (!m_ready)
            {
                m_tableR = new byte[ctTableSize];
                m_tableW = new byte[ctTableSize];
                for (int v = 0; v < ctTableSize; v++)
                {
                    // The masked shifts rearrange the bits of v and the XOR flips fixed bits,
                    // giving a one-to-one mapping, so m_tableW is filled as the exact inverse.
                    int w =
                        ((v << 5) & 0x80 | (v << 2) & 0x60 | (v >> 2) & 0x10 | (v >> 4) & 0x8 | (v << 1) & 0x6 | (v >> 5) & 0x1)
                        ^ 0xb5;
                    System.Diagnostics.Debug.Assert(w >= 0 && w < ctTableSize);
                    m_tableR[v] = (byte)w;
                    m_tableW[w] = (byte)v;
                }
                // Debug-only check that each table undoes the other.
                for (int v = 0; v < ctTableSize; v++)
                {
                    System.Diagnostics.Debug.Assert(v == (m_tableW[m_tableR[v]]));
                    System.Diagnostics.Debug.Assert(v == (m_tableR[m_tableW[v]]));
                }
                m_ready = true;
            }
        }

        //反变换
        public static void Read(long size, byte[] data)
        {
            System.Diagnostics.Debug.Assert(size <= data.Length);

            if (!m_ready)
                Init();
            // The post-decrement visits indices size-1 down to 0; a size of zero or less leaves
            // data unchanged.
            while (size-- > 0)
                data[size] = m_tableR[data[size]];
        }

        //反变换
        public static int ReadInt32(int data)
        {
            if (!m_ready)
                Init();
            byte a;
            // Each step masks out one byte lane, maps that byte and ORs it back, leaving the other
            // three bytes as they were.
            a = (byte)(data & 0xff);
            a = m_tableR[a];
            data = data & unchecked((int)0xffffff00) | a;

            a = (byte)(data >> 8 & 0xff);
            a = m_tableR[a];
            data = data & unchecked((int)0xffff00ff) | a << 8;

            a = (byte)(data >> 16 & 0xff);
            a = m_tableR[a];
            data = data & unchecked((int)0xff00ffff) | a << 16;

            a = (byte)(data >> 24 & 0xff);
            a = m_tableR[a];
            // The mask clears the sign bit first, so a mapped top byte of 0x80 or above sets it
            // again.
            data = data & (int)0x00ffffff | a << 24;

            return data;

        }

        //变换
        public static void Write(long size, byte[] data)
        {
            System.Diagnostics.Debug.Assert(size <= data.Length);
            if (!m_ready)
                Init();
            while (size-- > 0)
                data[size] = m_tableW[data[size]];
        }
    }
}
