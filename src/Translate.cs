/*
 * Routes translation requests to one of several backends by a type name. The static constructor
 * reads the default type from the SelectTranslate attribute of the root Translate element in
 * Configuration\Translate.xml under the application base directory. It keeps "inner" if the file
 * is absent or any step throws. Both AutoTranslate overloads turn an empty direction into "cn-en"
 * and dispatch to GoogleTranslate, BingTranslate or YouDaoTranslate. They return an empty string
 * for an unknown type.
 */
using System;
using System.IO;
using System.Xml;

namespace Cylatra.Chinese
{
    public class Translate
    {
        public static string path;

        private static string cn2en;

        /// <summary>
        /// Public and writable, so callers can switch backend at run time. A file without the
        /// attribute sets it to an empty string, which AutoTranslate treats as unknown.
        /// </summary>
        public static string TranslateType;

        static Translate()
        {
            Translate.path = AppDomain.CurrentDomain.BaseDirectory + "Configuration\\Translate.xml";
            Translate.cn2en = "cn-en";
            Translate.TranslateType = "inner";
            try
            {
                if (File.Exists(Translate.path))
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // With no resolver, DTDs and external entities referenced by the file are not
                    // fetched.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(Translate.path);
                    XmlElement xmlElement = (XmlElement)xmlDocument.SelectSingleNode("Translate");
                    Translate.TranslateType = xmlElement.GetAttribute("SelectTranslate");
                }
            }
            catch
            {
            }
        }

        public Translate()
        { }
        
        /// <summary>
        /// Uses the configured TranslateType. "inner" yields a fixed Chinese notice that the
        /// built-in translator is no longer offered, not a translation.
        /// </summary>
        public static string AutoTranslate(string content, string direction)
        {
            if (string.IsNullOrEmpty(direction))
            {
                direction = Translate.cn2en;
            }
            string translateType = Translate.TranslateType;
            if (translateType != null)
            {
                if (translateType == "inner")
                {
                    return "内置翻译功能已取消";
                }
                else if (translateType == "google")
                {
                    return GoogleTranslate.AutoTranslate(content, direction);
                }
                else if (translateType == "bing")
                {
                    return BingTranslate.AutoTranslate(content, direction);
                }
                else if (translateType == "youdao")
                {
                    return YouDaoTranslate.AutoTranslate(content, direction);
                }
            }
            // Reached for a null or unrecognized type; the names are compared case-sensitively.
            return "";
        }

        /// <summary>
        /// Works like the other overload but takes the type as a parameter. "inner" is remapped to
        /// "google" before dispatch, so it reaches GoogleTranslate here.
        /// </summary>
        public static string AutoTranslate(string content, string direction, string selectTranslateType)
        {
            if (selectTranslateType == "inner")
            {
                selectTranslateType = "google";
            }
          

            if (string.IsNullOrEmpty(direction))
            {
                direction = Translate.cn2en;
            }
            if (selectTranslateType != null)
            {
                if (selectTranslateType == "inner")
                {
                    return "内置翻译功能已取消";
                }
                else if (selectTranslateType == "google")
                {
                    return GoogleTranslate.AutoTranslate(content, direction);
                }
                else if (selectTranslateType == "bing")
                {
                    return BingTranslate.AutoTranslate(content, direction);
                }
                else if (selectTranslateType == "youdao")
                {
                    return YouDaoTranslate.AutoTranslate(content, direction);
                }
            }
            return "";
        }
    }
}
