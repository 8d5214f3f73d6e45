using System;
using System.Collections.Generic;
using System.IO;

namespace DALLAVIO
{
    /// <summary>
    /// Settings shared by the whole tool, keyed by name. Defaults are set first, so every known key
    /// has a value even without an ini file.
    /// </summary>
    class Config
    {
        public static Dictionary<string, string> cfgs;
        static Config()
        {
            cfgs = new Dictionary<string, string>();
            // Stored as text; readers parse it themselves.
            cfgs.Add("I2C_ADDR", "0XA0");
            cfgs.Add("UPGRADE_BIN_FILE", "D:\\");
            cfgs.Add("NEW_DEBUG_MODE", "1");
            cfgs.Add("HIGH_IIC_SPEED", "0");
            // Text after '#' is stripped when the file is loaded, but the comment stays part of
            // the default value and is written out with it.
            cfgs.Add("UPGRADE_FW", "0 #0:none 1:f61 2:aw");
            // Must run after the defaults are added: only existing keys are updated from the file.
            LoadIniFile();
        }

        const string IniName = "DALLAVIO.ini";

        private static void LoadIniFile()
        {
            try
            {
                // The reader is not closed if a line throws, so an exception other than a missing
                // file leaves the file open.
                StreamReader sr = new StreamReader(IniName);
                while (sr.EndOfStream == false)
                {
                    string line = sr.ReadLine();
                    string uncommented;
                    //获取注释之前内容
                    if (line.Contains("#"))
                    {
                        // Everything from the first '#' on is dropped, so a value cannot contain
                        // '#'.
                        uncommented = line.Substring(0, line.IndexOf("#"));
                    }
                    else
                    {
                        uncommented = line;
                    }
                    if (uncommented.Contains("="))
                    {
                        // Splits on the first '='; the value may itself contain '='. All spaces
                        // are removed from the key, and those around the value: "A B = 1 2" gives
                        // key "AB" and value "1 2", so a folder path keeps its inner spaces.
                        string key = uncommented.Substring(0, uncommented.IndexOf("="));
                        //去除空格符
                        key = key.Replace(" ", "");
                        string value = uncommented.Substring(uncommented.IndexOf("=") + 1);
                        //去除空格符
                        value = value.Trim(' ');

                        // Unknown keys are ignored, and a later duplicate line overwrites an
                        // earlier one.
                        if (cfgs.ContainsKey(key))//只更新已知的配置项
                        {
                            cfgs[key] = value;
                        }
                    }
                }
                sr.Close();
            }
            catch (FileNotFoundException)
            {
                // Only a missing file writes one; it holds the defaults as they stand. A folder
                // that can't be written keeps the defaults without a file.
                try
                {
                    SaveIniFile();
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

        }

        private static void SaveIniFile()
        {
            StreamWriter sw = new StreamWriter(IniName);
            // 从一个Dictionary对象内迭代KeyValuePairs
            foreach (string key in cfgs.Keys)
            {
                sw.WriteLine(key + "=" + cfgs[key]);
            }
            sw.Close();
        }
    }

}
