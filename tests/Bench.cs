using System;
using System.IO;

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
    }
}
