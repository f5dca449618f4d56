using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Windows.Forms;
using Newtonsoft.Json;
using PribeTec;


namespace CSharp
{
    //Global Class
    public class Globals
    {
        public static HttpClient _httpClient;
        public static string _userLogin;
        public static string _password;
        public static string _baseUrl;
        public static string _isAliveAPI;
        public static string _authenticateUserAPI;
        public static string _getAircraftListAPI;
        public static string _getAircraftLogsAPI;
        public static string _uploadJobAPI;
        public static string _selectedJobFile;

        public static List<Aircraft> _aircraftList = new List<Aircraft>();
        public static List<AircraftLog> _aircraftLogList;

        public static string _getAircraftLogDataAPI;

        public static User _user;
    }

    /// <summary>
    /// Every instance shares the static state in Globals, so the client, the user and the lists are
    /// shared by all instances.
    /// </summary>
    public class CPribeTec
    {
        //Public Properties
        public Guid _selectAircraftId;
        public string _DownloadPath;
        public string _selectedJobFile;
        public string _LogTrueName;

        /// <summary>
        /// This holds the text of the last caught exception or check failure. A later success does
        /// not clear it.
        /// </summary>
        public string _ErrorMsg;

        //Public Properties
        public bool _IsMessageSent;


        #region API Calls

        public bool IsAlive()
        {
            var ret = false;
            // This replaces the shared client that the list, log and upload calls use, so IsAlive
            // must run before them. The ping itself uses a separate short-lived client.
            Globals._httpClient?.Dispose();
            Globals._httpClient = new HttpClient
            {
                BaseAddress = new Uri(Globals._baseUrl)
            };

            try
            {
                var builder = new UriBuilder(Globals._baseUrl + Globals._isAliveAPI);
                using (HttpClient client = new HttpClient())
                    ret = GetBooleanResponse(client.GetAsync(builder.Uri).Result);
            }
            catch (Exception e)
            {
                _ErrorMsg = e.ToString();
            }

            return ret;
        }    

        public bool LetsGO()
        {            
            bool ret = false;
            if (AuthenticateUser(Globals._userLogin, Globals._password)) {
                GetAircraftList();
                // This is true only when the login succeeded and at least one aircraft came back.
                if (Globals._aircraftList.Count > 0) {
                    ret = true;
                }
            }
            return ret;
            
        }

        public void GetAircraftList()
        {
            try
            {
                //GET REQUEST      

                var builder = new UriBuilder(Globals._baseUrl + Globals._getAircraftListAPI);
                // A Guid prints as hex digits and hyphens, so the query needs no escaping.
                builder.Query = "userId=" + Globals._user.UserId.ToString() + "&companyId=" + Globals._user.CompanyId.ToString();

                HttpResponseMessage response = Globals._httpClient.GetAsync(builder.Uri).Result;
                // A null body becomes an empty list, so LetsGO can check Count without a null
                // test. Any error also leaves the list empty.
                Globals._aircraftList = response.Content.ReadAsAsync<List<Aircraft>>().Result ?? new List<Aircraft>();
            }
            catch (Exception e)
            {
                Globals._aircraftList = new List<Aircraft>();
                _ErrorMsg = e.ToString();
            }
        }

        public void GetAircraftLogs(Guid aircraftId)
        {
            _selectAircraftId = aircraftId;
            try
            {
                //GET REQUEST

                var builder = new UriBuilder(Globals._baseUrl + Globals._getAircraftLogsAPI);
                builder.Query = "userId=" + Globals._user.UserId.ToString() + "&aircraftId=" + _selectAircraftId.ToString();

                HttpResponseMessage response = Globals._httpClient.GetAsync(builder.Uri).Result;
                Globals._aircraftLogList = response.Content.ReadAsAsync<List<AircraftLog>>().Result;
            }
            catch (Exception e)
            {
                // Unlike the aircraft list, a failed log fetch leaves null here, so readers must
                // check for null.
                Globals._aircraftLogList = null;
                _ErrorMsg = e.ToString();
            }
        }

        public bool DownloadSelectedLogData(Guid logId)
        {
            bool ret = false;
            
            try
            {
                //GET REQUEST

                var builder = new UriBuilder(Globals._baseUrl + Globals._getAircraftLogDataAPI);
                builder.Query = "userId=" + Globals._user.UserId.ToString() + "&logId=" + logId.ToString();

                HttpResponseMessage response = Globals._httpClient.GetAsync(builder.Uri).Result;
                AircraftLogData _aircraftLogData = response.Content.ReadAsAsync<AircraftLogData>().Result;
                // The server's file name is replaced with _LogTrueName before writing, so the
                // caller must set it and _DownloadPath first. If either is null, Path.Combine
                // throws and the method returns false.
                _aircraftLogData.LogFileName = _LogTrueName;

                if (_aircraftLogData.LogFile == null)
                {
                    _ErrorMsg = "NULL File";
                    return ret;
                }
                else if (_aircraftLogData.LogFile.Length <= 560)
                {
                    _ErrorMsg = "Not enough bytes in LOG File...";
                    return ret;
                }
                File.WriteAllBytes(Path.Combine(_DownloadPath, _aircraftLogData.LogFileName), _aircraftLogData.LogFile);
                ret = true;
                return ret;

            }
            catch (Exception e)
            {
                _ErrorMsg = e.ToString();
                ret = false;
                return ret;
            }
        }
        #endregion

