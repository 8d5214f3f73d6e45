/*
 * Shared helpers: a busy-wait delay, a progress bar subclass, conversions between arrays, bit
 * strings and hex text, array slicing and a color palette.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DALLAVIO
{
    public class misc
    {
        /// <summary>
        /// Spins on Environment.TickCount without yielding, so the calling thread, including the UI
        /// thread, is blocked for the whole delay.
        /// </summary>
        public static void delay_ms(int ms)
        {
            int start = Environment.TickCount;
            while (Math.Abs(start - Environment.TickCount) < ms)
            {
            }
        }

        public class VerticalProgressBar : ProgressBar
        {
            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams cp = base.CreateParams;
                    // Adds style bit 0x04 to the base ProgressBar window styles whenever the
                    // handle's create parameters are read.
                    cp.Style |= 0x04;
                    return cp;
                }
            }
        }

        /// <summary>
        /// A null array gives "". Every element is followed by deli, so the result ends with it;
        /// e.g. bytes {0x0A, 0xFF} with hexformat, padleft 2 and padchar '0' give "0A FF ".
        /// </summary>
        public static string arr2str<T>(T[] buf, string deli = " ", bool hexformat = false, byte padleft = 0, char padchar = ' ')//这里的泛型用法与python类似，只是显式声明为<T>
        {
            string r_str = "";
            if (null == buf)
            {
                return r_str;
            }
            // Hex output is used only when the elements are bytes; other types fall back to
            // ToString even when hexformat is true.
            if (hexformat && buf[0].GetType().Equals(typeof(byte)))
            {
                foreach (T data in buf)
                {
                    byte mm = Convert.ToByte(data);
                    r_str += (Convert.ToString(mm, 16)).PadLeft(padleft, padchar).ToUpper() + deli;
                }
            }
            else
            {
                foreach (T data in buf)
                {
                    r_str += (data.ToString()).PadLeft(padleft, padchar).ToUpper() + deli;
                }
            }
            return r_str;
        }

        /// <summary>
        /// Renders the low bitnum bits of val. With msb false the highest bit comes first, so 1
        /// with bitnum 4 gives "0001"; with msb true bit 0 comes first, giving "1000".
        /// </summary>
        public static string var2bit<T>(T val, byte bitnum = 8, bool msb = false)
        {
            string r_val = "";
            int val_i = Convert.ToInt32(val);
            if (!msb)
            {
                for (byte i = 0; i < bitnum; i++)
                {
                    if (1 == ((val_i >> i) & 0x01))
                    {
                        r_val = "1" + r_val;
                    }
                    else
                    {
                        r_val = "0" + r_val;
                    }
                }
            }
            else
            {
                for (byte i = 0; i < bitnum; i++)
                {
                    if (1 == ((val_i >> i) & 0x01))
                    {
                        r_val += "1";
                    }
                    else
                    {
                        r_val += "0";
                    }
                }
            }
            return r_val;
        }

        /// <summary>
        /// Each token between delimiters is parsed as hex, so "0A 1F" with ' ' gives {10, 31}; an
        /// empty string returns null.
        /// </summary>
        public static byte[] str2byte(string str, byte form, char deli )
        {
            if ("" == str)
            {
                return null;
            }
            string[] tmp_str_arr = str.Split(deli);
            byte[] tmp_int_arr = new byte[tmp_str_arr.Length];
            int tmp_i = 0;
            foreach(string tmp_str in tmp_str_arr)
            {
                tmp_int_arr[tmp_i++] = Convert.ToByte(tmp_str, 16);
            }
            return tmp_int_arr;
        }

        //对于osc_data无法直接转换成short型的雷系处理办法,len是输入buf的长度值（若是osc_data[0]则len为8）
        public static short[] byte2short(byte[] buf, byte len)
        {
            // A length of 1 returns buf[0] widened to a single short.
            if(1 == len)
            {
                return (new short[] { buf[0] } );
            }
            short[] osc_data = new short[len / 2];
            for (int i = 0; i < len / 2; i++)
            {
                // Pairs are little-endian: {0x34, 0x12} gives 0x1234 (4660), and {0xFF, 0xFF}
                // wraps to -1 after the short cast. With an odd len the final byte is dropped.
                osc_data[i] = (short)(buf[2 * i] + buf[2 * i + 1] * 256);
            }
            return osc_data;
        }

        //array的赋值特例。负值的时候会被转换成长度+负数值
        public static T[] sub<T>(T[] arr, int head, int tail)
        {
            if(tail < 0)
            {
                tail = arr.Length + tail;
            }
            // Returns null unless 0 <= head < tail <= length, so an empty slice is never returned;
            // e.g. length 5, head 1, tail -1 becomes tail 4 and yields elements 1 to 3.
            if( !( (head >=0 && head <= arr.Length) && (tail > head) && (tail <= arr.Length) ) )
            {
                return null;
            }
            T[] ret = new T[tail-head];
            Array.Copy(arr, head, ret, 0, ret.Length);
            return ret;
        }
        /// <summary>
        /// Sixteen fixed RGB entries; the public static array can be changed by any caller.
        /// </summary>
        public static Color[] black_bg_colors = new Color[]
        {
            Color.FromArgb(255,255,0),Color.FromArgb(204,0,51),Color.FromArgb(102,204,0),Color.FromArgb(204,102,0),Color.FromArgb(153,51,255),
            Color.FromArgb(255,255,255),Color.FromArgb(255,153,153),Color.FromArgb(255,255,204),Color.FromArgb(102,0,102),Color.FromArgb(255,51,204),
            Color.FromArgb(204,255,153),Color.FromArgb(51,153,153),Color.FromArgb(204,204,255),Color.FromArgb(0,153,204),Color.FromArgb(255,153,0),
            Color.FromArgb(255,102,0)
        };
    }
}
