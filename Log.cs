/*
 * Appends timestamped text lines to files under a "data" folder, creating the folder on first use.
 * A normal instance stays open until Close; the Exception constructor writes one entry to
 * data\app_log and closes immediately.
 */
using System;
using System.IO;

namespace DALLAVIO
{
    class Log
    {
        StreamWriter fw = null;
        bool IsClosed = false;

        private void CommonLog(string FileName = "empty")//没有给文件名就是以当前时间命名
        {
            if (!Directory.Exists("data"))
            {
                Directory.CreateDirectory("data");
            }
            string file_path = "data\\";
            // "empty" is the sentinel, so passing it explicitly also yields a time-named .txt
            // file.
            if (FileName != "empty")
            {
                file_path += FileName;
            }
            else
            {
                file_path += DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".txt";
            }
            // The true argument appends, so reopening an existing name keeps its earlier contents.
            fw = new StreamWriter(file_path, true);
        }
        public Log(string FileName = "empty")
        {
            CommonLog(FileName);
        }
        public Log(Exception e)//电气系统里面的log，都定义作APP的异常
        {
            CommonLog("app_log");
            fw.WriteLine(DateTime.Now.ToString());
            fw.WriteLine(e.ToString());
            fw.Close();
        }
        public void Write(string s)
        {
            if (!IsClosed)
            {
                // Each line starts with an HH:mm:ss:fff time and a tab.
                fw.WriteLine(DateTime.Now.ToString("HH:mm:ss:fff") + "\t" + s);
            }
        }
        public void Close()
        {
            IsClosed = true;
            fw.Close();
        }
    }
}
