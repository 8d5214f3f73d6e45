/*
 * Drives a capacitive-sensing converter over the shared Iic bus. Wr_reg and Rd_reg convert 16-bit
 * register words to and from big-endian byte pairs. They point Iic.dev_addr at IIC_ADDR for a
 * single transfer, then restore Iic.dev_addr_backup, so other code on the bus keeps its own
 * device. WriteToAD7147 and ReadFromAD7147 move a slice of a caller's array, chosen by offset,
 * through those two. The Config routines program the twelve stage connection blocks, then power,
 * ambient compensation, interrupt enables and calibration, keeping the values in the shared
 * AD7147Registers mirror. ServiceAD7147Isr then reads status and either forces recalibration or
 * refreshes the shared Adc_val results.
 */
using System;

namespace DALLAVIO
{
    /// <summary>
    /// All state is static, so every caller shares one device address, one register mirror and one
    /// result array.
    /// </summary>
    class Ad7147
    {
        /// <summary>
        /// Sizes Adc_val, so the ISR reads only the first eight result registers, ADCRESULT_S0 to
        /// ADCRESULT_S7; a larger value reads further along the consecutive result addresses.
        /// </summary>
        const int ADC_CH_NUM = 8;

        /// <summary>
        /// Sets the low twelve bits, the same mask ServiceAD7147Isr applies to the limit status
        /// words; ConfigAD7147_0 writes it to both the low and high interrupt enable registers.
        /// </summary>
        const ushort POWER_UP_INTERRUPT = 0x0FFF;

        /// <summary>
        /// These are 16-bit word addresses passed unchanged to Iic; those from 0x000 to 0x017 also
        /// serve as indexes into the 24-entry AD7147Registers, so only they can be mirrored there.
        /// </summary>
        const ushort PWR_CONTROL = 0x000;
        const ushort STAGE_CAL_EN = 0x001;
        const ushort AMB_COMP_CTRL0 = 0x002;
        const ushort AMB_COMP_CTRL1 = 0x003;
        const ushort AMB_COMP_CTRL2 = 0x004;
        const ushort STAGE_LOW_INT_EN = 0x005;
        const ushort STAGE_HIGH_INT_EN = 0x006;
        const ushort STAGE_COMPLETE_INT_EN = 0x007;
        const ushort STAGE_LOW_LIMIT_INT = 0x008;
        const ushort STAGE_HIGH_LIMIT_INT = 0x009;
        const ushort STAGE_COMPLETE_LIMIT_INT = 0x00A;
        /// <summary>
        /// The result registers are consecutive, which lets one read of n words fetch results S0
        /// onward in order.
        /// </summary>
        const ushort ADCRESULT_S0 = 0x00B;
        const ushort ADCRESULT_S1 = 0x00C;
        const ushort ADCRESULT_S2 = 0x00D;
        const ushort ADCRESULT_S3 = 0x00E;
        const ushort ADCRESULT_S4 = 0x00F;
        const ushort ADCRESULT_S5 = 0x010;
        const ushort ADCRESULT_S6 = 0x011;
        const ushort ADCRESULT_S7 = 0x012;
        const ushort ADCRESULT_S8 = 0x013;
        const ushort ADCRESULT_S9 = 0x014;
        const ushort ADCRESULT_S10 = 0x015;
        const ushort ADCRESULT_S11 = 0x016;
        const ushort DEVID = 0x017;
        const ushort THRES_STAT_REG0 = 0x040;
        const ushort THRES_STAT_REG1 = 0x041;
        const ushort PROX_STAT_REG = 0x042;

