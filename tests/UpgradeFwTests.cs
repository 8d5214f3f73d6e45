using System.IO;
using System.Linq;
using Xunit;

namespace DALLAVIO.Tests
{
    /// <summary>
    /// The controller's flash at A0: 2-byte addresses, 1-byte cells.
    /// </summary>
    public class UpgradeFwTests
    {
        /// <summary>
        /// xUnit creates a new instance per test, so every test starts from the same settings.
        /// </summary>
        public UpgradeFwTests()
        {
            Bench.Settings(null);
        }

        static byte[] Firmware(int len, byte first)
        {
            // The byte cast wraps, so Firmware(256, 7) runs 07..FF and then 00..06.
            return Enumerable.Range(first, len).Select(i => (byte)i).ToArray();
        }

        static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => " " + b.ToString("X2")));
        }

        [Fact]
        public void BinIsWrittenInPaddedRowsAndReadBack()
        {
            Bench.Device("dev A0 2 1 FF");
            Bench.Bus();
            byte[] fw = Firmware(100, 1);
            File.WriteAllBytes("fw.bin", fw);
            Assert.Equal(UpgradeFw.EmErrType.work_ok, UpgradeFw.UpgradeFirmware(Path.GetFullPath("fw.bin")));
            // The 100 image bytes are padded with 28 FF to one 128-byte row.
            byte[] padded = fw.Concat(Enumerable.Repeat((byte)0xFF, 28)).ToArray();
            // The read-back spans 256 bytes, and the upper 128 were never written, so they read as
            // FF.
            Assert.Equal(new[] {
                "io0=1", "io0=0",
                "i2c wr A0 00 00 AA 55 A5 5A",
                "i2c wr A0 00 00" + Hex(padded),
                "i2c rd A0 00 00 :" + Hex(padded.Concat(Enumerable.Repeat((byte)0xFF, 128)).ToArray()),
                "io0=1", "io0=0" }, Bench.Bus().Select(l => Bench.Pin(l, 0)));
        }

        [Fact]
        public void NfwHeaderIsSkipped()
        {
            Bench.Device("dev A0 2 1");
            Bench.Bus();
            byte[] body = Firmware(256, 7);
            File.WriteAllBytes("fw.nfw", Enumerable.Repeat((byte)0xEE, 256).Concat(body).ToArray());
            Assert.Equal(UpgradeFw.EmErrType.work_ok, UpgradeFw.UpgradeFirmware(Path.GetFullPath("fw.nfw")));
            Assert.Contains("i2c rd A0 00 00 :" + Hex(body), Bench.Bus());
        }

        [Fact]
        public void FlashReadingBackOtherwiseIsAnError()
        {
            // Image byte 0x10 is 0x11, so a cell answering 00 there fails the comparison.
            Bench.Device("dev A0 2 1 FF", "A0 0010 00");
            File.WriteAllBytes("fw.bin", Firmware(256, 1));
            Assert.Equal(UpgradeFw.EmErrType.read_back_cmp_err, UpgradeFw.UpgradeFirmware(Path.GetFullPath("fw.bin")));
        }

        [Fact]
        public void BadFilesAreRefusedBeforeTheBus()
        {
            Bench.Device("dev A0 2 1");
            Bench.Bus();
            File.WriteAllBytes("fw.txt", new byte[128]);
            Assert.Equal(UpgradeFw.EmErrType.file_formate_err, UpgradeFw.UpgradeFirmware(Path.GetFullPath("fw.txt")));
            // fw.hx does not exist, yet it is refused for its extension before any open is tried.
            Assert.Equal(UpgradeFw.EmErrType.file_formate_err, UpgradeFw.UpgradeFirmware(Path.GetFullPath("fw.hx")));
            Assert.Equal(UpgradeFw.EmErrType.file_open_err, UpgradeFw.UpgradeFirmware(Path.GetFullPath("missing.bin")));
            File.WriteAllBytes("big.bin", new byte[50000]);
            Assert.Equal(UpgradeFw.EmErrType.file_formate_err, UpgradeFw.UpgradeFirmware(Path.GetFullPath("big.bin")));
            File.WriteAllBytes("short.nfw", new byte[100]);
            // A .nfw shorter than its 256-byte header is malformed.
            Assert.Equal(UpgradeFw.EmErrType.file_formate_err, UpgradeFw.UpgradeFirmware(Path.GetFullPath("short.nfw")));
            // None of the refusals reached the bus.
            Assert.Empty(Bench.Bus());
        }
    }
}
