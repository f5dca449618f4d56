// What a calling program does with the CPribeTecClass library, in order, and no more.
using System;
using System.IO;
using CSharp;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: Example LOGIN PASSWORD JOBFILE [BASEURL]");
                // Exit codes: 2 for wrong usage, 1 for any failed step (see Fail), 0 once the job
                // was sent.
                return 2;
            }

            Globals._baseUrl = args.Length > 3 ? args[3] : "http://127.0.0.1:5080/";
            Globals._isAliveAPI = "api/IsAlive";
            Globals._authenticateUserAPI = "api/AuthenticateUser";
            Globals._getAircraftListAPI = "api/GetAircraftList";
            Globals._getAircraftLogsAPI = "api/GetAircraftLogs";
            Globals._getAircraftLogDataAPI = "api/GetAircraftLogData";
            Globals._uploadJobAPI = "api/UploadJob";
            Globals._userLogin = args[0];
            Globals._password = args[1];

            var client = new CPribeTec { _selectedJobFile = args[2], _DownloadPath = Directory.GetCurrentDirectory() };

            if (!client.IsAlive())
                return Fail("The back end at " + Globals._baseUrl + " is not alive", client);
            if (!client.LetsGO())
                return Fail("Login failed", client);
            foreach (var aircraft in Globals._aircraftList)
                Console.WriteLine("Aircraft " + aircraft.TailNumber);

            var firstAircraft = Globals._aircraftList[0];
            client.GetAircraftLogs(firstAircraft.Id);
            // The result is read from Globals._aircraftLogList, not from a return value; a null
            // list means the listing failed.
            if (Globals._aircraftLogList == null)
                return Fail("Listing the logs of " + firstAircraft.TailNumber + " failed", client);
            foreach (var log in Globals._aircraftLogList)
                Console.WriteLine("Log " + log.LogFileName + ", uploaded " + log.UploadedDate);

            if (Globals._aircraftLogList.Count > 0)
            {
                var firstLog = Globals._aircraftLogList[0];
                // _LogTrueName names the file the download writes under _DownloadPath, so it has
                // to be set before the call.
                client._LogTrueName = firstLog.LogFileName;
                if (!client.DownloadSelectedLogData(firstLog.Id))
                    return Fail("Downloading " + firstLog.LogFileName + " failed", client);
                Console.WriteLine("Downloaded " + Path.Combine(client._DownloadPath, client._LogTrueName));
            }

            client.UploadSelectedJobData(firstAircraft.Id, "Sent by the example");
            // The upload returns nothing; only _IsMessageSent tells whether it went out.
            if (!client._IsMessageSent)
                return Fail("The job was not sent", client);
            Console.WriteLine("Job " + Path.GetFileName(args[2]) + " sent for " + firstAircraft.TailNumber);
            return 0;
        }

        private static int Fail(string what, CPribeTec client)
        {
            Console.WriteLine(what + (client._ErrorMsg == null ? "" : ": " + client._ErrorMsg));
            return 1;
        }
    }
}
