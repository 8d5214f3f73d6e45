using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DALLAVIO
{
    public class Version_update_check
    {
        /// <summary>
        /// 访问url，获取string数据
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        static string GetWebPage(string url)
        {
            string strHTML = "";
            try
            {
                using (WebClient myWebClient = new WebClient())
                using (Stream myStream = myWebClient.OpenRead(url))
                using (StreamReader sr = new StreamReader(myStream, Encoding.GetEncoding("utf-8")))
                {
                    strHTML = sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
            }
            return strHTML;
        }
        /// <summary>
        /// 剔除字符串中的html格式
        /// </summary>
        /// <param name="strHtml"></param>
        /// <returns></returns>
        static string StripHtml(string strHtml)
        {
            Regex regex = new Regex("<.+?>", RegexOptions.IgnoreCase);
            string strOutput = regex.Replace(strHtml, "");
            strOutput = strOutput.Replace("<", "");
            strOutput = strOutput.Replace(">", "");
            strOutput = strOutput.Replace("&nbsp;", "");
            return strOutput;
        }
        /// <summary>
        /// Fetches the page with a 30 s limit; if it times out, page stays null and null is
        /// returned.
        /// </summary>
        public static string get_newest_version(string key = "copy_bin_v", string url = "https://github.com/sample-owner/VALDATEC_TOOLS")
        {
            string page = null;
            // page is written from the task; after a timeout the task can still finish later and
            // assign it.
            Task.Factory.StartNew(() => { page = GetWebPage(url);}).Wait(30*1000);
            if (String.IsNullOrEmpty(page))
                return null;
            string text = StripHtml(page);
            // Only tags and &nbsp; are removed, so other HTML entities stay in the text and a
            // matching line may include surrounding spaces.
            string[] git_infos = text.Split('\n');            //按行拆分
            string[] none_empty = git_infos.Where(s => !String.IsNullOrEmpty(s) && !String.IsNullOrWhiteSpace(s)).ToArray();         //过滤掉空字符
            string[] v_str = none_empty.Where(s => s.Contains(key)).ToArray();   //通过关键字名，获取相应
            if (v_str.Length == 0)
                return null;
            // Returns the first line containing key, not a parsed version number.
            return v_str[0];
        }
    }
}
