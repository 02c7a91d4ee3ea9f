using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using Assets.Scripts;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A run of the game from its start on the stand-in player, pointed at a fresh server stand-in.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        public readonly GameServer.Server Server;
        public readonly List<string> Mails = new List<string>();
        public StandInPlayer Player { get; private set; }
        public string Screen { get { return Player.Screen; } }
        private readonly int _port;

        /// <param name="editData">edits the server's data file's text for this run</param>
        public GameSession(bool debugBuild = false, string playerPrefs = null, Func<string, string> editData = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var data = Path.Combine(AppContext.BaseDirectory, "data.json");
            if (editData != null)
            {
                var text = editData(File.ReadAllText(data));
                File.WriteAllText(data = Path.GetTempFileName(), text);
            }
            Server = new GameServer.Server(data);
            Server.MailSent += Mails.Add;
            Server.Start(_port);
            GameManager.Host = "http://127.0.0.1:" + _port;
            StandInSettings.PlayerPrefsPath = playerPrefs ?? Path.GetTempFileName();
            File.Delete(StandInSettings.PlayerPrefsPath);
            StandInSettings.IsDebugBuild = debugBuild;
            Start();
        }

        /// <summary>
        /// Starts the game again in the same world of files and server, as a new process would.
        /// </summary>
        public void Start()
        {
            // a new process starts with the game's static state empty
            foreach (var type in typeof(GameManager).Assembly.GetTypes())
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!field.IsLiteral && !field.IsInitOnly && !type.IsGenericTypeDefinition
                        && (typeof(Delegate).IsAssignableFrom(field.FieldType) || field.Name.StartsWith("_instance")))
                        field.SetValue(null, null);
            Player = StandInPlayer.Boot(typeof(GameManager).Assembly);
        }

        public string Run(params string[] commands)
        {
            foreach (var command in commands)
                Player.Run(command);
            return Screen;
        }

        /// <summary>
        /// The line of the screen print for the element, or null when it isn't shown.
        /// </summary>
        public string Line(string name)
        {
            return Screen.Split('\n').FirstOrDefault(l => l.StartsWith(name + " "));
        }

        public string Text(string name)
        {
            var line = Line(name);
            return line == null ? null : Regex.Match(line, "\"(.*)\"$").Groups[1].Value;
        }

        public void OpenLink(string mail)
        {
            var link = Regex.Match(mail, @"http://\S+").Value;
            using (var http = new HttpClient())
                http.GetAsync(link).Result.EnsureSuccessStatusCode();
        }

        public string Login(string email, string password)
        {
            // the city's camera glides to its start once the city loads, and takes no clicks meanwhile
            return Run("type LoginEmail " + email, "type LoginPassword " + password, "click LoginSubmit", "wait 1");
        }

        public void Dispose()
        {
            Player.Quit();
            Server.Stop();
        }
    }
}
