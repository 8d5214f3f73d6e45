using System.Linq;
using Xunit;

namespace DALLAVIO.Tests
{
    public class Ad7147Tests
    {
        public Ad7147Tests()
        {
            Bench.Settings(null);
        }

        const string Results = "58 000B 00 64 00 C8 01 2C 01 90 01 F4 02 58 02 BC 03 20";
        static readonly ushort[] Stages = { 100, 200, 300, 400, 500, 600, 700, 800 };

        [Fact]
        public void StageResultsAreReadFromTheChipAndAFailedReadIsDropped()
        {
            Bench.Device("dev 58 2 2", "58 0017 14 71", Results);
            Bench.Bus();
            Ad7147.ConfigAD7147();
            Assert.Equal(Stages, Ad7147.ServiceAD7147Isr());
            string[] bus = Bench.Bus();
            Assert.Equal("i2c rd 58 00 17 : 14 71", bus.First());
            Assert.Contains("i2c wr 58 00 80 FB FF 1F FF 00 00 26 26 06 40 06 40 06 40 06 40", bus);
            Assert.Contains("i2c wr 58 00 02 32 33 08 19 08 32 00 00 00 00 00 00", bus);
            Assert.Equal("i2c rd 58 00 0B : 00 64 00 C8 01 2C 01 90 01 F4 02 58 02 BC 03 20", bus.Last());
            Assert.All(bus, line => Assert.StartsWith("i2c", line));
            Assert.All(bus, line => Assert.Equal(" 58 ", line.Substring(6, 4)));

            Bench.Device("dev 58 2 2", "58 000B FF FF 00 01");
            Assert.Equal(Stages, Ad7147.ServiceAD7147Isr());

            Iic.Rd((byte)0x10, 1, new byte[1]);
            Assert.Equal("i2c rd A0 10 : 00", Bench.Bus().Last());
        }

        [Fact]
        public void LowLimitWithoutHighLimitForcesCalibrationUntilTheStatusClears()
        {
            Bench.Device("dev 58 2 2", "58 0008 00 01 00 00", Results);
            Ad7147.ConfigAD7147();
            Bench.Bus();
            Ad7147.ServiceAD7147Isr();
            Assert.Equal(new[] { "i2c rd 58 00 08 : 00 01 00 00 00 00", "i2c rd 58 00 02 : 32 33", "i2c wr 58 00 02 72 33" }, Bench.Bus());

            Bench.Device("dev 58 2 2", Results);
            Bench.Bus();
            Assert.Equal(Stages, Ad7147.ServiceAD7147Isr());
            Assert.Equal(new[] { "i2c rd 58 00 08 : 00 00 00 00 00 00", "i2c rd 58 00 0B : 00 64 00 C8 01 2C 01 90 01 F4 02 58 02 BC 03 20" }, Bench.Bus());
        }

        [Fact]
        public void AlternateSetupReachesTheChipAtItsSetAddress()
        {
            Bench.Device("dev 2C 2 2", "2C 0017 14 71");
            Bench.Bus();
            Ad7147.Set_iic_addr(0x2C);
            Ad7147.ConfigAD7147_0();
            Ad7147.Set_iic_addr(0x58);
            string[] bus = Bench.Bus();
            Assert.Equal("i2c rd 2C 00 17 : 14 71", bus.First());
            Assert.Contains("i2c wr 2C 00 00 00 B2", bus);
            Assert.Equal(new[] { "i2c wr 2C 00 02 72 30", "i2c rd 2C 00 08 : 00 00 00 00" }, bus.Skip(bus.Length - 2));
            Assert.All(bus, line => Assert.Equal(" 2C ", line.Substring(6, 4)));
            Assert.Equal(0xA0, Iic.dev_addr);
        }
    }
}
