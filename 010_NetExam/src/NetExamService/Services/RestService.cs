/*
 * Sends JSON POST or plain GET requests with the process's default credentials and returns a
 * RestAnswer instead of throwing on web errors. On success it records the status code and the
 * response body text. On a WebException it records the exception status and any HTTP status code,
 * then logs the error.
 */
using System.IO;
using System.Net;
using System.Text;
using NLog;

namespace Dorleria.NetExam.Service
{
    public class RestService : IRestService
    {
        private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();

        public RestAnswer SendPostRequest(string url, string dataJson)
        {
            var strRez = new RestAnswer();

            // The request is created outside the try, so an invalid URL throws to the caller
            // instead of being recorded in the answer.
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            try
            {
                webRequest.Credentials = CredentialCache.DefaultCredentials;
                webRequest.Method = "POST";
                // The length is the UTF-8 byte count, not the character count. For example,
                // "héllo" is 5 characters but 6 bytes. It must match exactly what the writer below
                // emits.
                webRequest.ContentLength = Encoding.UTF8.GetByteCount(dataJson);
                webRequest.ContentType = "application/json";

                // UTF8Encoding(false) writes no byte-order mark; with one, three extra bytes would
                // exceed the declared ContentLength and the write would fail.
                using (var writer = new StreamWriter(webRequest.GetRequestStream(), new UTF8Encoding(false)))
                {
                    writer.Write(dataJson);
                }

                // GetResponse throws WebException for protocol errors such as 404 or 500, so those
                // codes reach the catch block below.
                using (var response = webRequest.GetResponse())
                {
                    strRez.StatusCode = ((HttpWebResponse)response).StatusCode;

                    using (var stream = response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (var sr = new StreamReader(stream))
                            {
                                strRez.Data = sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (WebException e)
            {
                strRez.StatusException = e.Status;
                // e.Response is null when no response arrived, as on a connection failure; then
                // StatusCode stays unset.
                using (var errorResponse = e.Response)
                {
                    var httpErrorResponse = errorResponse as HttpWebResponse;
                    if (httpErrorResponse != null)
                    {
                        strRez.StatusCode = httpErrorResponse.StatusCode;
                    }
                }
                s_logger.Error(e);
            }

            return strRez;
        }

        /// <summary>
        /// This follows the same response and error path as the POST method, but sends no request
        /// body.
        /// </summary>
        public RestAnswer SendGetRequest(string url)
        {
            var strRez = new RestAnswer();

            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            try
            {
                webRequest.Credentials = CredentialCache.DefaultCredentials;
                webRequest.Method = "GET";

                using (var response = webRequest.GetResponse())
                {
                    strRez.StatusCode = ((HttpWebResponse)response).StatusCode;

                    using (var stream = response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (var sr = new StreamReader(stream))
                            {
                                strRez.Data = sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (WebException e)
            {
                strRez.StatusException = e.Status;
                using (var errorResponse = e.Response)
                {
                    var httpErrorResponse = errorResponse as HttpWebResponse;
                    if (httpErrorResponse != null)
                    {
                        strRez.StatusCode = httpErrorResponse.StatusCode;
                    }
                }
                s_logger.Error(e);
            }

            return strRez;
        }
    }
}
