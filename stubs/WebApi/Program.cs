// Stand-in for the back-end web API that the CPribeTecClass client library calls.
// It serves the client's API paths on an HttpListener from the users, aircraft and logs
// of data.json (or of a WebApiData handed in), and keeps the job packages it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using PribeTec;

namespace WebApi
{
    public class WebApiUser : User
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }

    public class WebApiAircraft : Aircraft
    {
        public Guid CompanyId { get; set; }
    }

    public class WebApiLog : AircraftLog
    {
        public Guid AircraftId { get; set; }
        public string File { get; set; }
    }

    public class WebApiData
    {
        public List<WebApiUser> Users { get; set; } = new List<WebApiUser>();
        public List<WebApiAircraft> Aircraft { get; set; } = new List<WebApiAircraft>();
        public List<WebApiLog> Logs { get; set; } = new List<WebApiLog>();
    }

    public class WebApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly WebApiData _data;
        private readonly string _logFolder;
        private readonly string _rootPath;

        public readonly List<JobPackage> _receivedPackages = new List<JobPackage>();

        public WebApiServer(string prefix, WebApiData data, string logFolder)
        {
            _data = data;
            _logFolder = logFolder;
            _rootPath = new Uri(prefix).AbsolutePath;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        #region API

        private void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            int status = 200;
            object body = null;
            try
            {
                switch (context.Request.Url.AbsolutePath.Substring(_rootPath.Length))
                {
                    case "api/IsAlive":
                        body = true;
                        break;
                    case "api/AuthenticateUser":
                        var form = HttpUtility.ParseQueryString(ReadBody(context.Request));
                        var user = _data.Users.Find(u => u.Login == form["userLogin"] && u.Password == form["password"]);
                        if (user == null)
                            status = 401;
                        else
                            body = new User { UserId = user.UserId, CompanyId = user.CompanyId };
                        break;
                    case "api/GetAircraftList":
                        var companyId = Guid.Parse(query["companyId"]);
                        body = _data.Aircraft.Where(a => a.CompanyId == companyId)
                            .Select(a => new Aircraft { Id = a.Id, TailNumber = a.TailNumber }).ToList();
                        break;
                    case "api/GetAircraftLogs":
                        var aircraftId = Guid.Parse(query["aircraftId"]);
                        body = _data.Logs.Where(l => l.AircraftId == aircraftId)
                            .Select(l => new AircraftLog { Id = l.Id, LogFileName = l.LogFileName, UploadedDate = l.UploadedDate }).ToList();
                        break;
                    case "api/GetAircraftLogData":
                        var logId = Guid.Parse(query["logId"]);
                        var log = _data.Logs.Find(l => l.Id == logId);
                        if (log == null)
                        {
                            status = 404;
                            break;
                        }
                        string file = Path.Combine(_logFolder, log.File);
                        body = new AircraftLogData
                        {
                            Id = log.Id,
                            LogFileName = log.LogFileName,
                            LogFile = File.Exists(file) ? File.ReadAllBytes(file) : null
                        };
                        break;
                    case "api/UploadJob":
                        status = ReceiveJob(context.Request) ? 200 : 400;
                        break;
                    default:
                        status = 404;
                        break;
                }
            }
            catch (Exception)
            {
                status = 400;
                body = null;
            }

            byte[] bytes = body == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.StatusCode = status;
            if (body != null)
                context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private bool ReceiveJob(HttpListenerRequest request)
        {
            // The client serializes the package, then posts that text as a JSON string.
            var package = JsonConvert.DeserializeObject<JobPackage>(JsonConvert.DeserializeObject<string>(ReadBody(request)));
            if (package == null || package.JobDataList == null || package.JobDataList.Count == 0)
                return false;

            lock (_receivedPackages)
                _receivedPackages.Add(package);
            foreach (var job in package.JobDataList)
                Console.WriteLine("Job received: {0} for aircraft {1}, notes: {2}", job.JobName, job.AircraftId, job.Notes);
            return true;
        }

        #endregion
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            var data = JsonConvert.DeserializeObject<WebApiData>(File.ReadAllText(Path.Combine(folder, "data.json")));

            using (new WebApiServer(prefix, data, folder))
            {
                Console.WriteLine("Stand-in web API listening on " + prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
