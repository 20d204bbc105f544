/*
 * Translates text through the Bing web translator. AutoTranslate first replaces CRLF and tab with
 * marker strings that do not occur in the text. GetTempContent then cuts the text into chunks of
 * roughly 1000 characters. bingAuto reads an app id from the translator page and sends each chunk
 * as its own request, and GetResult pulls the translated span out of each reply. The chunk results
 * are joined with no separator, and the markers are turned back into line breaks and tabs.
 * DiclanguageBing maps Chinese language names to the codes this service takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Cylatra.Http;

namespace Cylatra.Chinese
{
    class BingTranslate
    {
        public BingTranslate()
        {
        }

        /// <summary>
        /// Backing map for DiclanguageBing, keyed by the Chinese language name.
        /// </summary>
        private static Dictionary<string, string> diclanguageBing = new Dictionary<string, string>();

        /// <summary>
        /// The getter fills the map on first read while it is empty, so Add never meets a duplicate
        /// key. A set replaces the whole map, and an empty map assigned here is refilled on the
        /// next get.
        /// </summary>
        public static Dictionary<string, string> DiclanguageBing
        {
            get
            {
              
                if (BingTranslate.diclanguageBing.Count > 0)
                {
                    return BingTranslate.diclanguageBing;
                }
                diclanguageBing.Add("立陶宛语", "lt");
                diclanguageBing.Add("罗马尼亚", "ro");
                diclanguageBing.Add("Klingon", "tlh");
                diclanguageBing.Add("马来语", "ms");
                diclanguageBing.Add("Klingon(Kronos)", "tlh-QON");
                diclanguageBing.Add("挪威语", "no");
                diclanguageBing.Add("阿拉伯语", "ar");
                diclanguageBing.Add("葡萄牙语", "pt");
                diclanguageBing.Add("爱沙尼亚语", "et");
                diclanguageBing.Add("日语", "ja");
                diclanguageBing.Add("白苗文", "mww");
                diclanguageBing.Add("瑞典语", "sv");
                diclanguageBing.Add("保加利亚语", "bg");
                diclanguageBing.Add("斯洛伐克语", "sk");
                diclanguageBing.Add("波兰语", "pl");
                diclanguageBing.Add("斯洛文尼亚语", "sl");
                diclanguageBing.Add("波斯语", "fa");
                diclanguageBing.Add("泰语", "th");
                diclanguageBing.Add("朝鲜语", "ko");
                diclanguageBing.Add("土耳其语", "tr");
                diclanguageBing.Add("丹麦语", "da");
                diclanguageBing.Add("乌尔都语", "ur");
                diclanguageBing.Add("德语", "de");
                diclanguageBing.Add("乌克兰语", "uk");
                diclanguageBing.Add("俄语", "ru");
                diclanguageBing.Add("西班牙语", "es");
                diclanguageBing.Add("法语", "fr");
                diclanguageBing.Add("希伯来语", "he");
                diclanguageBing.Add("繁体中文", "zh-CHT");
                diclanguageBing.Add("希腊语", "el");
                diclanguageBing.Add("芬兰语", "fi");
                diclanguageBing.Add("匈牙利语", "hu");
                diclanguageBing.Add("海地克里奥尔语", "ht");
                diclanguageBing.Add("意大利语", "it");
                diclanguageBing.Add("荷兰语", "nl");
                diclanguageBing.Add("印地语", "hi");
                diclanguageBing.Add("加泰隆语", "ca");
                diclanguageBing.Add("印度尼西亚语", "id");
                diclanguageBing.Add("简体中文", "zh-CHS");
                diclanguageBing.Add("英语", "en");
                diclanguageBing.Add("捷克语", "cs");
                diclanguageBing.Add("越南语", "vi");
                diclanguageBing.Add("拉脱维亚语", "lv");
                return BingTranslate.diclanguageBing;
            }
            set
            {
                BingTranslate.diclanguageBing = value;
            }
        }

        /// <summary>
        /// A direction of "cn-en" gives zh-chs to en, and any other value is split on '&gt;' as
        /// "from&gt;to". A value without '&gt;' throws on languages[1]. Each call first waits half
        /// a second.
        /// </summary>
        public static string AutoTranslate(string content, string direction)
        {
            System.Threading.Thread.Sleep(500);
            string localLanguage = "zh-chs";
            string targetLanguage = "en";
            if (direction != "cn-en")
            {
                string[] languages = direction.Split(new char[] { '>' });
                localLanguage = languages[0];
                targetLanguage = languages[1];
            }
            // absString lengthens each marker until the content no longer contains it. A later
            // Replace can then only hit text that this method inserted.
            string lineBreakMarker = "44,685,543,854";
            string tabMarker = "32,358,498,546";
            lineBreakMarker = BingTranslate.absString(content, lineBreakMarker);
            tabMarker = BingTranslate.absString(content, tabMarker);
            // Only CRLF pairs are marked, so a lone \n passes through unchanged.
            content = content.Replace("\r\n", lineBreakMarker).Replace("\t", tabMarker);
            // Line breaks and tabs come back only if the service returns the marker digits
            // unchanged.
            return BingTranslate.bingAuto(BingTranslate.GetTempContent(content), localLanguage, targetLanguage).Replace(lineBreakMarker, "\r\n").Replace(tabMarker, "\t");
        }

        /// <summary>
        /// Returns the marker unchanged when the content lacks it. Otherwise it appends one group
        /// per pass, stopping at the first marker the content does not contain.
        /// </summary>
        private static string absString(string content, string marker)
        {
            // Each pass appends a three-digit group, e.g. i=0 gives ",340", i=12 gives ",312" and
            // i=123 gives ",123".
            for (int i = 0; content.IndexOf(marker) > -1; i++)
            {
                if (i.ToString().Length == 1)
                {
                    marker = string.Concat(marker, ",34", i.ToString());
                }
                if (i.ToString().Length == 2)
                {
                    marker = string.Concat(marker, ",3", i.ToString());
                }
                if (i.ToString().Length == 3)
                {
                    marker = string.Concat(marker, ",", i.ToString());
                }
            }
            return marker;
        }


        /// <summary>
        /// Read offset for GetTempContent, shared by every caller. It is zero between calls because
        /// GetTempContent resets it.
        /// </summary>
        public static int indexlocal = 0;

        /// <summary>
        /// Loads the translator page once to read the app id from between its quotes. It then sends
        /// one request per chunk, in list order, and appends each reply as GetResult extracts it.
        /// </summary>
        private static string bingAuto(List<string> ListContent, string localLanguage, string targetLanguage)
        {
            string result = "";
            HttpProc httpProc = new HttpProc();
            httpProc.Address = "http://www.bing.com/translator/";
            httpProc.Proc();
            httpProc.WebProxy = WebRequest.DefaultWebProxy;
            string appId = Text.GetInsideStr(httpProc.ResHtml, "Default.Constants.RTTAppID = '", "'");
            // Each request leaves from empty, passes the target language as to and the source as
            // loc, and adds eight random characters as rgp.
            foreach (string item in ListContent)
            {
                // The chunk is escaped as a JSON string, then URL-encoded.
                string address = string.Concat("http://api.microsofttranslator.com/v2/ajax.svc/TranslateArray2?appId=\"", appId, "\"&texts=[\"", HttpUtility.UrlEncode(HttpUtility.JavaScriptStringEncode(item), Encoding.UTF8), "\"]&from=\"\"&to=\"", targetLanguage, "\"&oncomplete=_mstc7&onerror=_mste7&loc=", localLanguage, "&ctr=&rgp=", BingTranslate.RandChar(8));
                httpProc.Address = address;
                httpProc.Proc();
                result = string.Concat(result, BingTranslate.GetResult(httpProc.ResHtml));
            }
            return result;
        }

        /// <summary>
        /// Content under 1000 characters becomes a single chunk. Otherwise count = Length / 1000
        /// chunks are cut, each 1000 long except the last, which takes the rest. For example, 2500
        /// characters give count 2 and chunks of 1000 and 1500, so a chunk can reach 1999
        /// characters.
        /// </summary>
        private static List<string> GetTempContent(string content)
        {
            List<string> chunks = new List<string>();
            if (content.Length < 1000)
            {
                chunks.Add(content);
                return chunks;
            }
            string chunk = "";
            int count = content.Length / 1000;
            for (int i = 0; i < count; i++)
            {
                if (i == count - 1)
                {
                    chunk = content.Substring(indexlocal);
                }
                else
                {
                    chunk = content.Substring(indexlocal, 1000);
                }
                indexlocal += 1000;
                chunks.Add(chunk);
            }
            // Reset so the next call starts again at offset zero.
            indexlocal = 0;
            return chunks;
        }

        /// <summary>
        /// Takes the span between the TranslatedText and TranslatedTextSentenceLengths keys and
        /// strips the JSON quote separators and escapes. If that span is empty, the whole response
        /// is returned instead.
        /// </summary>
        private static string GetResult(string response)
        {
            string translated = Text.GetInsideStr(response, "TranslatedText", "TranslatedTextSentenceLengths");
            if (string.IsNullOrEmpty(translated))
            {
                translated = response;
            }
            translated = Regex.Unescape(translated.Replace("\":\"", "").Replace("\",\"", ""));
            return translated;
        }

        /// <summary>
        /// Returns num characters drawn from digits and ASCII letters, and num 0 gives an empty
        /// string. Seeding from a new Guid's hash gives each call its own seed rather than one
        /// taken from the clock.
        /// </summary>
        public static string RandChar(int num)
        {
            string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            string randChars = "";
            int index = 0;
            Random random = new Random(Guid.NewGuid().GetHashCode());
            for (int i = 0; i < num; i++)
            {
                index = random.Next(chars.Length);
                randChars = string.Concat(randChars, chars[index].ToString());
            }
            return randChars;
        }
    }
}
