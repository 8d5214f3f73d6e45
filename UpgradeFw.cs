/*
 * Loads a firmware image from a .bin or .nfw file into a static buffer, writes it through Iic
 * calls, then verifies it by reading it back. UpgradeFirmware fixes the order: load, disable
 * wake-up, pulse VBAT, erase, write in 128-byte rows, read back in 256-byte pages, pulse VBAT
 * again and re-enable wake-up. LoadFile sets FwArray and FwLen, and WriteFw and ReadFw depend on
 * them, so loading must come first. A load failure returns before any hardware call is made.
 */
using System;
using System.Linq;
using System.IO;

namespace DALLAVIO
{
    class UpgradeFw
    {
        public enum EmErrType
        {
            work_ok = 0,
            file_formate_err,
            file_open_err,
            read_back_cmp_err
        }

        const int ReadBufLen = 256;              //读取的数据缓存大小,FW_READ指令使用
        const int WriteBufLen = 128;             //芯片FLASH行大小

        /// <summary>
        /// Shared by LoadFile, WriteFw and ReadFw. FwLen counts the valid bytes, and each
        /// successful load overwrites both.
        /// </summary>
        static byte[] FwArray = new byte[50000]; //限定50K
        static int FwLen = 0;
        public static EmErrType UpgradeFirmware(string file)
        {
            EmErrType ret = LoadFile(file);
            if (EmErrType.work_ok != ret)
                return ret;

            // Wake-up stays off for the whole sequence. It is turned back on even when the
            // read-back compare fails, because ret is only returned after the second VBAT pulse.
            Iic.Wake_up_iic_set(false);
            VbatPowerOff(200);
            misc.delay_ms(50);
            EraseChipCmd();
            misc.delay_ms(2000);
            WriteFw();
            misc.delay_ms(200);
            ret = ReadFw();
            VbatPowerOff(200);
            Iic.Wake_up_iic_set(true);

            return ret;
        }

        /// <summary>
        /// Takes up to three characters after the last dot, so a shorter extension is a format
        /// error; an "nfw" file has a 256-byte header that is skipped.
        /// </summary>
        static EmErrType LoadFile(string file)
        {
            FileStream fStream;
            BinaryReader r;
            int dot = file.LastIndexOf('.') + 1;
            string format = file.Substring(dot, Math.Min(3, file.Length - dot));
            if ((format != "bin")&&(format != "nfw"))
                return EmErrType.file_formate_err;

            try
            {
                // Only an IOException while opening maps to file_open_err; any other exception
                // passes to the caller.
                fStream = new FileStream(file, FileMode.Open);
                r = new BinaryReader(fStream);
            }
            catch (IOException)
            {
                return EmErrType.file_open_err;
            }

            byte[] tmp;
            try
            {
                // The whole file is read in one call. The finally block closes the reader and the
                // stream even if the read throws, and that exception is not caught here.
                tmp = r.ReadBytes((int)fStream.Length);
            }
            finally
            {
                r.Close();
                fStream.Close();
            }
            if (format == "nfw")
            {
                if (tmp.Length < ReadBufLen || tmp.Length - ReadBufLen > FwArray.Length)
                    return EmErrType.file_formate_err;
                Array.Copy(tmp, ReadBufLen, FwArray, 0, tmp.Length - ReadBufLen);
                FwLen = tmp.Length - ReadBufLen;
            }
            else
            {
                //检查工作：FW长度为WriteBuflen整数倍。
                int p = WriteBufLen - tmp.Length % WriteBufLen;
                // The firmware padded to whole rows must fit the 50K limit.
                if (tmp.Length + p > FwArray.Length)
                    return EmErrType.file_formate_err;
                Array.Copy(tmp, 0, FwArray, 0, tmp.Length);
                FwLen = tmp.Length;
                // A 300-byte file gives p = 128 - 300 % 128 = 84, so 84 bytes of 0xFF follow the
                // data and FwLen becomes 384, which is three whole rows.
                for (int i = 0; i < p; i++)
                {
                    FwArray[FwLen + i] = 0xFF;
                }
                FwLen += p;
            }

            return EmErrType.work_ok;
        }
        static void VbatPowerOff(int ms)
        {
            // Sets the VBAT output to 0x01, holds it for ms milliseconds, then sets it back to
            // 0x00.
            IoFunc.Io_set((byte)IoFunc.Io.VBAT, 0x01);
            misc.delay_ms(ms);
            IoFunc.Io_set((byte)IoFunc.Io.VBAT, 0x00);
        }
        static void DirectReadCmd()
        {
            byte[] cmd = { 0x7C, 0xA7, 0x0, 0x00, 0x59 };
            Iic.Wr(0xF1, 5, cmd);
            misc.delay_ms(10);
        }
        static void EraseChipCmd()
        {
            byte[] cmd = { 0x00, 0xAA, 0x55, 0xA5, 0x5A }; //此处写0x00起始地址无效
            Iic.Wr(0x00, 5, cmd);
            misc.delay_ms(10);
        }

