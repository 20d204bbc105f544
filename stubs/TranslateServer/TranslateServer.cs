// Stand-in for the web translators that Cylatra.Chinese calls (Google's, Bing's translator page,
// Microsoft's translator API and YouDao's), which can't be reached from here. It listens on
// 127.0.0.1 as an HTTP proxy, so the library reaches it through http_proxy with no address
// changed, and answers those four requests in the form the library parses; anything else gets 404.
// The "translation" is a plain word-for-word replacement from glossary.txt beside it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace Cylatra.Stubs
{
    public class TranslateServer
    {
        private readonly TcpListener listener;

        private readonly HashSet<string> appIds = new HashSet<string>();

        /// <summary>
        /// Glossary pairs as { Chinese, English }, longest Chinese first and longest English first.
        /// </summary>
        private readonly string[][] toEnglish;

        private readonly string[][] toChinese;

        public TranslateServer(int port)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "glossary.txt");
            string[][] pairs = File.ReadAllLines(file, Encoding.UTF8).Where(line => line.Contains('\t')).Select(line => line.Split('\t')).ToArray();
            this.toEnglish = pairs.OrderByDescending(pair => pair[0].Length).ToArray();
            this.toChinese = pairs.OrderByDescending(pair => pair[1].Length).ToArray();
            this.listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            this.listener.Stop();
        }

        public static void Main(string[] args)
        {
            TranslateServer server = new TranslateServer(args.Length > 0 ? int.Parse(args[0]) : 8080);
            server.Start();
            Console.WriteLine("Translate stand-in listening on http://127.0.0.1:{0}", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = this.listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => this.Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string target = reader.ReadLine().Split(' ')[1];
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    if (target.StartsWith("/") && line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                    {
                        target = string.Concat("http://", line.Substring(5).Trim(), target);
                    }
                }
                string body = this.Answer(target);
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                string head = string.Concat("HTTP/1.1 ", body == null ? "404 Not Found" : "200 OK",
                    "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: ", bytes.Length,
                    "\r\nSet-Cookie: NID=", Guid.NewGuid().ToString("N"), "; path=/\r\nConnection: close\r\n\r\n");
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// The body answering an absolute request address, or null for one it doesn't serve.
        /// </summary>
        private string Answer(string target)
        {
            int queryStart = target.IndexOf('?');
            Uri uri = new Uri(queryStart < 0 ? target : target.Substring(0, queryStart));
            NameValueCollection query = HttpUtility.ParseQueryString(queryStart < 0 ? "" : target.Substring(queryStart + 1), Encoding.UTF8);
            string address = string.Concat(uri.Host, uri.AbsolutePath);
            if (address.StartsWith("translate.google.") && uri.AbsolutePath == "/translate_a/t")
            {
                // One array for each sentence, as the service answers.
                IEnumerable<string> sentences = Regex.Split(query["q"] ?? "", "(?<=[。.!?！？])").Where(src => src != "").Select(src =>
                    string.Format("[\"{0}\",\"{1}\"]", Json(this.Translate(src, query["tl"], query["sl"])), Json(src)));
                return string.Format("[[{0}],null,\"{1}\"]", string.Join(",", sentences), query["sl"]);
            }
            if (address == "www.bing.com/translator/")
            {
                string appId = Guid.NewGuid().ToString("N");
                lock (this.appIds)
                {
                    this.appIds.Add(appId);
                }
                // The page served here holds nothing but the script line carrying the app id,
                // while Bing's real translator page is a full web page.
                return string.Concat("<html><script>Default.Constants.RTTAppID = '", appId, "';</script></html>");
            }
            if (address == "api.microsofttranslator.com/v2/ajax.svc/TranslateArray2")
            {
                lock (this.appIds)
                {
                    if (!this.appIds.Contains((query["appId"] ?? "").Trim('"')))
                    {
                        return "_mste7(\"ArgumentException: Invalid appId\")";
                    }
                }
                string text = Regex.Unescape(Regex.Replace(query["texts"] ?? "", "^\\[\"|\"\\]$", ""));
                string translated = this.Translate(text, (query["to"] ?? "").Trim('"'));
                return string.Format("_mstc7([{{\"From\":\"\",\"OriginalTextSentenceLengths\":[{0}],\"TranslatedText\":\"{1}\",\"TranslatedTextSentenceLengths\":[{2}]}}])", text.Length, Json(translated), translated.Length);
            }
            if (address == "fanyi.youdao.com/translate")
            {
                string type = query["type"] ?? "";
                if (type.IndexOf('2') < 0 || type != type.ToUpperInvariant())
                {
                    return "{\"errorCode\":40}";
                }
                string to = type.Substring(type.IndexOf('2') + 1);
                IEnumerable<string> lines = Regex.Split(query["i"] ?? "", "\r?\n").Select(src =>
                    string.Format("[{{\"src\":\"{0}\",\"tgt\":\"{1}\"}}]", Json(src), Json(this.Translate(src, to))));
                return string.Format("{{\"type\":\"{0}\",\"errorCode\":0,\"translateResult\":[{1}]}}", Json(type), string.Join(",", lines));
            }
            return null;
        }

        /// <summary>
        /// Replaces the glossary's words, longest first, toward English ("en") or Chinese (a code
        /// starting with "zh"); any other target, a source that isn't the glossary's other side, and
        /// any word it doesn't know, stay as they are. No source means the service detects it.
        /// </summary>
        private string Translate(string text, string to, string source = null)
        {
            to = to.ToLowerInvariant();
            bool chinese = to.StartsWith("zh");
            if ((!chinese && to != "en") || (!string.IsNullOrEmpty(source) && !source.ToLowerInvariant().StartsWith(chinese ? "en" : "zh")))
            {
                // Any target other than English or Chinese comes back untranslated in this stub,
                // while the real services also translate into their other supported languages.
                return text;
            }
            int from = chinese ? 1 : 0;
            StringBuilder result = new StringBuilder();
            // The answer is a word-for-word swap of glossary entries, so word order, grammar and
            // unknown words stay as in the source, unlike a real translation service, which
            // renders whole sentences in the target language.
            for (int i = 0; i < text.Length;)
            {
                string[] pair = (chinese ? this.toChinese : this.toEnglish).FirstOrDefault(p =>
                    string.Compare(text, i, p[from], 0, p[from].Length, StringComparison.OrdinalIgnoreCase) == 0);
                if (pair == null)
                {
                    result.Append(text[i++]);
                    continue;
                }
                // English words that meet get a space between them.
                if (!chinese && result.Length > 0 && result[result.Length - 1] < 128 && char.IsLetter(result[result.Length - 1]))
                {
                    result.Append(' ');
                }
                result.Append(pair[1 - from]);
                i += pair[from].Length;
            }
            return result.ToString();
        }

        private static string Json(string text)
        {
            return HttpUtility.JavaScriptStringEncode(text);
        }
    }
}
