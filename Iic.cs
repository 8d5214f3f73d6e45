/*
 * Drives an I2C bus through the USBIOX.dll native library on device index 0. The static
 * constructor reads the slave address and speed mode from Config.cfgs. Open_init must succeed
 * before any transfer, because it sets m_open and the stream mode; otherwise Wr, Rd and Rw return
 * -1. Every transfer goes through Wake_up_iic and then PackIic, and all of them share one static
 * 256-byte write buffer whose first byte is the slave address. A plug-in notification re-applies
 * the speed mode after the device returns.
 */
using System;
using System.Runtime.InteropServices;

namespace DALLAVIO
{
    public class Iic
    {
        [DllImport("USBIOX.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int USBIO_OpenDevice(int mIndex);
        [DllImport("USBIOX.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int USBIO_CloseDevice(int mIndex);
        [DllImport("USBIOX.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int USBIO_ResetDevice(int mIndex);
        [DllImport("USBIOX.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool USBIO_SetStream(int mIndex, int iMode);
        [DllImport("USBIOX.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int USBIO_StreamI2C(int mIndex, int w_len, byte[] w_buf, int r_len, byte[] r_buf);
        [DllImport("USBIOX.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool USBIO_SetDeviceNotify(int iIndex, byte[] iDeviceID, mPCH341_NOTIFY_ROUTINE iNotifyRoutine);

        /// <summary>
        /// Only device index 0 is ever opened, configured or closed.
        /// </summary>
        private static readonly int mIndex = 0;
        public const uint CH341_DEVICE_ARRIVAL = 3;
        public const uint CH341_DEVICE_REMOVE_PEND = 1;
        public const uint CH341_DEVICE_REMOVE = 0;
        public static byte dev_addr_backup = 0xA0;
        /// <summary>
        /// dev_addr is the byte placed first in every Wr, Rd and wake-up write; dev_addr_backup
        /// keeps a copy of the configured value.
        /// </summary>
        public static byte dev_addr = 0xA0;
        public static int m_open = 0;

        /// <summary>
        /// Shared by all transfers, so a register write can carry at most 254 data bytes with an
        /// 8-bit address or 253 with a 16-bit one before Array.Copy throws.
        /// </summary>
        static readonly byte[] w_buf = new byte[256];
        /// <summary>
        /// TickCount of the last transfer; it starts at 0, so the first transfer runs the wake-up
        /// write unless TickCount is within 1500 of zero.
        /// </summary>
        static int time_mark = 0;
        static bool en_wake_up = true;
        /// <summary>
        /// Stream mode passed to USBIO_SetStream; 0 unless HIGH_IIC_SPEED is configured as anything
        /// other than "0".
        /// </summary>
        static readonly int iic_mode =0;
        public delegate void mPCH341_NOTIFY_ROUTINE(UInt32 iEventStatus);                           //设备插拔事件
        /// <summary>
        /// Native code keeps calling the notify delegate after registration, so it is held here
        /// for the life of the program and never collected.
        /// </summary>
        static readonly mPCH341_NOTIFY_ROUTINE notify_routine = NOTIFY_ROUTINE;

        static Iic()
        {
            string cfg_value;
            cfg_value = Config.cfgs["I2C_ADDR"];
            // Exactly "0xA0" keeps the default; any other text has its 0x/0X prefix removed and is
            // parsed as hex, so "0x50" gives address 0x50 (80).
            if (cfg_value != "0xA0")
            {
                cfg_value = cfg_value.Replace("0x", "");
                cfg_value = cfg_value.Replace("0X", "");
                dev_addr = Convert.ToByte(cfg_value, 16);
                dev_addr_backup = dev_addr;
            }
            cfg_value = Config.cfgs["HIGH_IIC_SPEED"];
            if (cfg_value != "0")
            {
                iic_mode = 1;
            }
        }
        static int PackIic(int w_len, byte[] w_buf, int r_len, byte[] r_buf)
        {
            return USBIO_StreamI2C(mIndex, w_len, w_buf, r_len, r_buf);
        }
        public static void Wake_up_iic_set(bool status)
        {
            en_wake_up = status;
        }
        /// <summary>
        /// When enabled and more than 1500 ms have passed since the previous transfer, sends the
        /// address and a 0x00 byte and reads one byte back into w_buf before the real transfer. The
        /// timestamp is refreshed on every call, so back-to-back transfers skip it.
        /// </summary>
        static int Wake_up_iic()
        {
            if (!en_wake_up)
            {
                return 0;
            }
            if (Math.Abs(time_mark - Environment.TickCount) > 1500)
            {
                w_buf[0] = dev_addr;
                w_buf[1] = 0x00;
                PackIic(2, w_buf, 1, w_buf);
            }
            time_mark = Environment.TickCount;
            return 0;
        }
        /// <summary>
        /// Switches the stream to mode 1; Iic_Return_Init_Speed restores the configured mode.
        /// </summary>
        public static void IIC_Enter_High_Speed()
        {
            USBIO_SetStream(mIndex, 1);
        }

        public static void Iic_Return_Init_Speed()
        {
            USBIO_SetStream(mIndex, iic_mode);
        }
        /// <summary>
        /// Only the arrival event (3) is handled; it re-applies the configured speed to the
        /// re-attached device.
        /// </summary>
        public static void NOTIFY_ROUTINE(UInt32 iEventStatus)
        {
            if (CH341_DEVICE_ARRIVAL == iEventStatus)
            {
                USBIO_SetStream(mIndex, iic_mode);
            }
        }
        public static int Open_init()
        {
            int ret;
            try
            {
                ret = USBIO_OpenDevice(mIndex);
                USBIO_SetDeviceNotify(mIndex, new byte[1], notify_routine);//Use to solve no output problem when plug-in/out without APP exit.
            }
            catch (DllNotFoundException)
            {
                // A missing USBIOX.dll is reported as -2 instead of an exception, and m_open stays
                // 0.
                ret = -2;
            }

            if (ret >= 0)
            {
                m_open = 1;
                USBIO_SetStream(mIndex, iic_mode);                          //iic speed: normal(0xC2) high(0xC3)
            }
            else
            {
                m_open = 0;
            }
            return ret;
        }
        /// <summary>
        /// The native close is called only if Open_init had succeeded; otherwise 0 is returned.
        /// </summary>
        public static int Exit_close()
        {
            int ret = 0;
            if (1 == m_open)
            {
                ret = USBIO_CloseDevice(mIndex);
            }
            return ret;
        }
        /// <summary>
        /// Frames a write as address byte, 8-bit register, then len bytes copied from buf; e.g. len
        /// 3 sends 5 bytes. Returns the native call's result.
        /// </summary>
        public static int Wr(byte addr, int len, byte[] buf)
        {
            if (m_open == 0)
            {
                return -1;
            }
			
            Wake_up_iic();
			
            w_buf[0] = dev_addr;
            w_buf[1] = addr;
            Array.Copy(buf, 0, w_buf, 2, len);
            return PackIic(len + 2, w_buf, 0, w_buf);
        }
        public static int Wr(UInt16 addr, int len, byte[] buf)
        {
            if (m_open == 0)
            {
                return -1;
            }
            Wake_up_iic();
            w_buf[0] = dev_addr;
            // A 16-bit register is sent high byte first, so 0x1234 becomes 0x12 then 0x34.
            w_buf[1] = (byte)(addr >> 8);
            w_buf[2] = (byte)(addr & 0xff);
            Array.Copy(buf, 0, w_buf, 3, len);
            return PackIic(len + 3, w_buf, 0, w_buf);
        }
        /// <summary>
        /// Writes address and register, then reads len bytes straight into the caller's buf.
        /// </summary>
        public static int Rd(byte addr, int len, byte[] buf)
        {
            if (m_open == 0)
            {
                return -1;
            }
            Wake_up_iic();
            w_buf[0] = dev_addr;
            w_buf[1] = addr;
            return PackIic(2, w_buf, len, buf);
        }
        public static int Rd(UInt16 addr, int len, byte[] buf)
        {
            if (m_open == 0)
            {
                return -1;
            }
            Wake_up_iic();
            w_buf[0] = dev_addr;
            w_buf[1] = (byte)(addr>>8);
            w_buf[2] = (byte)(addr&0xff);
            return PackIic(3, w_buf, len, buf);
        }
        /// <summary>
        /// Passes the caller's buffers unchanged, so the caller must put the slave address in
        /// w_buf[0] itself.
        /// </summary>
        public static int Rw(int w_len, byte[] w_buf, int r_len, byte[] r_buf)
        {
            if (m_open == 0)
            {
                return -1;
            }
            Wake_up_iic();
            return PackIic(w_len, w_buf, r_len, r_buf);
        }
    }
}