        private bool AuthenticateUser(string userLogin, string password)
        {
            bool ret = false;
            try
            {
                HttpClient client = new HttpClient();

                client.BaseAddress = new Uri(Globals._baseUrl);

                //POST REQUEST
                var builder = new UriBuilder(Globals._baseUrl + Globals._authenticateUserAPI);
                var content = new FormUrlEncodedContent(new Dictionary<string, string> { { "userLogin", userLogin }, { "password", password } });

                HttpResponseMessage response = client.PostAsync(builder.Uri, content).Result;

                if (response.IsSuccessStatusCode)
                {
                    // Globals._user is set only when the login succeeds. Every later request reads
                    // its ids, so calling one without a login throws, and the error ends up in
                    // _ErrorMsg.
                    Globals._user = response.Content.ReadAsAsync<User>().Result;
                    ret = true;
                }
                else
                    MessageBox.Show("Invalid Username or Password");
            }
            catch (Exception e)
            {
                _ErrorMsg = e.ToString();
            }

            return ret;
        }
        private static bool GetBooleanResponse(HttpResponseMessage response)
        {
            // A failed status returns false without reading the body. A successful body must be a
            // JSON boolean, or deserializing throws.
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }
            string strResponse = response.Content.ReadAsStringAsync().Result;
            return JsonConvert.DeserializeObject<bool>(strResponse);
        }

        public void UploadSelectedJobData(Guid aircraftId, string notes = "")
        {
            // The flag is reset first, so any exception or status other than 200 leaves it false.
            _IsMessageSent = false;
            _selectAircraftId = aircraftId;

            try
            {
                string fileName = Path.GetFileName(_selectedJobFile);

                var package = new JobPackage
                {
                    CompanyId = Globals._user.CompanyId,
                    UserId = Globals._user.UserId
                };

                string json = File.ReadAllText(_selectedJobFile);

                JobDataModel jobData = new JobDataModel()
                {
                    AircraftId = _selectAircraftId,
                    JobData = json,
                    JobName = fileName,
                    Notes = notes
                };

                package.JobDataList.Add(jobData);

                //------------MAKE JSON OF OBJECT
                string temp = JsonConvert.SerializeObject(package);
                // The package is already a JSON string here, so PostAsJsonAsync sends it as a
                // quoted JSON string rather than as an object. Only 200 counts as sent, so another
                // 2xx status leaves _IsMessageSent false.
                HttpResponseMessage response1 = Globals._httpClient.PostAsJsonAsync(Globals._baseUrl + Globals._uploadJobAPI, temp).Result;

                if (response1.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    _IsMessageSent = true;
                }

            }
            catch (Exception e)
            {
                _ErrorMsg = e.ToString();
            }
        }

        public void UploadSelectedPMHData(Guid aircraftId, string notes = "")
        {
            _IsMessageSent = false;
            _selectAircraftId = aircraftId;

            try
            {
                string fileName = Path.GetFileName(_selectedJobFile);

                var package = new JobPackage
                {
                    CompanyId = Globals._user.CompanyId,
                    UserId = Globals._user.UserId
                };

                //GET REQUEST

                var builder = new UriBuilder(Globals._baseUrl + Globals._getAircraftLogDataAPI);
                builder.Query = "userId=" + Globals._user.UserId.ToString() + "&logId=" + aircraftId.ToString();

                HttpResponseMessage response = Globals._httpClient.GetAsync(builder.Uri).Result;
                AircraftLogData _aircraftLogData = response.Content.ReadAsAsync<AircraftLogData>().Result;

                string json = File.ReadAllText(_selectedJobFile);

                JobDataModel jobData = new JobDataModel()
                {
                    AircraftId = _selectAircraftId,
                    JobData = json,
                    JobName = fileName,
                    Notes = notes
                };


                package.JobDataList.Add(jobData);

                //------------MAKE JSON OF OBJECT
                string temp = JsonConvert.SerializeObject(package);
                HttpResponseMessage response1 = Globals._httpClient.PostAsJsonAsync(Globals._baseUrl + Globals._uploadJobAPI, temp).Result;

                if (response1.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    _IsMessageSent = true;
                }

            }
            catch (Exception e)
            {
                _ErrorMsg = e.ToString();
            }
        }

        public void UploadSelectedPMDData(Guid aircraftId, string notes = "")
        {
            _IsMessageSent = false;
            _selectAircraftId = aircraftId;

            try
            {
                string fileName = Path.GetFileName(_selectedJobFile);

                var package = new JobPackage
                {
                    CompanyId = Globals._user.CompanyId,
                    UserId = Globals._user.UserId
                };

                //GET REQUEST

                var builder = new UriBuilder(Globals._baseUrl + Globals._getAircraftLogDataAPI);
                builder.Query = "userId=" + Globals._user.UserId.ToString() + "&logId=" + aircraftId.ToString();

                HttpResponseMessage response = Globals._httpClient.GetAsync(builder.Uri).Result;
                AircraftLogData _aircraftLogData = response.Content.ReadAsAsync<AircraftLogData>().Result;

                // This sends raw bytes instead of text, and Json.NET writes a byte array as a
                // base64 string.
                var bytes = File.ReadAllBytes(_selectedJobFile);

                JobDataModel jobData = new JobDataModel()
                {
                    AircraftId = _selectAircraftId,
                    JobData = bytes,
                    JobName = fileName,
                    Notes = notes
                };


                package.JobDataList.Add(jobData);

                //------------MAKE JSON OF OBJECT
                string temp = JsonConvert.SerializeObject(package);
                HttpResponseMessage response1 = Globals._httpClient.PostAsJsonAsync(Globals._baseUrl + Globals._uploadJobAPI, temp).Result;

                if (response1.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    _IsMessageSent = true;
                }

            }
            catch (Exception e)
            {
                _ErrorMsg = e.ToString();
            }
        }

    }
}
