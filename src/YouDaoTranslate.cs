using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using Cylatra.Http;

namespace Cylatra.Chinese
{
    /// <summary>
    /// Static helper that sends text to the YouDao web translator and joins the translated lines.
    /// </summary>
    class YouDaoTranslate
    {
        public YouDaoTranslate()
        {
        }

        /// <summary>
        /// Direction is "cn-en" or "from&gt;to"; the request names it as FROM2TO, upper case with
        /// '-' as '_', so "zh-CN&gt;en" gives ZH_CN2EN.
        /// </summary>
        public static string AutoTranslate(string content, string direction)
        {
            string type = "ZH_CN2EN";
            if (direction != "cn-en")
            {
                string[] languages = direction.Split(new char[] { '>' });
                type = string.Concat(languages[0], "2", languages[1]).ToUpper().Replace('-', '_');
            }
            HttpProc httpProc = new HttpProc()
            {
                WebProxy = WebRequest.DefaultWebProxy,
                Address = string.Concat("http://fanyi.youdao.com/translate?doctype=json&type=", type, "&i=", HttpUtility.UrlEncode(content, Encoding.UTF8))
            };
            httpProc.Encoding = Encoding.UTF8;
            httpProc.Proc();
            return YouDaoTranslate.GetResult(httpProc.ResHtml);
        }

        /// <summary>
        /// The answer holds one array for each line of the text, each with the translated pieces
        /// of that line under "tgt"; the lines are joined by CRLF.
        /// </summary>
        private static string GetResult(string json)
        {
            Dictionary<string, object> answer = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
            List<string> lines = new List<string>();
            foreach (ArrayList line in (ArrayList)answer["translateResult"])
            {
                StringBuilder text = new StringBuilder();
                foreach (Dictionary<string, object> piece in line)
                {
                    text.Append(piece["tgt"]);
                }
                lines.Add(text.ToString());
            }
            return string.Join("\r\n", lines);
        }
    }
}
