/*
 * Wraps an HttpClient built over a RequestHandler, exposing the handler's headers and cookie
 * container and setting its Accept and Authorization before posts. Every call blocks on Result.
 * DownLoadDatas, GetWebFileSize and PostJsonString turn any exception into false, -1 or an empty
 * string, while WxPostJsonString lets exceptions through.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;

namespace ZalnoLia
{
    public class WebClient : IDisposable
    {
        private readonly HttpClient client = null;
        public RequestHandler Handler { get; }
        public Dictionary<string, string> Headers => Handler.Headers;
        public CookieContainer Cookie => Handler.cookie;
        /// <summary>
        /// Used only to encode the request bodies of the two post methods.
        /// </summary>
        public Encoding Encoding { get; set; } = Encoding.UTF8;
        public WebClient(TimeSpan? requestTimeout = null, Uri baseUri = null)
        {
            Handler = new RequestHandler();
            client = new HttpClient(Handler)
            {
                BaseAddress = baseUri
            };
            // Without a value, HttpClient keeps its default timeout of 100 seconds.
            if (requestTimeout != null)
            {
                client.Timeout = requestTimeout.Value;
            }
        }


        /// <summary>
        /// 下载数据
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="srcdatas">数据属性</param>
        /// <returns>状态</returns>
        public bool DownLoadDatas(Uri uri, out byte[] srcdatas)
        {
            srcdatas = null;
            try
            {
                // Non-success statuses throw here and are caught below, so they also return false.
                var res = client.GetAsync(uri).Result.EnsureSuccessStatusCode();
                srcdatas = res.Content.ReadAsByteArrayAsync().Result;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取网络文件大小
        /// </summary>
        /// <param name="uri"></param>
        /// <returns>文件大小</returns>
        public long GetWebFileSize(Uri uri)
        {
            try
            {
                var res = client.GetAsync(uri).Result;
                // Issues a full GET with no status check, and a missing Content-Length gives -1
                // just like a failure.
                return res.Content.Headers.ContentLength ?? -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// 向url发送一个json字符串,返回为字符串
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="json"></param>
        public string PostJsonString(Uri uri, string json)
        {
            try
            {
                // The value stays on the shared handler after this call.
                Handler.Accept = "application/json";
                // The status is not checked, so the body of an error response is returned as text.
                var res = client.PostAsync(uri, new StringContent(json, Encoding, "application/json")).Result;
                return res.Content.ReadAsStringAsync().Result;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 以授权方式发送json数据
        /// </summary>
        /// <param name="dts"></param>
        public string WxPostJsonString(Uri uri, string dts, string authorization)
        {
            // The authorization value likewise stays on the shared handler after this call.
            Handler.Authorization = authorization;
            Handler.Accept = "application/json";
            var con = new StringContent(dts, Encoding, "application/json");
            var response = client.PostAsync(uri, con).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            // An HttpClient built with a handler disposes that handler too.
            client.Dispose();
        }
    }
}