        /// <summary>
        /// Each connection block starts 8 words after the previous one, matching the 8-word writes
        /// in the Config routines.
        /// </summary>
        const ushort STAGE0_CONNECTION = 0x080;
        const ushort STAGE1_CONNECTION = 0x088;
        const ushort STAGE2_CONNECTION = 0x090;
        const ushort STAGE3_CONNECTION = 0x098;
        const ushort STAGE4_CONNECTION = 0x0A0;
        const ushort STAGE5_CONNECTION = 0x0A8;
        const ushort STAGE6_CONNECTION = 0x0B0;
        const ushort STAGE7_CONNECTION = 0x0B8;
        const ushort STAGE8_CONNECTION = 0x0C0;
        const ushort STAGE9_CONNECTION = 0x0C8;
        const ushort STAGE10_CONNECTION = 0x0D0;
        const ushort STAGE11_CONNECTION = 0x0D8;

        /// <summary>
        /// Per-stage data blocks start 0x24 words apart, from 0x0E0 for stage 0 to 0x26C for stage
        /// 11.
        /// </summary>
        const ushort STAGE0 = 0x0E0;
        const ushort STAGE0_AMBIENT = 0x0F1;
        const ushort STAGE0_MAX_AVG = 0x0F9;
        const ushort STAGE0_UPP_THRES = 0x0FA;
        const ushort STAGE0_MIN_AVG = 0x100;
        const ushort STAGE0_LWR_THRES = 0x101;

        const ushort STAGE1 = 0x104;
        const ushort STAGE1_AMBIENT = 0x115;
        const ushort STAGE1_MAX_AVG = 0x11D;
        const ushort STAGE1_UPP_THRES = 0x11E;
        const ushort STAGE1_MIN_AVG = 0x124;
        const ushort STAGE1_LWR_THRES = 0x125;

        const ushort STAGE2 = 0x128;
        const ushort STAGE2_AMBIENT = 0x139;
        const ushort STAGE2_MAX_AVG = 0x141;
        const ushort STAGE2_UPP_THRES = 0x142;
        const ushort STAGE2_MIN_AVG = 0x148;
        const ushort STAGE2_LWR_THRES = 0x149;

        const ushort STAGE3 = 0x14C;
        const ushort STAGE3_AMBIENT = 0x15D;
        const ushort STAGE3_MAX_AVG = 0x165;
        const ushort STAGE3_UPP_THRES = 0x166;
        const ushort STAGE3_MIN_AVG = 0x16C;
        const ushort STAGE3_LWR_THRES = 0x16D;

        const ushort STAGE4 = 0x170;
        const ushort STAGE4_AMBIENT = 0x181;
        const ushort STAGE4_MAX_AVG = 0x189;
        const ushort STAGE4_UPP_THRES = 0x18A;
        const ushort STAGE4_MIN_AVG = 0x190;
        const ushort STAGE4_LWR_THRES = 0x191;

        const ushort STAGE5 = 0x194;
        const ushort STAGE5_AMBIENT = 0x1A5;
        const ushort STAGE5_MAX_AVG = 0x1AD;
        const ushort STAGE5_UPP_THRES = 0x1AE;
        const ushort STAGE5_MIN_AVG = 0x1B4;
        const ushort STAGE5_LWR_THRES = 0x1B5;

        const ushort STAGE6 = 0x1B8;
        const ushort STAGE6_AMBIENT = 0x1C9;
        const ushort STAGE6_MAX_AVG = 0x1D1;
        const ushort STAGE6_UPP_THRES = 0x1D2;
        const ushort STAGE6_MIN_AVG = 0x1D8;
        const ushort STAGE6_LWR_THRES = 0x1D9;

        const ushort STAGE7 = 0x1DC;
        const ushort STAGE7_AMBIENT = 0x1ED;
        const ushort STAGE7_MAX_AVG = 0x1F5;
        const ushort STAGE7_UPP_THRES = 0x1F6;
        const ushort STAGE7_MIN_AVG = 0x1FC;
        const ushort STAGE7_LWR_THRES = 0x1FD;

        const ushort STAGE8 = 0x200;
        const ushort STAGE8_AMBIENT = 0x211;
        const ushort STAGE8_MAX_AVG = 0x219;
        const ushort STAGE8_UPP_THRES = 0x21A;
        const ushort STAGE8_MIN_AVG = 0x220;
        const ushort STAGE8_LWR_THRES = 0x221;

