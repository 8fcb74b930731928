/*
 * Reads and writes strings as encoded bytes followed by a zero terminator, through the encoder in
 * JStConstantsV3. ReadString reuses one static buffer across calls, and GetWriteSize gives the
 * byte count of what WriteString writes for the same string.
 */
using System.Text;
using System.IO;


namespace AlnoRex.DataConvert.ZaldaVio
{
    /// <summary>
    /// 用于同二进制流交换字符串的工具类
    /// </summary>
    public class JStStrUtil
    {
        /// <summary>
        /// 从二进制流中读入一个字符串信息（字符串以'\0'结尾，参照绘图的格式）
        /// </summary>
        /// <param name="r">输入流</param>
        /// <returns>读入的字符串</returns>
        public static string ReadString(BinaryReader r)
        {
            // The shared buffer is made on first use and grows by 1024 bytes when full, e.g. at
            // index 1024 it becomes 2048 bytes with the old bytes copied over.
            if (buffer == null)
                buffer = new byte[1024];
            long start = r.BaseStream.Position;
            for (int index = 0; ; index++)
            {
                if (index == buffer.Length)
                {
                    byte[] newBuf = new byte[buffer.Length + 1024];
                    for (int i = 0; i < buffer.Length; i++)
                        newBuf[i] = buffer[i];
                    buffer = newBuf;
                }
                // Bytes are read one at a time up to a zero byte, which is left out of the decoded
                // text; if the stream ends first, ReadByte throws EndOfStreamException.
                buffer[index] = r.ReadByte();
                if (buffer[index] == 0)
                    return JStConstantsV3.Encoder.GetString(buffer, 0, index);
            }
            
        }
        /// <summary>
        /// 计算写入二进制的字节长度
        /// </summary>
        public static int GetWriteSize(string s)
        {
            int size = JStConstantsV3.Encoder.GetByteCount("\0");
            if (s != null)
                size += JStConstantsV3.Encoder.GetByteCount(s);
            return size;
        }
        /// <summary>
        /// 向二进制流中写入一个字符串（写入时尾部包括一个0的终结符，同绘图文件的文件头存储格式）
        /// </summary>
        /// <param name="w">输出流</param>
        /// <param name="s">要写入的字符串</param>
        public static void WriteString(BinaryWriter w, string s)
        {
            // A null string is written as the terminator alone.
            byte[] buf = (s != null) ? JStConstantsV3.Encoder.GetBytes(s + "\0") : JStConstantsV3.Encoder.GetBytes("\0");
            w.Write(buf);
        }


        private static byte[] buffer = null;
    }
}
