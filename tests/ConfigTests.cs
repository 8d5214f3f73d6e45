using System;
using System.IO;
using Xunit;

namespace DALLAVIO.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void MissingIniIsWrittenWithDefaultsWhereTheFolderCanBeWritten()
        {
            Bench.Settings(null);
            Assert.Equal(new[] {
                "I2C_ADDR=0XA0",
                "UPGRADE_BIN_FILE=D:\\",
                "NEW_DEBUG_MODE=1",
                "HIGH_IIC_SPEED=0",
                "UPGRADE_FW=0 #0:none 1:f61 2:aw" }, File.ReadAllLines("DALLAVIO.ini"));

            Environment.CurrentDirectory = "/sys";
            Bench.Rerun(typeof(Config));
            Bench.Rerun(typeof(UpgradeConfig));
            Assert.Equal("0XA0", Config.cfgs["I2C_ADDR"]);
            Assert.Equal("0XA0", UpgradeConfig.cfgs["I2C_ADDR"]);
            Bench.Settings(null);
        }

        [Fact]
        public void IniUpdatesKnownKeysOnly()
        {
            Bench.Settings(
                "I2C_ADDR = 0x58   # the controller",
                "# NEW_DEBUG_MODE=0",
                "UNKNOWN=1",
                "HIGH_IIC_SPEED=1",
                "HIGH_IIC_SPEED=2",
                "UPGRADE_BIN_FILE = D:\\fw 1\\a=b.bin ",
                "UPGRADE_FW");
            Assert.Equal("0x58", Config.cfgs["I2C_ADDR"]);
            Assert.Equal("1", Config.cfgs["NEW_DEBUG_MODE"]);
            Assert.False(Config.cfgs.ContainsKey("UNKNOWN"));
            Assert.Equal("2", Config.cfgs["HIGH_IIC_SPEED"]);
            Assert.Equal("D:\\fw 1\\a=b.bin", Config.cfgs["UPGRADE_BIN_FILE"]);
            Bench.Rerun(typeof(UpgradeConfig));
            Assert.Equal("D:\\fw 1\\a=b.bin", UpgradeConfig.cfgs["UPGRADE_BIN_FILE"]);
            Assert.Equal("0 #0:none 1:f61 2:aw", Config.cfgs["UPGRADE_FW"]);
            Assert.Equal(7, File.ReadAllLines("DALLAVIO.ini").Length);
            Bench.Settings(null);
        }
    }
}
