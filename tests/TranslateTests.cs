/*
 * Checks the translators and the pinyin conversion against a local TranslateServer that every test
 * sets as the default web proxy, so provider requests go to it rather than out. Cases that depend
 * on Translate's settings file run in separate AppDomains with their own base directories. The
 * pinyin case calls Dic directly and needs no server.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Cylatra.Chinese;
using Cylatra.Stubs;
using Xunit;

// Google and Bing keep static state and sleep between calls, and the proxy setting is global.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cylatra.Chinese.Tests
{
    public class TranslateTests
    {
        /// <summary>
        /// Started once for the whole class; later code reads its port back from Server.Port rather
        /// than using the constructor argument.
        /// </summary>
        private static readonly TranslateServer Server = StartServer();

        private static TranslateServer StartServer()
        {
            TranslateServer server = new TranslateServer(0);
            server.Start();
            return server;
        }

        public TranslateTests()
        {
            // xUnit makes a new instance for each test, so this restores the proxy that
            // GoogleGivesEmptyAfterThreeFailedTries points at a closed port.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Server.Port);
        }

        [Fact]
        public void ConfiguredProviderTranslatesAndInnerGivesFixedMessage()
        {
            // The first case reads the settings file in the test's own output directory.
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            Assert.Equal("hello，world", TranslateInDomain(bin + "/", "你好，世界"));

            // Copies the test binaries into a fresh directory so the new domain can load its
            // assemblies from there; only top-level files are copied, so the Configuration folder
            // is made anew with a settings file that selects "inner".
            string innerBin = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(innerBin, "Configuration"));
            foreach (string file in Directory.GetFiles(bin))
            {
                File.Copy(file, Path.Combine(innerBin, Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(innerBin, "Configuration", "Translate.xml"), "<Translate SelectTranslate=\"inner\" />");
            Assert.Equal("内置翻译功能已取消", TranslateInDomain(innerBin + "/", "你好，世界"));
            Directory.Delete(innerBin, true);
        }

        /// <summary>
        /// Translate's static constructor reads the settings once per AppDomain from its base
        /// directory, so each case runs in a domain of its own.
        /// </summary>
        private static string TranslateInDomain(string baseDirectory, string text)
        {
            AppDomain domain = AppDomain.CreateDomain("settings", null, new AppDomainSetup { ApplicationBase = baseDirectory });
            try
            {
                // The callback runs inside the other domain, so the port and text go in through
                // domain data and the result comes back the same way.
                domain.SetData("port", Server.Port);
                domain.SetData("text", text);
                domain.DoCallBack(() =>
                {
                    AppDomain current = AppDomain.CurrentDomain;
                    // The default proxy is per domain, so the new domain needs it set again.
                    WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", (int)current.GetData("port"));
                    current.SetData("result", Translate.AutoTranslate((string)current.GetData("text"), ""));
                });
                return (string)domain.GetData("result");
            }
            finally
            {
                // Unloading in finally releases the domain even when the callback throws.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void CallerNamedProviderTranslates()
        {
            Assert.Equal("hello world", Translate.AutoTranslate("你好世界", "cn-en", "google"));
            Assert.Equal("hello world", Translate.AutoTranslate("你好世界", "cn-en", "bing"));
            Assert.Equal("hello world", Translate.AutoTranslate("你好世界", "cn-en", "youdao"));
            Assert.Equal("hello world", Translate.AutoTranslate("你好世界", null, "inner"));
            // Expects an empty string, not an exception, for a provider name it does not
            // recognise.
            Assert.Equal("", Translate.AutoTranslate("你好世界", "cn-en", "baidu"));
        }

        [Fact]
        public void GoogleWritesUnknownChineseAsPinyinAndKeepsBlankText()
        {
            Assert.Equal("hello Bei  Jing ", GoogleTranslate.AutoTranslate("你好北京", "cn-en"));
            Assert.Equal("hello。thank you。", GoogleTranslate.AutoTranslate("你好。谢谢。", "cn-en"));
            Assert.Equal(" \t", GoogleTranslate.Translatecol(" \t", "zh-CN", "en"));
        }

        [Fact]
        public void GoogleGivesEmptyAfterThreeFailedTries()
        {
            // Starting and then stopping a server leaves a port with nothing listening on it, so
            // every request through that proxy fails.
            TranslateServer closed = new TranslateServer(0);
            closed.Start();
            int port = closed.Port;
            closed.Stop();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            Assert.Equal("", Translate.AutoTranslate("你好", "cn-en", "google"));
        }

        [Fact]
        public void BingKeepsLineBreaksTabsAndJoinsChunks()
        {
            Assert.Equal("hello\r\nworld\tfriend", Translate.AutoTranslate("你好\r\n世界\t朋友", "cn-en", "bing"));
            Assert.Equal("friend#1", Translate.AutoTranslate("朋友#1", "cn-en", "bing"));
            // 2500 characters go out as chunks of 1000 and 1500; the last sentence ends the second.
            string longText = string.Concat(string.Concat(Enumerable.Repeat("你好世界。", 499)), "谢谢朋友。");
            string expected = string.Concat(string.Concat(Enumerable.Repeat("hello world。", 499)), "thank you friend。");
            Assert.Equal(expected, Translate.AutoTranslate(longText, "cn-en", "bing"));
        }

        [Fact]
        public void YouDaoKeepsLinesAndSendsDirection()
        {
            Assert.Equal("hello\r\nworld", Translate.AutoTranslate("你好\r\n世界", "cn-en", "youdao"));
            // YouDao turns "en>zh-CN" into "en2zh-CN", then "EN2ZH-CN", then "EN2ZH_CN" as the
            // request type.
            Assert.Equal("你好 世界", Translate.AutoTranslate("hello world", "en>zh-CN", "youdao"));
        }

        [Fact]
        public void LanguageTablesHoldCodes()
        {
            Assert.Equal(" en", GoogleTranslate.DiclanguageGoogle["英语"]);
            Assert.Equal("zh-CHS", BingTranslate.DiclanguageBing["简体中文"]);
        }

        [Fact]
        public void PinyinFollowsGB2312SyllableBoundaries()
        {
            // 澳 is the last "ao" before 芭 opens "ba"; 座 is the last level-1 hanzi; 镕 is level 2.
            Assert.Equal(" Ao  Ba  Zuo 镕", Dic.GB2PinYin(" 澳  芭  座 镕", 3, "", false, 0));
        }
    }
}
