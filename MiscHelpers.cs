/*
 * Converts between byte arrays, hexadecimal or binary text and little-endian 16-bit values, and
 * provides a blocking millisecond delay. The methods share no state and do not call each other.
 */
using System;


namespace DALLAVIO
{
    public class MiscHelpers
    {
        public static void delay_ms(int n)
        {
            // Spins on Environment.TickCount until the elapsed difference reaches n, so the
            // calling thread stays busy instead of sleeping. An n of zero or less returns at once.
            int tk = Environment.TickCount;
            while (Math.Abs(tk - Environment.TickCount) < n) ;
        }
        /// <summary>
        /// 数组格式化输出，转输出字符串
        /// </summary>
        /// <param name="buf">byte[]数据缓存</param>
        /// <param name="form">2-2进制；16-16进制</param>
        /// <param name="deli">建议使用"\n","\r\n","，"</param>
        /// <returns></returns>
        public string byte2str(byte[] buf,byte form,string deli)
        {
            string ret = "";
            foreach (byte s in buf)
            {
                // Each byte is padded to at least two digits, and the delimiter follows every
                // byte, the last one included. For example, {0x0A, 0xFF} with form 16 and ","
                // gives "0A,FF,".
                ret = ret + Convert.ToString(s, form).PadLeft(2, '0').ToUpper() + deli;
            }
            return ret;
        }
        /// <summary>
        /// 字符串解析格式化转byte[]输出
        /// </summary>
        /// <param name="str">字符串数据</param>
        /// <param name="form">未使用，按16进制解析</param>
        /// <param name="deli">数据间隔符</param>
        /// <returns></returns>
        public byte[] str2byte(string str, byte form, char deli)
        {
            string[] strs = str.Split(deli);
            byte[] ret = new byte[strs.Length];

            int ret_iterator = 0;
            foreach (string s in strs)
            {
                ret[ret_iterator++] = Convert.ToByte(s, 16);
            }
            return ret;
        }
        public short[] byte2short(byte[] buf,byte len)
        {
            short[] ret = new short[len / 2];
            for (int i = 0; i < len / 2; i++)
            {
                // Pairs are little-endian: bytes 0x34, 0x12 give 0x1234, and bytes 0xFF, 0xFF give
                // -1 after the cast. With an odd len the last byte is dropped.
                ret[i] = (short)(buf[2 * i] + 256*buf[2 * i + 1]);
            }
            return ret;
        }
        public string short2str(short[] buf,string deli)
        {
            string ret = "";
            foreach (short s in buf)
            {
                ret = ret + s.ToString() + deli;
            }
            return ret;
        }
    }
}
