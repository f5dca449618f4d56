using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CSharp;
using PribeTec;
using WebApi;
using Xunit;

// The client keeps its state in the static Globals: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CPribeTecClass.Tests
{
    // Each test runs the client against the stand-in web API, started with this test's own data.
    public class CPribeTecTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly WebApiData _data = new WebApiData();
        private readonly WebApiUser _user = new WebApiUser { Login = "pilot", Password = "secret", UserId = Guid.NewGuid(), CompanyId = Guid.NewGuid() };
        private readonly WebApiAircraft _aircraft;
        private readonly WebApiServer _server;
        private readonly CPribeTec _client = new CPribeTec();

        public CPribeTecTests()
        {
            Directory.CreateDirectory(_folder);
            _data.Users.Add(_user);
            // _aircraft must be set before AddLog runs, because every log is tied to its Id.
            _aircraft = AddAircraft("N1", _user.CompanyId);
            AddAircraft("N2", _user.CompanyId);
            // This aircraft belongs to another company, so LetsGO must leave it out of the list.
            AddAircraft("X3", Guid.NewGuid());
            // These are 561 and 560 one-byte characters. The client accepts the first and refuses
            // the second as too short, so its limit lies between 560 and 561 bytes.
            AddLog("long.log", new string('L', 561));
            AddLog("short.log", new string('S', 560));
            AddLog("missing.log", null);

            Globals._baseUrl = FreeLoopbackUrl();
            Globals._isAliveAPI = "api/IsAlive";
            Globals._authenticateUserAPI = "api/AuthenticateUser";
            Globals._getAircraftListAPI = "api/GetAircraftList";
            Globals._getAircraftLogsAPI = "api/GetAircraftLogs";
            Globals._getAircraftLogDataAPI = "api/GetAircraftLogData";
            Globals._uploadJobAPI = "api/UploadJob";
            Globals._userLogin = _user.Login;
            Globals._password = _user.Password;
            _server = new WebApiServer(Globals._baseUrl, _data, _folder);
            _client._DownloadPath = _folder;
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        private WebApiAircraft AddAircraft(string tailNumber, Guid companyId)
        {
            var aircraft = new WebApiAircraft { Id = Guid.NewGuid(), TailNumber = tailNumber, CompanyId = companyId };
            _data.Aircraft.Add(aircraft);
            return aircraft;
        }

        private void AddLog(string name, string text)
        {
            if (text != null)
                File.WriteAllText(Path.Combine(_folder, name), text);
            _data.Logs.Add(new WebApiLog { Id = Guid.NewGuid(), LogFileName = name, AircraftId = _aircraft.Id, File = name });
        }

        private Guid LogId(string name)
        {
            return _data.Logs.Single(l => l.LogFileName == name).Id;
        }

        /// <summary>
        /// Asks the OS for a free loopback port, then releases it so HttpListener can bind it.
        /// </summary>
        private static string FreeLoopbackUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        private void LogIn()
        {
            Assert.True(_client.IsAlive());
            Assert.True(_client.LetsGO());
        }

        private string WriteJobFile(string name, string text)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            _client._selectedJobFile = path;
            return path;
        }

        private void AssertOneJobReceived(string notes, object jobData)
        {
            Assert.True(_client._IsMessageSent);
            // Each test starts its own server, so the received list starts empty.
            var package = Assert.Single(_server._receivedPackages);
            Assert.Equal(_user.CompanyId, package.CompanyId);
            Assert.Equal(_user.UserId, package.UserId);
            var job = Assert.Single(package.JobDataList);
            Assert.Equal(_aircraft.Id, job.AircraftId);
            // JobName is the file name without its folder.
            Assert.Equal(Path.GetFileName(_client._selectedJobFile), job.JobName);
            Assert.Equal(notes, job.Notes);
            Assert.Equal(jobData, job.JobData);
        }

        [Fact]
        public void IsAlive_IsTrueAgainstTheBackEnd_AndFalseWithReasonWhenNothingListens()
        {
            Assert.True(_client.IsAlive());

            // A freshly freed port has no listener, so the request fails.
            Globals._baseUrl = FreeLoopbackUrl();
            Assert.False(_client.IsAlive());
            Assert.NotNull(_client._ErrorMsg);
        }

        [Fact]
        public void LetsGO_LoadsTheUserAndOnlyTheCompanysAircraft_AndFailsOnAWrongPassword()
        {
            // The stand-in takes the login from the POST body alone, never from the URL.
            LogIn();
            Assert.Equal(_user.UserId, Globals._user.UserId);
            Assert.Equal(_user.CompanyId, Globals._user.CompanyId);
            Assert.Equal(new[] { "N1", "N2" }, Globals._aircraftList.Select(a => a.TailNumber).OrderBy(t => t));

            Globals._password = "wrong";
            Assert.False(_client.LetsGO());
        }

        [Fact]
        public void GetAircraftLogs_ListsTheAircraftsLogs()
        {
            LogIn();
            _client.GetAircraftLogs(_aircraft.Id);

            Assert.Equal(_data.Logs.Select(l => l.Id + l.LogFileName), Globals._aircraftLogList.Select(l => l.Id + l.LogFileName));
        }

        [Fact]
        public void DownloadSelectedLogData_WritesTheLog_AndRefusesShortOrMissingFiles()
        {
            LogIn();
            _client._LogTrueName = "saved.log";

            Assert.True(_client.DownloadSelectedLogData(LogId("long.log")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(_folder, "long.log")), File.ReadAllBytes(Path.Combine(_folder, "saved.log")));

            Assert.False(_client.DownloadSelectedLogData(LogId("short.log")));
            Assert.Equal("Not enough bytes in LOG File...", _client._ErrorMsg);

            Assert.False(_client.DownloadSelectedLogData(LogId("missing.log")));
            Assert.Equal("NULL File", _client._ErrorMsg);
        }

        [Fact]
        public void UploadSelectedJobData_SendsTheFilesText_AndNothingForAMissingFile()
        {
            LogIn();
            WriteJobFile("route.job", "{\"legs\":2}");

            _client.UploadSelectedJobData(_aircraft.Id, "check fuel");
            AssertOneJobReceived("check fuel", "{\"legs\":2}");

            // There is no file at this path, so nothing is posted and the package count stays at
            // one.
            _client._selectedJobFile = Path.Combine(_folder, "absent.job");
            _client.UploadSelectedJobData(_aircraft.Id);
            Assert.False(_client._IsMessageSent);
            Assert.Single(_server._receivedPackages);
        }

        [Fact]
        public void UploadSelectedPMHData_SendsTheFilesText()
        {
            LogIn();
            WriteJobFile("engine.pmh", "PMH 1200 h");

            _client.UploadSelectedPMHData(_aircraft.Id, "hours");
            AssertOneJobReceived("hours", "PMH 1200 h");
        }

        [Fact]
        public void UploadSelectedPMDData_SendsTheFilesBytes()
        {
            LogIn();
            string path = WriteJobFile("engine.pmd", "PMD \u00e9\u00e8");

            _client.UploadSelectedPMDData(_aircraft.Id, "data");
            // PMD data goes out as Base64 of the file's bytes, not as text; each of the two
            // accented letters takes two UTF-8 bytes.
            AssertOneJobReceived("data", Convert.ToBase64String(File.ReadAllBytes(path)));
        }
    }
}
