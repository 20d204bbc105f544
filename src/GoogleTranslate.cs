/*
 * Translates text through Google's translate web endpoint. AutoTranslate turns the direction into
 * a language pair for Translatecol. Translatecol holds one static lock, keeps calls at least a
 * second apart, and calls googletranslate up to three times. It then extracts the translated
 * sentences with getInside and strips tags and entities. googletranslate picks a random host from
 * hosts for each request and returns null on any exception, which is what drives the retries.
 * DiclanguageGoogle maps Chinese language names to codes, most of them with a leading space that
 * googletranslate trims off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Cylatra.Http;

namespace Cylatra.Chinese
{
    public class GoogleTranslate
    {
        private static Dictionary<string, string> diclanguageGoogle = new Dictionary<string, string>();

        public GoogleTranslate()
        {
        }

        /// <summary>
        /// Filled on first read while empty, so the Add calls never see a duplicate key. A set
        /// replaces the whole map.
        /// </summary>
        public static Dictionary<string, string> DiclanguageGoogle
        {
            get
            {
                if (diclanguageGoogle.Count > 0)
                {
                    return diclanguageGoogle;
                }
                diclanguageGoogle.Add("阿尔巴尼亚语", "sq");
                diclanguageGoogle.Add("阿拉伯语", " ar");
                diclanguageGoogle.Add("阿塞拜疆语", " az");
                diclanguageGoogle.Add("爱尔兰语", " ga");
                diclanguageGoogle.Add("爱沙尼亚语", " et");
                diclanguageGoogle.Add("巴斯克语", " eu");
                diclanguageGoogle.Add("白俄罗斯语", " be");
                diclanguageGoogle.Add("保加利亚语", " bg");
                diclanguageGoogle.Add("冰岛语", " is");
                diclanguageGoogle.Add("波兰语", " pl");
                diclanguageGoogle.Add("波斯尼亚语", " bs");
                diclanguageGoogle.Add("波斯语", " fa");
                diclanguageGoogle.Add("布尔语(南非荷兰语)", " af");
                diclanguageGoogle.Add("丹麦语", " da");
                diclanguageGoogle.Add("德语", " de");
                diclanguageGoogle.Add("俄语", " ru");
                diclanguageGoogle.Add("法语", " fr");
                diclanguageGoogle.Add("菲律宾语", " tl");
                diclanguageGoogle.Add("芬兰语", " fi");
                diclanguageGoogle.Add("高棉语", " km");
                diclanguageGoogle.Add("格鲁吉亚语", " ka");
                diclanguageGoogle.Add("古吉拉特语", " gu");
                diclanguageGoogle.Add("海地克里奥尔语", " ht");
                diclanguageGoogle.Add("韩语", " ko");
                diclanguageGoogle.Add("荷兰语", " nl");
                diclanguageGoogle.Add("加利西亚语", " gl");
                diclanguageGoogle.Add("加泰罗尼亚语", " ca");
                diclanguageGoogle.Add("捷克语", " cs");
                diclanguageGoogle.Add("卡纳达语", " kn");
                diclanguageGoogle.Add("克罗地亚语", " hr");
                diclanguageGoogle.Add("拉丁语", " la");
                diclanguageGoogle.Add("拉脱维亚语", " lv");
                diclanguageGoogle.Add("老挝语", " lo");
                diclanguageGoogle.Add("立陶宛语", " lt");
                diclanguageGoogle.Add("罗马尼亚语", " ro");
                diclanguageGoogle.Add("马耳他语", " mt");
                diclanguageGoogle.Add("马拉地语", " mr");
                diclanguageGoogle.Add("马来语", " ms");
                diclanguageGoogle.Add("马其顿语", " mk");
                diclanguageGoogle.Add("孟加拉语", " bn");
                diclanguageGoogle.Add("苗语", " hmn");
                diclanguageGoogle.Add("挪威语", " no");
                diclanguageGoogle.Add("葡萄牙语", " pt");
                diclanguageGoogle.Add("日语", " ja");
                diclanguageGoogle.Add("瑞典语", " sv");
                diclanguageGoogle.Add("塞尔维亚语", " sr");
                diclanguageGoogle.Add("世界语", " eo");
                diclanguageGoogle.Add("斯洛伐克语", " sk");
                diclanguageGoogle.Add("斯洛文尼亚语", " sl");
                diclanguageGoogle.Add("斯瓦希里语", " sw");
                diclanguageGoogle.Add("宿务语", " ceb");
                diclanguageGoogle.Add("泰卢固语", " te");
                diclanguageGoogle.Add("泰米尔语", " ta");
                diclanguageGoogle.Add("泰语", " th");
                diclanguageGoogle.Add("土耳其语", " tr");
                diclanguageGoogle.Add("威尔士语", " cy");
                diclanguageGoogle.Add("乌尔都语", " ur");
                diclanguageGoogle.Add("乌克兰语", " uk");
                diclanguageGoogle.Add("希伯来语", " iw");
                diclanguageGoogle.Add("希腊语", " el");
                diclanguageGoogle.Add("西班牙语", " es");
                diclanguageGoogle.Add("匈牙利语", " hu");
                diclanguageGoogle.Add("亚美尼亚语", " hy");
                diclanguageGoogle.Add("意大利语", " it");
                diclanguageGoogle.Add("意第绪语", " yi");
                diclanguageGoogle.Add("印地语", " hi");
                diclanguageGoogle.Add("印尼语", " id");
                diclanguageGoogle.Add("印尼爪哇语", " jw");
                diclanguageGoogle.Add("英语", " en");
                diclanguageGoogle.Add("越南语", " vi");
                diclanguageGoogle.Add("中文", " zh-CN");
                return GoogleTranslate.diclanguageGoogle;
            }
            set
            {
                GoogleTranslate.diclanguageGoogle = value;
            }
        }

        /// <summary>
        /// Base addresses filled by the static constructor; googletranslate picks one at random for
        /// each request.
        /// </summary>
        private static string[] hosts;

        static GoogleTranslate()
        {
            GoogleTranslate.hosts = new string[] { "http://translate.google.cn/", "http://translate.google.com", "http://translate.google.com.hk", "http://translate.google.com.tw", "http://translate.google.ae", "http://translate.google.com.af", "http://translate.google.com.ag", "http://translate.google.com.ai", "http://translate.google.am", "http://translate.google.com.ar", "http://translate.google.as", "http://translate.google.at", "http://translate.google.com.au", "http://translate.google.az", "http://translate.google.ba", "http://translate.google.com.bd", "http://translate.google.be", "http://translate.google.bg", "http://translate.google.com.bh", "http://translate.google.bi", "http://translate.google.com.bn", "http://translate.google.com.bo", "http://translate.google.com.br", "http://translate.google.bs", "http://translate.google.co.bw", "http://translate.google.com.by", "http://translate.google.com.bz", "http://translate.google.ca", "http://translate.google.cd", "http://translate.google.cg", "http://translate.google.ch", "http://translate.google.ci", "http://translate.google.co.ck", "http://translate.google.cl", "http://translate.google.com.co", "http://translate.google.co.cr", "http://translate.google.com.cu", "http://translate.google.cz", "http://translate.google.de", "http://translate.google.dj", "http://translate.google.dk", "http://translate.google.dm", "http://translate.google.com.do", "http://translate.google.com.ec", "http://translate.google.ee", "http://translate.google.com.eg", "http://translate.google.es", "http://translate.google.com.et", "http://translate.google.com.fj", "http://translate.google.fm", "http://translate.google.fr", "http://translate.google.ge", "http://translate.google.gg", "http://translate.google.com.gi", "http://translate.google.gl", "http://translate.google.gm", "http://translate.google.gp", "http://translate.google.gr", "http://translate.google.com.gt", "http://translate.google.gy", "http://translate.google.hr", "http://translate.google.ht", "http://translate.google.hu", "http://translate.google.co.id", "http://translate.google.ie", "http://translate.google.co.il", "http://translate.google.im", "http://translate.google.co.in", "http://translate.google.is", "http://translate.google.it", "http://translate.google.je", "http://translate.google.com.jm", "http://translate.google.jo", "http://translate.google.co.jp", "http://translate.google.co.ke", "http://translate.google.com.kh", "http://translate.google.ki", "http://translate.google.kg", "http://translate.google.co.kr", "http://translate.google.kz", "http://translate.google.la", "http://translate.google.li", "http://translate.google.lk", "http://translate.google.co.ls", "http://translate.google.lt", "http://translate.google.lu", "http://translate.google.lv", "http://translate.google.com.ly", "http://translate.google.co.ma", "http://translate.google.md", "http://translate.google.mn", "http://translate.google.ms", "http://translate.google.com.mt", "http://translate.google.mu", "http://translate.google.mv", "http://translate.google.mw", "http://translate.google.com.mx", "http://translate.google.com.na" };
        }

        /// <summary>
        /// The language pair AutoTranslate hands to Translatecol; one for each thread, so
        /// concurrent callers keep their own.
        /// </summary>
        [ThreadStatic]
        private static string[] languagePair = null;

        /// <summary>
        /// Shared generator used to pick a host.
        /// </summary>
        static Random random = new Random();

        /// <summary>
        /// Time of the last successful translation, held as ticks in a TimeSpan. It starts at type
        /// initialization, so a first call made within a second of that also waits.
        /// </summary>
        static TimeSpan lastTranslated = new TimeSpan(DateTime.Now.Ticks);

        /// <summary>
        /// Guards the spacing, the retries and the lastTranslated update in Translatecol.
        /// </summary>
        private static object myLock = new object();

        /// <summary>
        /// "cn-en" maps to zh-CN to en, and any other direction is split on '&gt;' with no trimming
        /// here. The codes are trimmed later in googletranslate.
        /// </summary>
        public static string AutoTranslate(string content, string direction)
        {
            if (direction == "cn-en")
            {
                GoogleTranslate.languagePair = new string[] { "zh-CN", "en" };
            }
            else
            {
                languagePair = direction.Split(new char[] { '>' });
            }
            // Direction is "cn-en" or "from>to"; a form without '>' leaves languagePair with one
            // element and indexing [1] throws.
            return GoogleTranslate.Translatecol(content, GoogleTranslate.languagePair[0], GoogleTranslate.languagePair[1]);
        }


        /// <summary>
        /// Input that is empty or only whitespace comes back unchanged without a request, and a
        /// null han throws on Trim. Otherwise the result is the cleaned translation, or an empty
        /// string after three failed attempts.
        /// </summary>
        public static string Translatecol(string han, string f, string t)
        {
            string result;
            if (han.Trim() == "")
            {
                result = han;
            }
            else
            {
                string str = null;
                // The lock serializes all Google calls, so the spacing and the lastTranslated update
                // below hold across threads.
                lock (GoogleTranslate.myLock)
                {
                    TimeSpan now = new TimeSpan(DateTime.Now.Ticks);
                    // Duration keeps the gap positive even if the clock has moved backwards.
                    TimeSpan elapsed = now.Subtract(GoogleTranslate.lastTranslated).Duration();
                    // A gap under a second makes the thread sleep out the rest plus a random 0 to
                    // 1000 ms. For example, 400 ms elapsed gives -600, so the sleep is 600 ms plus
                    // up to 1000 more.
                    int millisecondsPastSecond = (int)elapsed.TotalMilliseconds - 1000;
                    if (millisecondsPastSecond < 0)
                    {
                        Thread.Sleep(Math.Abs(millisecondsPastSecond) + (new Random(Guid.NewGuid().GetHashCode())).Next(0, 1001));
                    }
                    // Retries happen only on null, which googletranslate returns when its request
                    // throws. Any non-null reply ends the loop, even one that getInside cannot
                    // parse.
                    for (int i = 0; str == null && i < 3; i++)
                    {
                        str = GoogleTranslate.googletranslate(han, f, t);
                    }
                    if (str == null)
                    {
                        // After three failures the result is empty and lastTranslated is not
                        // updated.
                        result = "";
                    }
                    else
                    {
                        // The translated sentences of the first array are joined in order.
                        str = GoogleTranslate.getInside(str);
                        if (str != "")
                        {
                            str = str.Replace("<br>", "");
                            str = Text.NoHTML(str);
                            str = HttpUtility.HtmlDecode(str);
                            // One Replace pass leaves "</ " behind when several spaces follow; for
                            // example "</  p" becomes "</ p". The loop therefore repeats until
                            // none remain.
                            while (str.IndexOf("</ ") > -1)
                            {
                                str = str.Replace("</ ", "</");
                            }
                        }
                        // Only for zh-CN to en, compared case-insensitively. Each Han character
                        // still in the output, U+4E00 to U+9FA5 (the same range in both patterns),
                        // is replaced by Dic.GB2PinYin's result for it with a space on each side.
                        if (Regex.IsMatch(str, "[\\u4e00-\\u9fa5]") && (f.ToLower() == "zh-cn" && t.ToLower() == "en"))
                        {
                            string hanChars = Regex.Replace(str, "[^一-龥]", "");
                            for (int j = 0; j < hanChars.Length; j++)
                            {
                                string hanChar = hanChars[j].ToString();
                                // Skips a character that an earlier occurrence of the same
                                // character has already replaced throughout.
                                if (str.IndexOf(hanChar) > -1)
                                {
                                    string pinyin = Dic.GB2PinYin(hanChar, 3, "", false, 0);
                                    str = str.Replace(hanChar, string.Concat(" ", pinyin, " "));
                                }
                            }
                        }
                        // Updated only on success, so after a failure the next call is spaced from
                        // the last success.
                        GoogleTranslate.lastTranslated = new TimeSpan(DateTime.Now.Ticks);
                        result = str;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// f and t are trimmed, which removes the leading spaces of the dictionary codes, and han
        /// goes URL-encoded as UTF-8 in q. The request runs twice: after the first, CookieGet is
        /// copied to CookiePost, and the reply to the second is the one returned.
        /// </summary>
        private static string googletranslate(string han, string f, string t)
        {
            string resHtml;
            try
            {
                f = f.Trim();
                t = t.Trim();
                HttpProc httpProc = new HttpProc()
                {
                    WebProxy = WebRequest.DefaultWebProxy,
                    Address = string.Concat(new string[] { GoogleTranslate.hosts[GoogleTranslate.random.Next(GoogleTranslate.hosts.Length)], "/translate_a/t?client=t&sl=", f, "&tl=", t, "&hl=", f, "&sc=2&ie=UTF-8&oe=UTF-8&oc=5&prev=conf&psl=", f, "&ptl=", t, "&otf=1&it=sel.6068,srcd_gms.2636&ssel=4&tsel=0&q=", HttpUtility.UrlEncode(han, Encoding.UTF8) })
                };
                httpProc.Encoding = Encoding.UTF8;
                httpProc.Proc();
                httpProc.CookiePost = httpProc.CookieGet;
                httpProc.Proc();
                resHtml = httpProc.ResHtml;
            }
            catch
            {
                resHtml = null;
            }
            return resHtml;
        }

        private static string getInside(string html)
        {
            string content;
            // Each sentence is an array whose first string is its translation, escapes included.
            Regex regex = new Regex("\\[\\[(?:\\[\"(?<content>(?:[^\"\\\\]|\\\\.)*)\"(?:\"(?:[^\"\\\\]|\\\\.)*\"|[^\"\\[\\]])*\\],?)+");
            Match match = regex.Match(html);
            if (!match.Success)
            {
                content = "";
            }
            else
            {
                // All captures of the repeated group are joined in order and then unescaped. For
                // example, [[["Hello","你好"],["World","世界"]] captures Hello and World, giving
                // HelloWorld.
                content = Regex.Unescape(string.Concat(match.Groups["content"].Captures.Cast<Capture>().Select(capture => capture.Value)));
            }
            return content;
        }

    }
}
