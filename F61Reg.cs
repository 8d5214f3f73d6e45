/*
 * Talks to a touch controller through Iic at whatever device address Iic currently holds. Four
 * debug interfaces, each a mode, ready and data register triple chosen once from Config's
 * NEW_DEBUG_MODE, carry command exchanges. DebugMode runs one full handshake, while Dbg_set,
 * Dbg_read and Dbg_clear split it so data arrives in segments. The other readers fetch
 * little-endian words from fixed registers and scale them by a gain also read from the chip.
 */
using System;
using System.Threading;

namespace DALLAVIO
{
    class F61Reg
    {
        /// <summary>
        /// Indexed by interface number 0 to 3; a larger reg_index throws IndexOutOfRangeException.
        /// </summary>
        static byte[] reg_imode;
        static byte[] reg_iready;
        static byte[] reg_buf;
        const byte INTERFACE_COUNT = 4;
        const byte CH_NUM = 8;
        static F61Reg()
        {
            reg_imode = new byte[INTERFACE_COUNT] { 0xEC, 0xF1, 0xF6, 0xFB};
            reg_iready = new byte[INTERFACE_COUNT] { 0xED, 0xF2, 0xF7, 0xFC};
            reg_buf = new byte[INTERFACE_COUNT] { 0xEE, 0xF3, 0xF8, 0xFD};

            // Reading cfgs first runs Config's static constructor, so DALLAVIO.ini is loaded
            // before this choice; any value but exactly "1" selects the second register set.
            string cfg = Config.cfgs["NEW_DEBUG_MODE"];
            if (cfg != "1") 
            {
                reg_imode[0] = 0x60;
                reg_imode[1] = 0x80;
                reg_imode[2] = 0x83;
                reg_imode[3] = 0x86;
                reg_iready[0] = 0x61;
                reg_iready[1] = 0x81;
                reg_iready[2] = 0x84;
                reg_iready[3] = 0x87;
                reg_buf[0] = 0x62;
                reg_buf[1] = 0x82;
                reg_buf[2] = 0x85;
                reg_buf[3] = 0x88;
            }

        }

        /// <summary>
        /// Clears mode, writes any payload of ready bytes, writes ready as the payload length, then
        /// writes mode. The chip answers by setting ready to a value other than 0 and ready; that
        /// value is the reply length in bytes.
        /// </summary>
        public static short[] DebugMode(int reg_index, byte mode, byte ready, byte[] val, int of_cnt = 20)
        {
            byte[] buffer = new byte[255];

            buffer[0] = 0;
            Iic.Wr(reg_imode[reg_index], 1, buffer);

            if (ready > 0) //写入寄存器值
            {
                Iic.Wr(reg_buf[reg_index], ready, val);
            }

            buffer[0] = ready;
            Iic.Wr(reg_iready[reg_index], 1, buffer);

            buffer[0] = mode;
            Iic.Wr(reg_imode[reg_index], 1, buffer);

            misc.delay_ms(20); //留20ms给进入调试模式

            Iic.Rd(reg_iready[reg_index], 1, buffer);

            short of_times = 0;
            // Gives up after about of_cnt + 2 reads; on timeout no reply is read and no data is
            // returned.
            while ((buffer[0] == ready) || (buffer[0] == 0))
            {
                Iic.Rd(reg_iready[reg_index], 1, buffer);
                if (of_times++ > of_cnt) return new short[0];
                Thread.Sleep(10);//留10ms给系统运行调试化指令

            }

            // One byte gives at most 255 bytes, which the 255-byte buffer holds.
            byte len = buffer[0];
            Iic.Rd(reg_buf[reg_index], len, buffer);

            return misc.byte2short(buffer, len);
        }

        //分段读取debug数据
        public static
            void Dbg_set(int reg_index, byte mode)
        {
            //debug模式下，第一个字节为命令
            byte[] buffer = new byte[255];
            // Same opening as DebugMode without a payload and with ready zeroed; it returns at
            // once, and Dbg_read collects each segment.
            buffer[0] = 0;
            Iic.Wr(reg_imode[reg_index], 1, buffer);
            buffer[0] = 0;
            Iic.Wr(reg_iready[reg_index], 1, buffer);
            buffer[0] = mode;
            Iic.Wr(reg_imode[reg_index], 1, buffer);

        }

        public static
            void Dbg_clear(int reg_index)
        {
            byte[] buffer = new byte[255];
            buffer[0] = 0;
            Iic.Wr(reg_imode[reg_index], 1, buffer);
        }

        public static short[] Dbg_read(int reg_index)
        {
            //debug模式下，第一个字节为命令
            byte[] buffer = new byte[255];
        
            Iic.Rd(reg_iready[reg_index], 1, buffer);

            short of_times = 0;
            // Up to about 500 polls with no delay; if ready stays 0, len is 0 and a zero-length
            // read follows.
            while (buffer[0] == 0)
            {
                Iic.Rd(reg_iready[reg_index], 1, buffer);
                if (of_times++ > 500) break;
            }
        
            byte len = buffer[0];
            Iic.Rd(reg_buf[reg_index], len, buffer);

            short[] v = misc.byte2short(buffer, len);

            // Zeroing ready after the read lets the chip post the next segment, which the next
            // Dbg_read waits for.
            buffer[0] = 0;
            Iic.Wr(reg_iready[reg_index], 1, buffer);

            return v;
        }

