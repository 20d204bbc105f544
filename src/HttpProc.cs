using System;
using System.IO;
using System.Net;
using System.Text;

namespace Cylatra.Http
{
    /// <summary>
    /// Sends a GET to Address and keeps the answer's body and the cookies it set; the
    /// translators call it once per request and read ResHtml afterwards.
    /// </summary>
    public class HttpProc
    {
        public HttpProc()
        {
        }

        public string Address { get; set; }

        /// <summary>
        /// While unset the request keeps the default proxy.
        /// </summary>
        public IWebProxy WebProxy { get; set; }

        /// <summary>
        /// How the answer is read; UTF-8 while unset.
        /// </summary>
        public Encoding Encoding { get; set; }

        /// <summary>
        /// Cookies sent with the request, as "name=value; name=value".
        /// </summary>
        public string CookiePost { get; set; }

        /// <summary>
        /// The cookies known after the last answer, in the form CookiePost takes.
        /// </summary>
        public string CookieGet { get; set; }

        public string ResHtml { get; set; }

        /// <summary>
        /// A failed request throws; the callers decide whether to retry.
        /// </summary>
        public void Proc()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.Address);
            request.Method = "GET";
            if (this.WebProxy != null)
            {
                request.Proxy = this.WebProxy;
            }
            request.CookieContainer = new CookieContainer();
            if (!string.IsNullOrEmpty(this.CookiePost))
            {
                request.CookieContainer.SetCookies(request.RequestUri, this.CookiePost.Replace(';', ','));
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), this.Encoding ?? Encoding.UTF8))
            {
                this.ResHtml = reader.ReadToEnd();
            }
            this.CookieGet = request.CookieContainer.GetCookieHeader(request.RequestUri);
        }
    }
}
