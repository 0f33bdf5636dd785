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

            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            try
            {
                webRequest.Credentials = CredentialCache.DefaultCredentials;
                webRequest.Method = "POST";
                webRequest.ContentLength = dataJson.Length;
                webRequest.ContentType = "application/json";

                using (var writer = new StreamWriter(webRequest.GetRequestStream(), Encoding.ASCII))
                {
                    writer.Write(dataJson);
                }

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
                s_logger.Error(e);
            }

            return strRez;
        }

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
                s_logger.Error(e);
            }

            return strRez;
        }
    }
}
