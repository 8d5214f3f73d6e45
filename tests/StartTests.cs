using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DALLAVIO.Tests
{
    /// <summary>
    /// Needs a display (Xvfb under CI).
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartOpensAdapterWritesSettingsAndKeepsWindowUp()
        {
            // The relative files below must be the ones the program sees, since dir is its working
            // directory.
            string dir = Bench.NewDir();
            File.WriteAllText("adapter.dev", "spi 01\n");
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Iic).Assembly.Location + "\"");
            start.UseShellExecute = false;
            start.WorkingDirectory = dir;
            start.EnvironmentVariables["USBIOX_DEVICE"] = Path.Combine(dir, "adapter.dev");
            start.EnvironmentVariables["USBIOX_LOG"] = Path.Combine(dir, "start.log");
            // Lets Mono resolve file names regardless of case and path separator.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            {
                // Polls at most 300 × 100 ms = 30 s, until the program exits or the log holds its
                // three startup calls.
                for (int i = 0; i < 300 && !program.HasExited
                    && !(File.Exists("start.log") && File.ReadAllLines("start.log").Length >= 3); i++)
                {
                    Thread.Sleep(100);
                }
                // The extra 2 s shows the window stays up after startup rather than quitting.
                Thread.Sleep(2000);
                Assert.False(program.HasExited);
                program.Kill();
            }
            Assert.Equal(new[] { "open 0", "notify 0", "stream 0" }, File.ReadAllLines("start.log"));
            Assert.Contains("HIGH_IIC_SPEED=0", File.ReadAllLines("DALLAVIO.ini"));
        }

        [Fact]
        public void FormSpiReadsIdAndTogglesPower()
        {
            Bench.NewDir();
            Bench.Device("spi 00 02 11 00 00 01");
            // Drains leftover traffic; each Bench.Bus() call returns only what came since the
            // previous one.
            Bench.Bus();
            using (Form_spi form = new Form_spi())
            {
                form.Show();
                ((Button)form.Controls["button_read_id"]).PerformClick();
                string nl = Environment.NewLine;
                // The text box shows decimal and the bus shows hex: 252 = FC, 17 = 11, 28 = 1C.
                Assert.Equal("spi_wr: 252" + nl + "spi_rd: 2 17" + nl + "spi_wr: 28" + nl + "spi_rd: 0 1" + nl, form.Controls["textBox1"].Text);
                Assert.Equal(new[] {
                    "io2=0", "spi FC : 00", "spi 00 00 : 02 11", "io2=1",
                    "io2=0", "spi 1C : 00", "spi 00 00 : 00 01", "io2=1" }, Bench.Bus().Select(l => Bench.Pin(l, 2)));

                Button power = (Button)form.Controls["button_spi_on_off"];
                power.PerformClick();
                Assert.Equal("spi_on", power.Text);
                power.PerformClick();
                Assert.Equal("spi_off", power.Text);
                Assert.Equal(new[] { "io 3F 04", "io 3F 06" }, Bench.Bus());
            }
        }
    }
}
