// Stand-in for the central reports web server (not in the repository): holds instructors, users and exams, answers net mode's REST calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using ReportsWebServer.SharedDTO;

namespace ReportsWebServer
{
    public sealed class CentralServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>Listens on the address the settings give the program, e.g. http://127.0.0.1:8080.</summary>
        public CentralServer(string address)
        {
            _listener.Prefixes.Add(address.TrimEnd('/') + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public List<InstructorData> Instructors { get; } = new List<InstructorData>();

        public List<DriverData> Users { get; } = new List<DriverData>();

        public List<TrafficLawsExamData> Exams { get; } = new List<TrafficLawsExamData>();

        public List<TrafficLawsExamDriverData> UserExams { get; } = new List<TrafficLawsExamDriverData>();

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                lock (this) Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding)) body = reader.ReadToEnd();
            object answer = null;
            switch (request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/'))
            {
                case "GET /users/instructorlist": answer = Instructors; break;
                case "GET /users/userlist": answer = Users; break;
                case "POST /store/trafficlawsexam/exam": Exams.Add(JsonConvert.DeserializeObject<TrafficLawsExamData>(body)); answer = true; break;
                case "POST /store/trafficlawsexam/userexam": UserExams.Add(JsonConvert.DeserializeObject<TrafficLawsExamDriverData>(body)); answer = true; break;
                default: context.Response.StatusCode = (int)HttpStatusCode.NotFound; break;
            }

            var data = Encoding.UTF8.GetBytes(answer == null ? "" : JsonConvert.SerializeObject(answer));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        public void Dispose() => _listener.Close();
    }
}
