/*
 * Keeps upgrade settings in a shared static dictionary that first use of the class fills with
 * defaults and then overrides from an ini file in the working directory. The defaults must be
 * added before loading, because the loader accepts only keys already present. When the file is
 * missing, the defaults are written out as a new file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
namespace DALLAVIO
{
    class UpgradeConfig
    {
        static public Dictionary<string, string> cfgs;
        const string IniName = "DALLAVIO.ini";

        static UpgradeConfig() {

            cfgs = new Dictionary<string, string>();
            cfgs.Add("I2C_ADDR", "0XA0");
            cfgs.Add("UPGRADE_BIN_FILE", @"D:\");
            LoadIniFile();
        }

        private static void LoadIniFile()
        {
            try
            {
                StreamReader sRead = new StreamReader(IniName);

                while (!sRead.EndOfStream)
                {
                    string strReadLine = sRead.ReadLine();
                
                    // Lines without "=" are skipped, and the split uses the first "=", so a value
                    // may itself contain "=".
                    if (strReadLine.Contains("="))
                    {
                        string strLeft = strReadLine.Substring(0, strReadLine.IndexOf("="));
                        // All spaces are removed from the key, so " I2C_ADDR = 0x50" yields key
                        // "I2C_ADDR" and value "0x50".
                        string strName = strLeft.Replace(" ", ""); //NAME
                        string strRight = strReadLine.Substring(strReadLine.IndexOf("=") + 1);
                        // Only the spaces around the value are stripped, so a folder path keeps
                        // its inner spaces.
                        string strValue = strRight.Trim(' ');
                        // Unknown keys are ignored, and a repeated key keeps its last value.
                        if (cfgs.ContainsKey(strName))
                        {
                            cfgs[strName] = strValue;
                        }
                    }
                }
                sRead.Close();
            }
            catch (FileNotFoundException)
            {
                // Writes the current defaults, one KEY=VALUE line each, in the relative path; a
                // folder that can't be written keeps the defaults without a file.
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
            StreamWriter sWrite = new StreamWriter(IniName);
         
            // Only the keys seeded by the constructor exist here.
            foreach(string key in cfgs.Keys)
            {
                sWrite.WriteLine(key + "=" + cfgs[key]);
            }
        
            sWrite.Close();

        }


    }
}