        const ushort STAGE9 = 0x224;
        const ushort STAGE9_AMBIENT = 0x234;
        const ushort STAGE9_MAX_AVG = 0x23D;
        const ushort STAGE9_UPP_THRES = 0x23E;
        const ushort STAGE9_MIN_AVG = 0x244;
        const ushort STAGE9_LWR_THRES = 0x245;

        const ushort STAGE10 = 0x248;
        const ushort STAGE10_AMBIENT = 0x259;
        const ushort STAGE10_MAX_AVG = 0x261;
        const ushort STAGE10_UPP_THRES = 0x262;
        const ushort STAGE10_MIN_AVG = 0x268;
        const ushort STAGE10_LWR_THRES = 0x269;

        const ushort STAGE11 = 0x26C;
        const ushort STAGE11_AMBIENT = 0x27D;
        const ushort STAGE11_MAX_AVG = 0x285;
        const ushort STAGE11_UPP_THRES = 0x286;
        const ushort STAGE11_MIN_AVG = 0x28C;
        const ushort STAGE11_LWR_THRES = 0x28D;

        /// <summary>
        /// Used by every transfer in this class; 0x58 is 01011000, the FLOATING row in the table
        /// below.
        /// </summary>
        public static byte IIC_ADDR = 0X58;//AD7147 默认地址

        /// <summary>
        /// Changes the address for all later transfers made by this class; it touches no bus and
        /// returns 0 whatever the argument.
        /// </summary>
        public static int Set_iic_addr(byte addr)
        {
            IIC_ADDR = addr;
            return 0;
        }
        //ADDI引脚配置下的TOUCH DETECT设备地址
        //     LOW         00101100
        //     FLOATING    01011000
        //     VDRIVE      11100000


        public static int Wr_reg(
            ushort regs, 
            int len, 
            ushort [] buf )
        {
            // Packs each word high byte first, so 0x1FFF goes out as 0x1F then 0xFF; buf must hold
            // at least len words, and the return value is whatever Iic.Wr returned.
            int i;
            int r = 0;
            byte[] buffer = new byte [ len * 2 ];
            for ( i = 0 ; i < len ; i ++ )
            {
                buffer[2 * i] = (byte)(buf[i] >> 8);
                buffer[2 * i + 1] = (byte)buf[i];
            }
            // The byte count is len * 2; the register address is passed as the 16-bit value
            // unchanged.
            // Sent to the AD7147 at IIC_ADDR, then Iic is pointed back at the controller.
            Iic.dev_addr = IIC_ADDR;
            r = Iic.Wr(
                regs, 
                len * 2,
                buffer );
            // Restoring the backup address right after the write leaves Iic aimed at its usual
            // device for code such as F61Reg, which never sets the address itself.
            Iic.dev_addr = Iic.dev_addr_backup;
            return r;
        }

        public static int Rd_reg(
            ushort regs, 
            int len, 
            ushort[] buf )
        {
            int i;
            int r = 0;
            // The fixed 256-byte scratch buffer holds 128 words, so len must be at most 128 for
            // the unpacking loop to stay inside it.
            byte[] buffer = new byte[ 256 ];
            Iic.dev_addr = IIC_ADDR;
            r = Iic.Rd(
                regs,
                len * 2,
                buffer );
            Iic.dev_addr = Iic.dev_addr_backup;
            for ( i = 0 ; i < len ; i ++ )
            {
                // Bytes are joined high first: 0x12 then 0x34 gives 0x1234. The words are unpacked
                // whatever Iic.Rd returned, so only the return value tells a caller whether buf
                // holds fresh data.
                buf[i] = 
                    (ushort)(
                        ( buffer[2 * i] * 256 ) +
                            buffer[2 * i + 1] );
            }
            return r;
        }

