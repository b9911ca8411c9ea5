// 替身：CEDA 消息客户端库 com.adaptiveMQ2.utils 的替代（UTF-8 文本的 GZip 压缩与解压）
using System.IO;
using System.IO.Compression;
using System.Text;

namespace com.adaptiveMQ2.utils
{
    public class Utils
    {
        public static byte[] gzipStr(string str)
        {
            var ms = new MemoryStream();
            using (var gz = new GZipStream(ms, CompressionMode.Compress))
            {
                byte[] data = Encoding.UTF8.GetBytes(str);
                gz.Write(data, 0, data.Length);
            }
            return ms.ToArray();
        }

        public static string ungzipByte(byte[] data)
        {
            using (var reader = new StreamReader(new GZipStream(new MemoryStream(data), CompressionMode.Decompress), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
