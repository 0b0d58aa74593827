/*
 * Drives the app in a child process and a ServerApp in this process, both over a temporary copy of
 * data.json. Start launches Device.dll on DataFolder, and Run writes one text command to its
 * standard input. Read then collects output up to a line that is just "$", leaving out lines that
 * start with "> ", and the result becomes Screen. Number, Tap and Type look elements up by text on
 * that latest Screen, so each acts on what the previous command left. The constructor copies the
 * data, starts the server, then the app, then logs in; Dispose stops the app before the server.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;

namespace Tests
{
    /// <summary>
    /// The app as the device starts it (stubs/Device, in its own process) against the sync server
    /// replacement in this process on the test environment's port, both on fresh data.
    /// </summary>
    public sealed class Device : IDisposable
    {
        private WebApplication server;
        private Process process;

        public Device(bool logIn = true)
        {
            // A new GUID in the folder name gives each Device its own app data and server file.
            var root = Path.Combine(Path.GetTempPath(), "velnorio-test-" + Guid.NewGuid().ToString("N"));
            DataFolder = Path.Combine(root, "device");
            ServerData = Path.Combine(root, "data.json");
            Directory.CreateDirectory(root);
            // ServerApp reads this file anew for each login and task request, so edits
            // ChangeServerTask makes between commands are seen by the next sync.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data.json"), ServerData);
            StartServer();
            Start();
            if (logIn)
                LogIn("anna@@@test", "secret1");
        }

        public string DataFolder { get; }

        public string ServerData { get; }

        public string Screen { get; private set; }

        /// <summary>
        /// A day header of the task list, the given number of days from today.
        /// </summary>
        public static string Day(int days) => DateTime.Today.AddDays(days).ToString("dddd, d MMMM", CultureInfo.InvariantCulture);

        public string Settings => File.ReadAllText(Path.Combine(DataFolder, "shared_prefs", "SharedPreferences.json"));

        public void Start()
        {
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Device.dll")}\" --data \"{DataFolder}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            Screen = Read();
        }

        public void Stop()
        {
            process.StandardInput.WriteLine("quit");
            // The app gets ten seconds to quit by itself before it is killed.
            if (!process.WaitForExit(10000))
                process.Kill();
        }

        public void StartServer()
        {
            // The port is fixed, so only one Device can run at a time; the assembly-wide
            // CollectionBehavior in Rules.cs keeps tests from running in parallel.
            server = ServerApp.Create(ServerData, "http://localhost:5081");
            server.StartAsync().Wait();
        }

        public void StopServer()
        {
            server.StopAsync().Wait();
            // A later StartServer builds a new ServerApp with an empty token table, so tokens
            // handed out before no longer pass its Bearer check.
            server.DisposeAsync().AsTask().Wait();
        }

        public string Run(string command)
        {
            process.StandardInput.WriteLine(command);
            return Screen = Read();
        }

        /// <summary>
        /// The number of the nth element whose line holds the text.
        /// </summary>
        public int Number(string text, int nth = 1) =>
            Screen.Split('\n').Select(l => Regex.Match(l, @"^\s*(\d+) (.*)")).Where(m => m.Success && m.Groups[2].Value.Contains(text))
                .Select(m => int.Parse(m.Groups[1].Value)).Skip(nth - 1).First();

        /// <summary>
        /// Number matches lines of the form "&lt;digits&gt; &lt;text&gt;" after optional spaces.
        /// For example, a line "  12 button "Log in"" gives 12 for this text. nth = 2 skips the
        /// first match, and no match makes First throw.
        /// </summary>
        public string Tap(string text, int nth = 1) => Run($"tap {Number(text, nth)}");

        /// <summary>
        /// The first element whose line holds the text is used, and the value follows its number in
        /// the command.
        /// </summary>
        public string Type(string text, string value) => Run($"type {Number(text)} {value}");

        public void LogIn(string user, string password)
        {
            Type("(User name)", user);
            Type("(Password)", password);
            Tap("button \"Log in\"");
        }

        public JsonNode ServerTask(int eventId) => JsonNode.Parse(File.ReadAllText(ServerData))["Tasks"].AsArray().First(t => (int)t["EventId"] == eventId);

        /// <summary>
        /// Changes the server's data file as a person would, stamping the change above every stamp in it.
        /// </summary>
        public void ChangeServerTask(int eventId, Action<JsonObject, long> change)
        {
            var data = JsonNode.Parse(File.ReadAllText(ServerData)).AsObject();
            // Takes the highest "Timestamp": number anywhere in the compact JSON and adds one.
            // With a highest stamp of 40 the change gets 41, above every stamp a sync has already
            // returned.
            var stamp = Regex.Matches(data.ToJsonString(), "\"Timestamp\":(\\d+)").Max(m => long.Parse(m.Groups[1].Value)) + 1;
            var tasks = data["Tasks"].AsArray();
            var task = tasks.FirstOrDefault(t => (int)t["EventId"] == eventId)?.AsObject();
            // With no task of that id, a copy of the last task is appended; it keeps that task's
            // EventId unless change sets another.
            if (task == null)
                tasks.Add(task = JsonNode.Parse(tasks.Last().ToJsonString()).AsObject());
            change(task, stamp);
            // Set after change, so the callback cannot leave the task with an older stamp.
            task["Timestamp"] = stamp;
            File.WriteAllText(ServerData, data.ToJsonString());
        }

        private string Read()
        {
            var screen = new StringBuilder();
            string line;
            // ReadLine gives null when the app's output ends, which also ends the loop.
            while ((line = process.StandardOutput.ReadLine()) != null && line != "$")
            {
                if (!line.StartsWith("> "))
                    screen.AppendLine(line);
            }
            return screen.ToString();
        }

        public void Dispose()
        {
            Stop();
            StopServer();
        }
    }

}