        public static short[] Read_Offset_mv()
        {
            byte[] buffer = new byte[16];

            //获取AD增益,rem=gain*val/1000
            Iic.Rd(0x1C, 2, buffer);
            int gain = buffer[0] + buffer[1] * 256;

            short[] Offset = new short[CH_NUM];
            //获取各通道的AD值
            Iic.Rd(0x17, 16, buffer);
            for (int i = 0; i < CH_NUM; i++)
            {
                // A signed little-endian word scaled by gain/1000: gain 2000 (bytes 0xD0, 0x07)
                // and raw -50 give -100, cut back to 16 bits.
                Offset[i] = (short)(gain * (short)(buffer[2 * i] + buffer[2 * i + 1] * 256) / 1000);
            }
            return Offset;

        }

        public static short[] Read_Connection_Status()
        {
            // Interface 2, command 0xA4, no payload; an empty array means no answer within the
            // polling limit.
            return DebugMode(2, 0xA4, 0, null, 20);

        }


        //读取补偿后的差值
        public static short[] Read_Offset_Result() 
        {
            byte[] buffer = new byte[2];
            //获取AD增益,rem=gain*val/1000
            Iic.Rd(0x1C, 2, buffer);
            int gain = buffer[0] + buffer[1] * 256;

            short[] dif = DebugMode(2, 0xA6, 0, null, 20);
            // Element 0 is the offset threshold; channels follow from 1. If dif has more than
            // CH_NUM + 1 elements, the loop indexes past difference.
            short[] difference = new short[CH_NUM + 1];
            // No reply gives all zeros, as the noise read does for a short reply.
            if (dif.Length == 0)
                return difference;

            difference[0] = dif[0];//offset阈值

            for (int i = 1; i < dif.Length; i++)
            {
                difference[i] = (short)(gain * dif[i] / 1000);
            }
            return difference;
        }

        public enum NOISE_SOURCE {
            chip_noise,
            module_noise,
        };

        public static float[] Read_chip_noise_Result(NOISE_SOURCE source)
        {
            byte[] buffer = new byte[3];

            //获取AD增益
            Iic.Rd(0x1B, 3, buffer);
            // A 24-bit little-endian gain from 0x1B, unlike the 16-bit gain at 0x1C.
            int gain = buffer[0] + buffer[1] * 256 + buffer[2] * 256 * 256;

            short[] data;
            if (source == NOISE_SOURCE.chip_noise)
                data = DebugMode(2, 0xA7, 2, new byte[2] {0xFF, 0}, 400);
            else
                data = DebugMode(2, 0xA8, 2, new byte[2] {0xFF, 0}, 400);

            if (data.Length < 2)
            {
                return new float[2];
            }

            // data[0] is a frequency value, then three words per channel, then a length word; 26
            // words give (26 - 2) / 3 = 8 channels. The last word divides below, so it must not be
            // zero.
            int numch = (data.Length - 2) / 3;
            int freqlen = data[data.Length - 1];

            // Frequency, then one scaled value per channel, then one root value per channel: 17
            // entries for 8 channels.
            float[] noise = new float[numch * 2 + 1];
            //freq
            noise[0] = data[0];
            for (var i = 0; i < numch; i++)
            {
                noise[i + 1] = (float)Math.Round(gain * data[i * 3 + 1] * 0.0001, 2);
                // The second and third words form one 32-bit value, low half unsigned and high
                // half shifted 16. It is integer-divided by freqlen before the square root, scaled
                // by gain * 0.0001, and rounded to two places.
                noise[i + numch + 1] = (float)Math.Round(gain * Math.Sqrt(((ushort)data[i * 3 + 2] + (data[i * 3 + 3] << 16)) / freqlen) * 0.0001, 2);
            }
            return noise;
        }

        public static float[] Read_BalanceCoef()
        {
            byte[] buffer = new byte[16];
            float[] coef = new float[CH_NUM];
            Iic.Rd(0x24, 16, buffer);

            for (int i = 0; i < CH_NUM; i++)
            {
                // Unsigned words scaled by 0.001, so 1000 reads as 1.0.
                coef[i] = (buffer[2 * i] + buffer[2 * i + 1] * 256) * 0.001f;
            }
            return coef;
        }

        public static float[] Read_TempCoef()
        {
            byte[] buffer = new byte[20];
            float[] coef = new float[CH_NUM + 1];
            Iic.Rd(0x25, buffer.Length, buffer);
            //基准频率
            coef[0] = (buffer[0] + buffer[1] * 256) * 0.1f;

            // Bytes 2 and 3 are skipped: channel i uses bytes 2i+2 and 2i+3, so channel 8 ends at
            // byte 19, the last one read.
            for (int i = 1; i < CH_NUM + 1; i++)
            {
                coef[i] = (buffer[2 * i + 2] + buffer[2 * i + 3] * 256) * 0.001f;
                coef[i] = (float)Math.Round(coef[i], 3);

            }
            return coef;
        }

        public static byte[] Read_Ch_Count()
        {
            byte[] buffer = new byte[CH_NUM];

            Iic.Rd(0x06, CH_NUM, buffer);

            return buffer;
        }

        public static byte[] Read_Button_thr()
        {
            byte[] buffer = new byte[12];

            Iic.Rd(0x5B, 12, buffer);

            return buffer;
        }

        public static void Write_Button_thr(byte[] buf_w)
        {
            byte[] buf = new byte[10];

            Iic.Wr(0x5B, buf_w.Length, buf_w);
            // 91 equals 0x5B, the threshold register just written; this pair goes to register
            // 0x01.
            buf[0] = 91;
            buf[1] = 0xA5;
            Iic.Wr(0x01, 2, buf);
        }
    }
}