        /// <summary>
        /// Sends the device address and then the two address bytes in the order given, and reads
        /// 256 bytes into a new array.
        /// </summary>
        static byte[] ReadPage(byte[] pg)   //封装iic读取方式
        {
            byte[] ret = new byte[ReadBufLen];
            byte[] cmd = new byte[3]; //iic addr + pg addr

            cmd[0] = Iic.dev_addr;
            cmd[1] = pg[0];
            cmd[2] = pg[1];
            Iic.Rw(3, cmd, ReadBufLen, ret);
            return ret;
        }
        static void WriteFw()
        {
            UInt16 to_write = 0;

            byte[] cmd = new byte[WriteBufLen + 3]; //iic addr + 2addr
            while (to_write < FwLen)
            {
                cmd[0] = Iic.dev_addr;
                // The row address goes high byte first: to_write = 384 gives 0x01, 0x80. FwLen is
                // at most 50000, so the UInt16 counter cannot overflow.
                cmd[1] = (byte)(to_write >> 8);
                cmd[2] = (byte)(to_write & 0xFF);
                Array.Copy(FwArray, to_write, cmd, 3, WriteBufLen);  //Page write 为128B为单元覆盖

                // This is a write-only transfer: the read length is 0, and cmd also stands in as
                // the unused read buffer. A 30 ms wait follows each row.
                Iic.Rw(WriteBufLen + 3, cmd, 0, cmd);
                to_write += WriteBufLen;
                misc.delay_ms(30);
            }
        }
        static EmErrType ReadFw()
        {
            UInt16 to_read = 0;
            byte[] r_buf = new byte[ReadBufLen];
            byte[] addr = new byte[2];

            while (to_read < FwLen)
            {
                addr[0] = (byte)(to_read >> 8);
                addr[1] = (byte)(to_read & 0xFF);

                byte[] tmp = ReadPage(addr);

                // On a last page shorter than 256 bytes, the expected data is padded with 0xFF.
                // With FwLen = 384, the page at 256 compares 128 firmware bytes followed by 128
                // bytes of 0xFF.
                if (to_read + ReadBufLen > FwLen)
                {
                    Array.Copy(FwArray, to_read, r_buf,  0, FwLen - to_read);
                    for (int i = FwLen - to_read; i < ReadBufLen; i++)
                        r_buf[i] = 0xFF;
                }
                else
                    Array.Copy(FwArray,to_read,r_buf,0,ReadBufLen);

                // Stops at the first page that differs; later pages are not read.
                if (Enumerable.SequenceEqual(tmp,r_buf) == false)
                {
                    return EmErrType.read_back_cmp_err;
                }

                to_read += ReadBufLen;
                misc.delay_ms(10);
            }
            return EmErrType.work_ok;
        }
    }
}
