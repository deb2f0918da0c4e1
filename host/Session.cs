using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;

namespace Host
{
    /// <summary>
    /// One run of the app: a Photon server and its clients, each client in its own load context
    /// (its own engine, network client and game statics) sharing the server; the clients are
    /// stepped a frame at a time together, and typed commands go to the addressed client.
    /// </summary>
    public class Session
    {
        public const float FrameTime = 0.05f;

        private readonly object _server;
        private readonly List<ClientHandle> _clients = new List<ClientHandle>();
        private int _current;

        private class ClientHandle
        {
            public Action Step;
            public Func<string, string> Execute;
        }

        /// <param name="game">"ixletra" or "turing"</param>
        /// <param name="dataPath">the folder Application.dataPath gives; null for one of its own</param>
        /// <param name="seed">what every client seeds its Random with; null for the clock</param>
        public Session(string game, IList<string> nickNames, string dataPath = null, int? seed = null)
        {
            dataPath ??= Path.Combine(Path.GetTempPath(), "QuirkyHost-" + Guid.NewGuid().ToString("N"), "Assets");
            Directory.CreateDirectory(dataPath);
            _server = new PhotonServer.Server();
            string folder = Path.GetDirectoryName(typeof(Session).Assembly.Location);
            foreach (string nickName in nickNames)
            {
                var context = new ClientLoadContext(folder);
                Assembly host = context.LoadFromAssemblyPath(typeof(Session).Assembly.Location);
                object client = Activator.CreateInstance(host.GetType("Host.Client"), _server, game, nickName, dataPath, seed);
                _clients.Add(new ClientHandle
                {
                    Step = (Action)Delegate.CreateDelegate(typeof(Action), client, "Step"),
                    Execute = (Func<string, string>)Delegate.CreateDelegate(typeof(Func<string, string>), client, "Execute"),
                });
            }
            Wait(0.5f);
        }

        public void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                foreach (ClientHandle client in _clients)
                {
                    client.Step();
                }
            }
        }

        public void Wait(float seconds)
        {
            Step(Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4)));
        }

        /// <summary>
        /// Runs one typed command and gives what it prints. "client N" addresses client N (from 1),
        /// "wait S" steps every client S simulated seconds; a command may start with "@N " to go to
        /// client N without addressing it. Anything else goes to the addressed client, after which
        /// every client runs one frame.
        /// </summary>
        public string Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return "";
            }
            int target = _current;
            if (line.StartsWith("@"))
            {
                int space = line.IndexOf(' ');
                target = int.Parse(line.Substring(1, space < 0 ? line.Length - 1 : space - 1)) - 1;
                line = space < 0 ? "show" : line.Substring(space + 1).Trim();
            }
            string[] words = line.Split(' ', 2);
            switch (words[0].ToLowerInvariant())
            {
                case "client":
                    _current = int.Parse(words[1]) - 1;
                    return $"client {_current + 1} of {_clients.Count}";
                case "wait":
                    Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return "";
                default:
                    string output = _clients[target].Execute(line);
                    Step(1);
                    return output;
            }
        }

        public string Show(int client)
        {
            return _clients[client - 1].Execute("show");
        }

        public string RunAll(string script)
        {
            var output = new StringBuilder();
            foreach (string line in script.Split('\n'))
            {
                string result = Run(line);
                if (result.Length > 0)
                {
                    output.AppendLine(result);
                }
            }
            return output.ToString();
        }

        /// <summary>
        /// Loads every assembly of the program again for its client, but the Photon server's, which
        /// all clients share.
        /// </summary>
        private class ClientLoadContext : AssemblyLoadContext
        {
            private readonly string _folder;

            public ClientLoadContext(string folder)
            {
                _folder = folder;
            }

            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(_folder, name.Name + ".dll");
                if (name.Name == "PhotonServer" || !File.Exists(path))
                {
                    return null;
                }
                return LoadFromAssemblyPath(path);
            }
        }
    }
}
