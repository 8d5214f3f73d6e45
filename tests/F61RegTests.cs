using System.Linq;
using Xunit;

namespace DALLAVIO.Tests
{
    /// <summary>
    /// The controller at A0; each of its registers is a block of bytes.
    /// </summary>
    public class F61RegTests
    {
        public F61RegTests()
        {
            Bench.Settings(null);
        }

        static void Controller(params string[] registers)
        {
            Bench.Device(new[] { "dev A0 1 100" }.Concat(registers).ToArray());
            Bench.Bus();
        }

        [Fact]
        public void OffsetsScaleSignedRawByGain()
        {
            Controller("A0 1C B0 04", "A0 17 F4 01 0C FE E8 03 FF FF 00 00 00 00 00 00 00 00");
            Assert.Equal(new short[] { 600, -600, 1200, -1, 0, 0, 0, 0 }, F61Reg.Read_Offset_mv());
        }

        [Fact]
        public void DebugModeHandshakeGivesStatusOffsetsAndNoise()
        {
            Controller("A0 1B D2 04 00", "A0 1C B0 04", "A0 F7 0A", "A0 F8 64 00 32 00 FF FF 00 00 04 00");
            Assert.Equal(new short[] { 100, 50, -1, 0, 4 }, F61Reg.Read_Connection_Status());
            Assert.Equal(new[] { "i2c wr A0 F6 00", "i2c wr A0 F7 00", "i2c wr A0 F6 A4", "i2c rd A0 F7 : 0A",
                "i2c rd A0 F8 : 64 00 32 00 FF FF 00 00 04 00" }, Bench.Bus());

            Assert.Equal(new short[] { 100, 60, -1, 0, 4, 0, 0, 0, 0 }, F61Reg.Read_Offset_Result());
            Assert.Contains("i2c wr A0 F6 A6", Bench.Bus());

            Assert.Equal(new float[] { 100, 6.17f, 15.79f }, F61Reg.Read_chip_noise_Result(F61Reg.NOISE_SOURCE.chip_noise));
            Assert.Equal(new[] { "i2c rd A0 1B : D2 04 00", "i2c wr A0 F6 00", "i2c wr A0 F8 FF 00", "i2c wr A0 F7 02",
                "i2c wr A0 F6 A7", "i2c rd A0 F7 : 0A", "i2c rd A0 F8 : 64 00 32 00 FF FF 00 00 04 00" }, Bench.Bus());
            Assert.Equal(new float[] { 100, 6.17f, 15.79f }, F61Reg.Read_chip_noise_Result(F61Reg.NOISE_SOURCE.module_noise));
            Assert.Contains("i2c wr A0 F6 A8", Bench.Bus());

            Controller("A0 F7 01");
            Assert.Equal(new float[2], F61Reg.Read_chip_noise_Result(F61Reg.NOISE_SOURCE.chip_noise));

            Controller();
            Assert.Empty(F61Reg.Read_Connection_Status());
            Assert.Equal(new short[9], F61Reg.Read_Offset_Result());
        }

        [Fact]
        public void CoefficientsAndCountsAreDecoded()
        {
            Controller("A0 24 E8 03 FF FF 01 00",
                "A0 25 F4 01 AA AA E8 03 00 00 00 00 00 00 00 00 00 00 00 00 29 09",
                "A0 06 01 02 03 04 05 06 07 08");
            float[] balance = F61Reg.Read_BalanceCoef();
            Assert.Equal(new[] { 1f, 65.535f, 0.001f, 0f }, new[] { balance[0], balance[1], balance[2], balance[7] });
            float[] temp = F61Reg.Read_TempCoef();
            Assert.Equal(new[] { 50f, 1f, 0f, 2.345f }, new[] { temp[0], temp[1], temp[2], temp[8] });
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, F61Reg.Read_Ch_Count());
        }

        [Fact]
        public void ButtonThresholdsAreWrittenThenConfirmed()
        {
            Controller();
            byte[] thr = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            F61Reg.Write_Button_thr(thr);
            Assert.Equal(thr, F61Reg.Read_Button_thr());
            Assert.Equal(new[] { "i2c wr A0 5B 01 02 03 04 05 06 07 08 09 0A 0B 0C", "i2c wr A0 01 5B A5",
                "i2c rd A0 5B : 01 02 03 04 05 06 07 08 09 0A 0B 0C" }, Bench.Bus());
        }

        [Fact]
        public void SegmentedDebugReadIsAcknowledged()
        {
            Controller("A0 F2 04", "A0 F3 01 00 FE FF");
            F61Reg.Dbg_set(1, 0x33);
            Assert.Equal(new short[] { 1, -2 }, F61Reg.Dbg_read(1));
            F61Reg.Dbg_clear(1);
            Assert.Equal(new[] { "i2c wr A0 F1 00", "i2c wr A0 F2 00", "i2c wr A0 F1 33", "i2c rd A0 F2 : 04",
                "i2c rd A0 F3 : 01 00 FE FF", "i2c wr A0 F2 00", "i2c wr A0 F1 00" }, Bench.Bus());
        }

        [Fact]
        public void OldDebugModeUsesOldRegisterTable()
        {
            Bench.Settings("NEW_DEBUG_MODE=0");
            Bench.Rerun(typeof(F61Reg));
            Controller();
            F61Reg.Dbg_set(0, 5);
            F61Reg.Dbg_clear(3);
            Bench.Settings(null);
            Bench.Rerun(typeof(F61Reg));
            Assert.Equal(new[] { "i2c wr A0 60 00", "i2c wr A0 61 00", "i2c wr A0 60 05", "i2c wr A0 86 00" }, Bench.Bus());
        }
    }
}
