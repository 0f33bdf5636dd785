using System;
using System.Net;

namespace Dorleria.NetExam.Service
{
    public class RestAnswer
    {
        public HttpStatusCode StatusCode;
        public WebExceptionStatus StatusException;
        public String Data;
    }
}
