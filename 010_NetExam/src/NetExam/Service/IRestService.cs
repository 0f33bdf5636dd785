/*
 * Declares a POST that sends a JSON string body and a GET, each returning a RestAnswer.
 */
using Newtonsoft.Json;

namespace Dorleria.NetExam.Service
{
    public interface IRestService
    {
        RestAnswer SendPostRequest(string url, string dataJson);
        RestAnswer SendGetRequest(string url);
    }
}
