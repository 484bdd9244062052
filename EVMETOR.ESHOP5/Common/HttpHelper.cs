using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// HTTP 请求
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// 表单 POST（application/x-www-form-urlencoded），返回应答正文
        /// </summary>
        public static string Post(string url, Dictionary<string, object> data)
        {
            string body = data == null ? string.Empty
                : string.Join("&", data.Select(kv => WebUtility.UrlEncode(kv.Key) + "=" + WebUtility.UrlEncode(kv.Value == null ? string.Empty : kv.Value.ToString())));
            return Send(url, body, "application/x-www-form-urlencoded;charset=utf-8");
        }

        /// <summary>
        /// JSON POST，返回应答正文
        /// </summary>
        public static string PostJson(string url, string json)
        {
            return Send(url, json, "application/json;charset=utf-8");
        }

        private static string Send(string url, string body, string contentType)
        {
            HttpWebRequest rq = (HttpWebRequest)WebRequest.Create(url);
            rq.Method = "POST";
            rq.ContentType = contentType;
            rq.Timeout = 30000;
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
            rq.ContentLength = bytes.Length;
            using (Stream s = rq.GetRequestStream())
            {
                s.Write(bytes, 0, bytes.Length);
            }
            using (WebResponse wp = rq.GetResponse())
            using (StreamReader sr = new StreamReader(wp.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