        /// <summary>
        /// Holds the last accepted conversion results; ServiceAD7147Isr returns this same array
        /// each time, so a kept reference sees later updates.
        /// </summary>
        static ushort[] Adc_val = new ushort[ ADC_CH_NUM ];


        /// <summary>
        /// Copies NumberOfRegisters words from DataBuffer[OffsetInBuffer] into a fresh array and
        /// writes them to consecutive registers from RegisterAddress; the count is a Byte, so at
        /// most 255. For example, (AMB_COMP_CTRL0, 6, AD7147Registers, AMB_COMP_CTRL0) sends mirror
        /// entries 2 to 7 to registers 0x002 to 0x007.
        /// </summary>
        public static void WriteToAD7147(
            ushort RegisterAddress,
            Byte NumberOfRegisters,
            ushort[] DataBuffer,
            ushort OffsetInBuffer)
        {
            ushort [] pb = 
                new ushort[ NumberOfRegisters ];

            Array.Copy(
                DataBuffer,
                OffsetInBuffer,
                pb,
                0,
                NumberOfRegisters);
            Wr_reg(
                RegisterAddress,
                NumberOfRegisters,
                pb);
        }



        /// <summary>
        /// The reverse of WriteToAD7147: reads consecutive words into a fresh array, then copies
        /// them into DataBuffer from OffsetInBuffer. Passing a register address as the offset into
        /// AD7147Registers keeps each mirrored register at the index equal to its address.
        /// </summary>
        public static void ReadFromAD7147(
            ushort RegisterAddress,
            Byte NumberOfRegisters,
            ushort[] DataBuffer,
            ushort OffsetInBuffer)
        {
            ushort [] pb = 
                new ushort[ NumberOfRegisters ];
            Rd_reg(
                RegisterAddress,
                NumberOfRegisters,
                pb);
            Array.Copy(
                pb,
                0,
                DataBuffer,
                OffsetInBuffer,
                NumberOfRegisters);
        }



        /// <summary>
        /// Mirror of the low registers indexed by address, such as PWR_CONTROL at 0 and
        /// STAGE_LOW_LIMIT_INT at 8. The Config routines, the ISR and ForceCalibration all read and
        /// write it.
        /// </summary>
        static ushort[]
            AD7147Registers = new ushort[ 24 ];


