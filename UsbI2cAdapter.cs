/*
 * Wraps a native USB-to-I2C library for register access to the device at dev_addr. open_init must
 * succeed first, because the public transfer methods return -1 until m_open is set. Each transfer
 * first runs wake_up_iic, which sends a short frame after an idle gap longer than 1.5 s. Every
 * native transfer goes through PackIic, which serializes it with a lock. All state is static, so
 * the class serves a single device.
 */
using System;
using System.Runtime.InteropServices;

namespace DALLAVIO
{
    public class UsbI2cAdapter
    {
        /// <summary>
        /// Device index 0 is passed to every native call.
        /// </summary>
        static int mIndex = 0;
        static public byte dev_addr = 0xA0;
        static public int m_open = 0;
        /// <summary>
        /// A 256-byte scratch frame shared by WriteRegister, ReadRegister and wake_up_iic. Byte 0
        /// holds dev_addr and byte 1 holds the register.
        /// </summary>
        static byte[] w_buf = new byte[256];
        /// <summary>
        /// Because the mark starts at 0, the first transfer triggers a wake-up once TickCount
        /// exceeds 1500.
        /// </summary>
        static int time_mark = 0;
        static bool en_wake_up = true;
        static object lock_obj_iic = new object();

        [DllImport("USBIOX.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int USBIO_OpenDevice(int mIndex);                        // 打开指定序号的USB-IO设备，如果该序号没有USB-IO设备则返回-1
        [DllImport("USBIOX.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int USBIO_CloseDevice(int mIndex);                       // 关闭指定序号的USB-IO设备

        [DllImport("USBIOX.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool USBIO_SetStream(int mIndex, int iMode);   // 设置流模式

        [DllImport("USBIOX.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int USBIO_StreamI2C(int mIndex, int w_len, byte[] w_buf, int r_len, byte[] r_buf);  // I2C9位地址传输

        static UsbI2cAdapter()
        {
            // A value of exactly "0xA0" keeps the default. Any other text loses its 0x or 0X
            // prefix and is parsed as hex, so "0x50" gives 0x50, and non-hex text throws inside
            // the static constructor.
            string s = Config.cfgs["I2C_ADDR"];
            if(s != "0xA0")
            {
                s = s.Replace("0x", "");
                s = s.Replace("0X", "");
                dev_addr = Convert.ToByte(s, 16);
            }
                
        }
        static int PackIic(int w_len, byte[] w_buf,int r_len, byte[] r_buf)
        {
            int status = 0;
            lock (lock_obj_iic)
            {
                // The lock covers only the native call, so transfers from different threads do not
                // interleave on the bus.
                status = USBIO_StreamI2C(mIndex, w_len, w_buf, r_len, r_buf);
            }
            return status;
        }

        //绕开握手引脚，唤醒iic
        /// <summary>
        /// iic唤醒使能
        /// </summary>
        /// <param name="status">
        /// true:唤醒使能
        /// false:唤醒禁止
        /// </param>
        public static void wake_up_iic_set(bool status)
        {
            en_wake_up = status;
        }
        static int wake_up_iic()
        {
            if (!en_wake_up)
                return 0;

            // time_mark is refreshed on every call, so a wake-up is sent only after an idle gap.
            // Transfers every second never send one, while a 2 s pause does.
            if (Math.Abs(time_mark - Environment.TickCount) > 1500)   //先唤醒iic，1.5s至少执行一次
            {
                w_buf[0] = dev_addr;
                w_buf[1] = 0x00; //0x00=LINE_CTRL地址
                // Writes dev_addr and register 0x00, then reads one byte back into w_buf; that
                // byte and the status are ignored.
                PackIic(2, w_buf, 1, w_buf);                         //相当于连续启动时序
            }
            time_mark = Environment.TickCount;//更新时间戳
            return 0;
        }

        /// <summary>
        /// 打开设备初始化
        /// </summary>
        /// <returns>
        /// 系统初始化状态
        /// >=0:设备索引
        /// =-1：USB_DAP打开失败
        /// =-2：USBIOX.dll载入失败
        /// </returns>
        public static int open_init()
        {
            int iRet;

            try
            {
                // A missing USBIOX.dll throws DllNotFoundException on this first native call, and
                // that is mapped to -2.
                iRet = USBIO_OpenDevice(mIndex);
            }
            catch (DllNotFoundException)
            {
                iRet = -2;  //USBIOX.dll载入失败
            }

            if (iRet >= 0)
            {
                m_open = 1;
                USBIO_SetStream(mIndex, 0);
            }
            else
                m_open = 0;

            return iRet;
        }
        /// <summary>
        /// 关闭一次USB设备
        /// </summary>
        /// <returns>
        /// 无错误返回：0
        /// </returns>
        public static int exit_close()
        {
            int status = 0;
            // If the device was never opened, nothing is called and 0 is returned.
            if (1 == m_open)
                status = USBIO_CloseDevice(mIndex);
            return status;
        }
        /// <summary>
        /// 写入数据到寄存器
        /// </summary>
        /// <param name="addr">寄存器首地址, 0~255, 1B</param>
        /// <param name="len">待写入数据长度, 最长 254B</param>
        /// <param name="buf">数据首地址</param>
        /// <returns>
        /// 写入成功与否标志
        /// 0:OK
        /// 非0:NG
        /// </returns>
        public static int WriteRegister(byte addr, int len, byte[] buf)
        {
            if (0 == m_open)
                return -1;

            wake_up_iic();                //绕开握手引脚，唤醒iic

            w_buf[0] = dev_addr;            //iic_addr
            w_buf[1] = addr;                //实际寄存器地址

            // Data starts at offset 2, after the address and register bytes. For example, addr
            // 0x10 with len 3 sends a 5-byte frame.
            Array.Copy(buf, 0, w_buf, 2, len);
            return PackIic(len + 2, w_buf, 0, w_buf);
        }

        /// <summary>
        /// 读取寄存器
        /// </summary>
        /// <param name="addr">寄存器首地址, 0~255, 1B</param>
        /// <param name="len">欲读出数据长度, 最长 255B</param>
        /// <param name="buf">数据首地址</param>
        /// <returns>
        /// 读取成功与否标志
        /// 0:OK
        /// 非0:NG
        /// </returns>
        public static int ReadRegister(byte addr, int len, byte[] buf)
        {
            if (0 == m_open)
                return -1;

            wake_up_iic();                //绕开握手引脚，唤醒iic

            w_buf[0] = dev_addr;            //iic_addr
            w_buf[1] = addr;                //实际寄存器地址

            // Two bytes are written to select the register, then len bytes are read directly into
            // the caller's buf rather than into w_buf.
            return PackIic(2, w_buf, len, buf);
        }
        /// <summary>
        /// 调用自定义iic通信上位机函数实现
        /// </summary>
        /// <param name="w_len">写入数据长度</param>
        /// <param name="w_buf">写入数据</param>
        /// <param name="r_len">读取数据长度</param>
        /// <param name="r_buf">读取数据缓存</param>
        /// <returns>通信结果
        /// -1:识别到未打开设备
        /// 其他：USBIO_StreamI2C返回值
        /// </returns>
        public static int WriteThenRead(int w_len, byte[] w_buf,int r_len,byte[] r_buf)
        {
            if (0 == m_open)
                return -1;

            wake_up_iic();                //绕开握手引脚，唤醒iic

            // Nothing is prefixed here, so w_buf must already begin with the device address byte.
            return PackIic(w_len, w_buf, r_len, r_buf);
        }
    }
}
