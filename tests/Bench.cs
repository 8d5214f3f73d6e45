using System;
using System.IO;
using System.Reflection;

namespace DALLAVIO.Tests
{
    /// <summary>
    /// Each test works in a fresh folder, where DALLAVIO.ini and data\ land; the classes that read
    /// the settings once have their type initializers run again.
    /// </summary>
    static class Bench
    {
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dallavio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            return dir;
        }

        public static void Rerun(Type type)
        {
            type.TypeInitializer.Invoke(null, null);
        }

        /// <summary>
        /// Loads the settings again from the given ini lines; null leaves no file, so the defaults
        /// are used and written.
        /// </summary>
        public static void Settings(params string[] ini)
        {
            NewDir();
            if (ini != null)
            {
                File.WriteAllLines("DALLAVIO.ini", ini);
            }
            Rerun(typeof(Config));
        }

        /// <summary>
        /// Opens the adapter as a fresh start of the program does: in a new application domain,
        /// where Iic reads the settings anew.
        /// </summary>
        public static void OpenFresh()
        {
            AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            domain.DoCallBack(() => { Iic.Open_init(); });
            AppDomain.Unload(domain);
        }

        static string log;

        /// <summary>
        /// Writes the adapter stand-in's device file in the current folder, points the stand-in at
        /// it and opens the adapter as the program does; the last transfer is marked as just done,
        /// so no wake-up read comes next.
        /// </summary>
        public static int Device(params string[] lines)
        {
            File.WriteAllLines("adapter.dev", lines);
            Environment.SetEnvironmentVariable("USBIOX_DEVICE", Path.GetFullPath("adapter.dev"));
            log = Path.GetFullPath("bus.log");
            Environment.SetEnvironmentVariable("USBIOX_LOG", log);
            int ret = Iic.Open_init();
            Iic.Wake_up_iic_set(true);
            Idle(0);
            return ret;
        }

        /// <summary>
        /// Sets the time of the last transfer to ms before now.
        /// </summary>
        public static void Idle(int ms)
        {
            typeof(Iic).GetField("time_mark", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Environment.TickCount - ms);
        }

        /// <summary>
        /// The bus lines logged since the last call.
        /// </summary>
        public static string[] Bus()
        {
            if (!File.Exists(log))
            {
                return new string[0];
            }
            string[] lines = File.ReadAllLines(log);
            File.Delete(log);
            return lines;
        }

        /// <summary>
        /// An IO line of the bus log as "io{line}={level}"; other lines pass unchanged.
        /// </summary>
        public static string Pin(string bus, int line)
        {
            return bus.StartsWith("io 3F ") ? "io" + line + "=" + ((Convert.ToInt32(bus.Substring(6), 16) >> line) & 1) : bus;
        }
    }
}
