using System;
using Xunit;

namespace DALLAVIO.Tests
{
    public class IicTests
    {
        public IicTests()
        {
            Bench.Settings(null);
        }

        [Fact]
        public void FramesEightAndSixteenBitRegistersAndRawTransfers()
        {
            Bench.Device("dev 58 2 2");
            Bench.Bus();
            byte[] r = new byte[2];
            Assert.Equal(1, Iic.Wr((byte)0x10, 2, new byte[] { 1, 2 }));
            Assert.Equal(1, Iic.Rd((byte)0x10, 2, r));
            Assert.Equal(new byte[] { 1, 2 }, r);
            Iic.dev_addr = 0x58;
            Iic.Wr((UInt16)0x1234, 2, new byte[] { 0xAB, 0xCD });
            Iic.Rd((UInt16)0x1234, 2, r);
            Iic.dev_addr = Iic.dev_addr_backup;
            Assert.Equal(new byte[] { 0xAB, 0xCD }, r);
            Iic.Rw(2, new byte[] { 0xA0, 0x11 }, 1, r);
            Assert.Equal(2, r[0]);
            Assert.Equal(new[] {
                "i2c wr A0 10 01 02",
                "i2c rd A0 10 : 01 02",
                "i2c wr 58 12 34 AB CD",
                "i2c rd 58 12 34 : AB CD",
                "i2c rd A0 11 : 02" }, Bench.Bus());
        }

        [Fact]
        public void NothingIsSentBeforeTheAdapterIsOpen()
        {
            Bench.Device();
            Environment.SetEnvironmentVariable("USBIOX_DEVICE", null);
            Assert.Equal(-1, Iic.Open_init());
            Bench.Bus();
            byte[] buf = new byte[4];
            Assert.Equal(-1, Iic.Wr((byte)1, 1, buf));
            Assert.Equal(-1, Iic.Wr((UInt16)1, 1, buf));
            Assert.Equal(-1, Iic.Rd((byte)1, 1, buf));
            Assert.Equal(-1, Iic.Rd((UInt16)1, 1, buf));
            Assert.Equal(-1, Iic.Rw(2, buf, 1, buf));
            Assert.Empty(Bench.Bus());
        }

        [Fact]
        public void WakeUpReadComesOnlyAfterIdleAndWhileEnabled()
        {
            Bench.Device("A0 00 5A");
            Bench.Bus();
            byte[] buf = { 7 };
            Bench.Idle(2000);
            Iic.Wr((byte)0x10, 1, buf);
            Assert.Equal(new[] { "i2c rd A0 00 : 5A", "i2c wr A0 10 07" }, Bench.Bus());
            Bench.Idle(1000);
            Iic.Rd((byte)0x10, 1, buf);
            Assert.Equal(new[] { "i2c rd A0 10 : 07" }, Bench.Bus());
            Iic.Wake_up_iic_set(false);
            Bench.Idle(2000);
            Iic.Wr((byte)0x10, 1, buf);
            Iic.Wake_up_iic_set(true);
            Assert.Equal(new[] { "i2c wr A0 10 07" }, Bench.Bus());
        }

        [Fact]
        public void StreamModeFollowsHighSpeedSetting()
        {
            Bench.Settings("HIGH_IIC_SPEED=2");
            Bench.Device();
            Bench.Bus();
            Bench.OpenFresh();
            Assert.Equal(new[] { "open 0", "notify 0", "stream 1" }, Bench.Bus());

            Bench.Settings(null);
            Bench.Device();
            Bench.Bus();
            Iic.IIC_Enter_High_Speed();
            Iic.Iic_Return_Init_Speed();
            Iic.NOTIFY_ROUTINE(Iic.CH341_DEVICE_ARRIVAL);
            Iic.NOTIFY_ROUTINE(Iic.CH341_DEVICE_REMOVE_PEND);
            Iic.NOTIFY_ROUTINE(Iic.CH341_DEVICE_REMOVE);
            Assert.Equal(new[] { "stream 1", "stream 0", "stream 0" }, Bench.Bus());
        }
    }
}
