using System;
using System.Runtime.InteropServices;

namespace DALLAVIO
{
    /// <summary>
    /// IO lines D0 to D5 and SPI of the same adapter as Iic, at device index 0.
    /// </summary>
    public class IoFunc
    {
        [DllImport("USBIOX.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool USBIO_Set_D5_D0(int iIndex, int iSetDirOut, int iSetDataOut);
        [DllImport("USBIOX.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool USBIO_StreamSPI4(int iIndex, int iChipSelect, int iLength, byte[] ioBuffer);

        private static readonly int mIndex = 0;
        /// <summary>
        /// Last level sent on each line, so setting one line keeps the others.
        /// </summary>
        static int io_data = 0;

        public enum Io
        {
            VBAT,
        }

        public static int Io_set(byte io, byte level)
        {
            if (Iic.m_open == 0)
            {
                return -1;
            }
            if (level != 0)
            {
                io_data |= 1 << io;
            }
            else
            {
                io_data &= ~(1 << io);
            }
            // 0x3F: all six lines are outputs.
            return USBIO_Set_D5_D0(mIndex, 0x3F, io_data) ? 1 : 0;
        }
        /// <summary>
        /// Chip select 0: the caller drives the chip select line itself. The adapter overwrites
        /// the buffer with the bytes read, so a copy is sent and buf keeps what was written.
        /// </summary>
        public static int Spi_wr(int len, byte[] buf)
        {
            if (Iic.m_open == 0)
            {
                return -1;
            }
            byte[] tmp = new byte[len];
            Array.Copy(buf, tmp, len);
            return USBIO_StreamSPI4(mIndex, 0, len, tmp) ? 1 : 0;
        }
        public static int Spi_rd(int len, byte[] buf)
        {
            if (Iic.m_open == 0)
            {
                return -1;
            }
            // Zeros are clocked out; the bytes read replace them.
            Array.Clear(buf, 0, len);
            return USBIO_StreamSPI4(mIndex, 0, len, buf) ? 1 : 0;
        }
    }
}
