/*
 * A small test window for a SPI device: one button toggles a state through IoFunc.Io_set, and
 * another sends two single-byte commands and logs what comes back. Each command is framed the same
 * way: Io_set(2, 0), a one-byte IoFunc.Spi_wr, a two-byte IoFunc.Spi_rd, then Io_set(2, 1). The
 * textbox accumulates a log line per transfer.
 */
using System;
using System.Windows.Forms;

namespace DALLAVIO
{
    public partial class Form_spi : Form
    {
        /// <summary>
        /// Public, non-constant command bytes; the read-id handler places them in buf_w[0] as the
        /// only byte written.
        /// </summary>
        public byte FPC102x_READ_INTERRUPT_WITH_CLEAR = 0x1c;
        public byte FPC102x_REG_FINGER_DRIVE_CONF = 0x8C;
        public byte FPC102x_CAPTURE_IMAGE = 0xC0;
        public byte FPC102x_READ_IMAGE_DATA = 0xC4;
        public byte FPC102x_REG_HWID = 0xfc;

        public Form_spi()
        {
            InitializeComponent();
        }

        private void Spi_on_off(object sender, EventArgs e)
        {
            // The button caption doubles as the state flag, so the caption and the value passed to
            // Io_set always flip together.
            if (this.button_spi_on_off.Text == "spi_off")
            {
                this.button_spi_on_off.Text = "spi_on";
                IoFunc.Io_set(1, 0);
            }
            else
            {
                this.button_spi_on_off.Text = "spi_off";
                IoFunc.Io_set(1, 1);
            }
        }

        private void Button_read_id_Click(object sender, EventArgs e)
        {
            byte[] buf_w = new byte[3];
            byte[] buf_r = new byte[3];

            IoFunc.Io_set(2, 0);
            buf_w[0] = FPC102x_REG_HWID;
            IoFunc.Spi_wr(1, buf_w);
            // Convert.ToString on a byte prints decimal, so FPC102x_REG_HWID 0xfc shows as
            // "spi_wr: 252".
            textBox1.Text += "spi_wr: " + Convert.ToString(buf_w[0]) + Environment.NewLine;
            IoFunc.Spi_rd(2, buf_r);
            // Only the first two bytes of buf_r are shown, matching the read length of 2.
            textBox1.Text += "spi_rd: " + Convert.ToString(buf_r[0]) + " " + Convert.ToString(buf_r[1]) + Environment.NewLine;
            IoFunc.Io_set(2, 1);

            IoFunc.Io_set(2, 0);
            buf_w[0] = FPC102x_READ_INTERRUPT_WITH_CLEAR;
            IoFunc.Spi_wr(1, buf_w);
            textBox1.Text += "spi_wr: " + Convert.ToString(buf_w[0]) + Environment.NewLine;
            IoFunc.Spi_rd(2, buf_r);
            textBox1.Text += "spi_rd: " + Convert.ToString(buf_r[0]) + " " + Convert.ToString(buf_r[1]) + Environment.NewLine;
            IoFunc.Io_set(2, 1);
        }
    }
}