        /// <summary>
        /// Order: the twelve stage connection blocks first, then PWR_CONTROL, a two-word status
        /// read, ambient control plus interrupt enables in one six-word write, STAGE_CAL_EN, and
        /// finally the 0x4000 bit in AMB_COMP_CTRL0.
        /// </summary>
        public static void ConfigAD7147_0()
        {
            ushort[] RegArray = 
                new ushort[8];
            ushort[] ChipID =
                new ushort[2];

            ReadFromAD7147(
                DEVID,
                1,
                ChipID,
                0);
            // RegArray is reused for every stage, and all eight words are rewritten before each
            // write, so nothing carries over from the previous stage; in each block words 4 and 5
            // match, as do words 6 and 7.
            RegArray[0] = 0xFFFE;
            RegArray[1] = 0x1FFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x01F4;
            RegArray[5] = 0x01F4;
            RegArray[6] = 0x0258;
            RegArray[7] = 0x0258;
            // Eight words fill the block from 0x080 to 0x087; the next block begins at 0x088.
            WriteToAD7147(STAGE0_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFB;
            RegArray[1] = 0x1FFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0320;
            RegArray[5] = 0x0320;
            RegArray[6] = 0x03B6;
            RegArray[7] = 0x03B6;
            WriteToAD7147(STAGE1_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFEF;
            RegArray[1] = 0x1FFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x04B0;
            RegArray[5] = 0x04B0;
            RegArray[6] = 0x0578;
            RegArray[7] = 0x0578;
            WriteToAD7147(STAGE2_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFBF;
            RegArray[1] = 0x1FFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0708;
            RegArray[5] = 0x0708;
            RegArray[6] = 0x07D0;
            RegArray[7] = 0x07D0;
            WriteToAD7147(STAGE3_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFEFF;
            RegArray[1] = 0x1FFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x09C4;
            RegArray[5] = 0x09C4;
            RegArray[6] = 0x0A8C;
            RegArray[7] = 0x0A8C;
            WriteToAD7147(STAGE4_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFBFF;
            RegArray[1] = 0x1FFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0BB8;
            RegArray[5] = 0x0BB8;
            RegArray[6] = 0x0D16;
            RegArray[7] = 0x0D16;
            WriteToAD7147(STAGE5_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xEFFF;
            RegArray[1] = 0x1FFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x01F4;
            RegArray[5] = 0x01F4;
            RegArray[6] = 0x028A;
            RegArray[7] = 0x028A;
            WriteToAD7147(STAGE6_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x1FFE;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x03E8;
            RegArray[5] = 0x03E8;
            RegArray[6] = 0x047E;
            RegArray[7] = 0x047E;
            WriteToAD7147(STAGE7_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x1FFB;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0640;
            RegArray[5] = 0x0640;
            RegArray[6] = 0x0708;
            RegArray[7] = 0x0708;
            WriteToAD7147(STAGE8_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x1FEF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0898;
            RegArray[5] = 0x0898;
            RegArray[6] = 0x0960;
            RegArray[7] = 0x0960;
            WriteToAD7147(STAGE9_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x1FBF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0C80;
            RegArray[5] = 0x0C80;
            RegArray[6] = 0x0D48;
            RegArray[7] = 0x0D48;
            WriteToAD7147(STAGE10_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x1EFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x1068;
            RegArray[5] = 0x1068;
            RegArray[6] = 0x1130;
            RegArray[7] = 0x1130;
            WriteToAD7147(STAGE11_CONNECTION, 8, RegArray, 0);
            // Set in the mirror first because WriteToAD7147 takes its data from AD7147Registers at
            // the index equal to the address, here 0.
            AD7147Registers[PWR_CONTROL] = 0x0B2;
            WriteToAD7147(PWR_CONTROL, 1, AD7147Registers, PWR_CONTROL);
            // Pulls STAGE_LOW_LIMIT_INT and STAGE_HIGH_LIMIT_INT, registers 0x008 and 0x009, into
            // mirror entries 8 and 9.
            ReadFromAD7147(
                STAGE_LOW_LIMIT_INT,
                2,
                AD7147Registers,
                STAGE_LOW_LIMIT_INT);
            // These six values sit in mirror entries 2 to 7, in the same order as registers 0x002
            // to 0x007, so the single write below sends them in address order.
            AD7147Registers[AMB_COMP_CTRL0] = 0x3230;
            AD7147Registers[AMB_COMP_CTRL1] = 0x0819;
            AD7147Registers[AMB_COMP_CTRL2] = 0x0832;
            AD7147Registers[STAGE_LOW_INT_EN] = POWER_UP_INTERRUPT;
            AD7147Registers[STAGE_HIGH_INT_EN] = POWER_UP_INTERRUPT;
            AD7147Registers[STAGE_COMPLETE_INT_EN] = 0x0000;
            WriteToAD7147(
                AMB_COMP_CTRL0,
                6,
                AD7147Registers,
                AMB_COMP_CTRL0);
            // 0x0FFF sets the low twelve bits of STAGE_CAL_EN.
            AD7147Registers[STAGE_CAL_EN] = 0x0FFF;
            WriteToAD7147(
                STAGE_CAL_EN,
                1,
                AD7147Registers,
                STAGE_CAL_EN);
            // Relies on the mirror still holding 0x3230 from above, so register 0x002 is written
            // as 0x7230; ForceCalibration sets the same bit.
            AD7147Registers[AMB_COMP_CTRL0] |= 0x4000;
            WriteToAD7147(
                AMB_COMP_CTRL0,
                1,
                AD7147Registers,
                AMB_COMP_CTRL0);
            // Read the interrupt status registers to ensure no
            // interrupt conditions are present.
            ReadFromAD7147(
                STAGE_LOW_LIMIT_INT,
                2,
                AD7147Registers,
                STAGE_LOW_LIMIT_INT);
        }

        /// <summary>
        /// Same sequence as ConfigAD7147_0 with different stage words. Here the low and high
        /// interrupt enables are cleared, STAGE_CAL_EN gets only its low eight bits (0x00FF), and
        /// each status read covers three words through STAGE_COMPLETE_LIMIT_INT. No 0x4000 bit is
        /// written at the end.
        /// </summary>
        public static void ConfigAD7147()
        {
            ushort[] RegArray = new ushort[8];
            ushort[] ChipID = new ushort[2];
            ReadFromAD7147(DEVID, 1, ChipID, 0);
            // In this variant words 4 to 7 are equal within each stage: 0x0640 for stages 0 and 7,
            // 0x0672 for stages 1 to 6, and 0x1388 for stages 8 to 11.
            RegArray[0] = 0xFBFF;
            RegArray[1] = 0x1FFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0640;
            RegArray[5] = 0x0640;
            RegArray[6] = 0x0640;
            RegArray[7] = 0x0640;
            WriteToAD7147(STAGE0_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xEFFF;
            RegArray[1] = 0x1FFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0672;
            RegArray[5] = 0x0672;
            RegArray[6] = 0x0672;
            RegArray[7] = 0x0672;
            WriteToAD7147(STAGE1_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x1FFE;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0672;
            RegArray[5] = 0x0672;
            RegArray[6] = 0x0672;
            RegArray[7] = 0x0672;
            WriteToAD7147(STAGE2_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x1FFB;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0672;
            RegArray[5] = 0x0672;
            RegArray[6] = 0x0672;
            RegArray[7] = 0x0672;
            WriteToAD7147(STAGE3_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x1FEF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0672;
            RegArray[5] = 0x0672;
            RegArray[6] = 0x0672;
            RegArray[7] = 0x0672;
            WriteToAD7147(STAGE4_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x1FBF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0672;
            RegArray[5] = 0x0672;
            RegArray[6] = 0x0672;
            RegArray[7] = 0x0672;
            WriteToAD7147(STAGE5_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x1EFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0672;
            RegArray[5] = 0x0672;
            RegArray[6] = 0x0672;
            RegArray[7] = 0x0672;
            WriteToAD7147(STAGE6_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x1BFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x0640;
            RegArray[5] = 0x0640;
            RegArray[6] = 0x0640;
            RegArray[7] = 0x0640;
            WriteToAD7147(STAGE7_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x3FFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x1388;
            RegArray[5] = 0x1388;
            RegArray[6] = 0x1388;
            RegArray[7] = 0x1388;
            WriteToAD7147(STAGE8_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x3FFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x1388;
            RegArray[5] = 0x1388;
            RegArray[6] = 0x1388;
            RegArray[7] = 0x1388;
            WriteToAD7147(STAGE9_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x3FFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x1388;
            RegArray[5] = 0x1388;
            RegArray[6] = 0x1388;
            RegArray[7] = 0x1388;
            WriteToAD7147(STAGE10_CONNECTION, 8, RegArray, 0);
            RegArray[0] = 0xFFFF;
            RegArray[1] = 0x3FFF;
            RegArray[2] = 0x0000;
            RegArray[3] = 0x2626;
            RegArray[4] = 0x1388;
            RegArray[5] = 0x1388;
            RegArray[6] = 0x1388;
            RegArray[7] = 0x1388;
            WriteToAD7147(STAGE11_CONNECTION, 8, RegArray, 0);
            AD7147Registers[PWR_CONTROL] = 0x02B0;
            WriteToAD7147(PWR_CONTROL, 1, AD7147Registers, PWR_CONTROL);
            // Mirror entries 8, 9 and 10 receive the low-limit, high-limit and complete status
            // registers.
            ReadFromAD7147(
                STAGE_LOW_LIMIT_INT,
                3,
                AD7147Registers,
                STAGE_LOW_LIMIT_INT);
            // Differs from ConfigAD7147_0's 0x3230; the other two ambient words match.
            AD7147Registers[AMB_COMP_CTRL0] = 0x3233;
            AD7147Registers[AMB_COMP_CTRL1] = 0x0819;
            AD7147Registers[AMB_COMP_CTRL2] = 0x0832;
            AD7147Registers[STAGE_LOW_INT_EN] = 0x0000;
            AD7147Registers[STAGE_HIGH_INT_EN] = 0x0000;
            AD7147Registers[STAGE_COMPLETE_INT_EN] = 0x0000;
            WriteToAD7147(
                AMB_COMP_CTRL0,
                6,
                AD7147Registers,
                AMB_COMP_CTRL0);
            AD7147Registers[STAGE_CAL_EN] = 0x00FF;
            WriteToAD7147(
                STAGE_CAL_EN,
                1,
                AD7147Registers,
                STAGE_CAL_EN);
            //Read the interrupt status registers to ensure no 
            //interrupt conditions are present.
            ReadFromAD7147(
                STAGE_LOW_LIMIT_INT,
                3,
                AD7147Registers,
                STAGE_LOW_LIMIT_INT);
        }

        /// <summary>
        /// Returns Adc_val on every path. A call that forces calibration or sees 0xFFFF returns the
        /// previous results, which are all zero before the first accepted read.
        /// </summary>
        public static ushort[] ServiceAD7147Isr()
        {
            ushort[] responseShort =
                new ushort[Adc_val.Length];
            //Read the interrupt status registers for this service.
            ReadFromAD7147(
                STAGE_LOW_LIMIT_INT,
                3,
                AD7147Registers,
                STAGE_LOW_LIMIT_INT);
            //Condition for CDC saturation status.
            if ( ( AD7147Registers[
                STAGE_LOW_LIMIT_INT ] & 0xFFF) != 0 &&
                ( AD7147Registers[
                    STAGE_HIGH_LIMIT_INT] & 0xFFF) == 0)
            {
                // Taken when a low-limit bit among the low twelve is set and no high-limit bit is.
                // Low 0x0004 with high 0x0000 forces calibration, but low 0x0004 with high 0x0001
                // reads results instead; Adc_val is unchanged on this path.
                ForceCalibration();
            }
            else
            {
                // Reads ADCRESULT_S0 to ADCRESULT_S7 in one transfer; the Byte cast holds as long
                // as ADC_CH_NUM stays at most 255.
                ReadFromAD7147(
                    ADCRESULT_S0,
                    (byte)Adc_val.Length,
                    responseShort,
                    0);
                // A first word of 0xFFFF rejects the whole set and keeps the previous results; the
                // other words are not checked.
                if ( responseShort[0] != 0xFFFF)
                {
                    Array.Copy(
                        responseShort,
                        0,
                        Adc_val,
                        0,
                        Adc_val.Length);
                }
            }
            return Adc_val;
        }


        /// <summary>
        /// A read-modify-write: AMB_COMP_CTRL0 is read back from the chip, not taken from the
        /// mirror, so only bit 0x4000 is added and the other bits keep the chip's value, e.g.
        /// 0x3230 is written as 0x7230.
        /// </summary>
        static void ForceCalibration()
        {
            ReadFromAD7147(
                AMB_COMP_CTRL0,
                1,
                AD7147Registers,
                AMB_COMP_CTRL0);
            AD7147Registers[AMB_COMP_CTRL0] |= 0x4000;
            WriteToAD7147(
                AMB_COMP_CTRL0,
                1,
                AD7147Registers,
                AMB_COMP_CTRL0);
        }
    }
}
