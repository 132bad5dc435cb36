/*
 * Stand-in for an A3xxx vibration unit, so that Omega can be tried and tested without the device.
 * It listens on 127.0.0.1 only and answers A3xxx.Device's line protocol: one JSON request and one
 * JSON answer per line. Its channel setup and the last Omega setup it received are JSON files in
 * its data folder; the licence question is always answered "not licensed".
 *
 *   dotnet run --project stubs/A3xxxUnit -- [--port N] [--data DIR] [--level X]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Opc.Ua;

namespace A3xxxUnit
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5020;
            string dataDir = Path.Combine(Environment.CurrentDirectory, "a3xxx-unit-data");
            float level = 1.5f;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": dataDir = args[i + 1]; break;
                    case "--level": level = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture); break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }
            var unit = new UnitServer(port, dataDir, level);
            Console.WriteLine("A3xxx stand-in unit on 127.0.0.1:{0}, data in {1}", unit.Port, dataDir);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// The unit: accepts connections on a thread of its own and serves each on another.
    /// </summary>
    public class UnitServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string dataDir;
        private readonly float level;
        private readonly object setupLock = new object();
        private string itemPrefix = "";
        private HashSet<uint>? itemIds;
        private volatile bool engineRunning = true;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        private string ChannelsFile => Path.Combine(dataDir, "channels.json");
        private string SetupFile => Path.Combine(dataDir, "omega_project.json");
        /// <summary>
        /// Where the engine keeps its averaging history while it runs; Omega's Erase deletes it.
        /// </summary>
        private string AveragingFolder => Path.Combine(dataDir, "data", "Averaging");

        /// <summary>
        /// Port 0 takes a free port. The engine runs from the start, so its history folder is made
        /// if missing. The channel setup is written with defaults when the data folder has none,
        /// and a setup received before is read back.
        /// </summary>
        public UnitServer(int port, string dataDir, float level)
        {
            this.dataDir = dataDir;
            this.level = level;
            Directory.CreateDirectory(AveragingFolder);
            if (!File.Exists(ChannelsFile))
            {
                File.WriteAllText(ChannelsFile, DefaultChannels().ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            }
            if (File.Exists(SetupFile))
            {
                UseSetup(JsonNode.Parse(File.ReadAllText(SetupFile)));
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private static JsonObject DefaultChannels()
        {
            var sensors = new JsonArray();
            for (int i = 0; i < 16; i++)
            {
                // unit 8 with prefix 4 is g without a prefix in Omega's unit table
                sensors.Add(new JsonObject { ["unit"] = new JsonObject { ["id"] = 8, ["prefix"] = 4, ["user"] = "" }, ["icp"] = 1, ["sensitivity"] = 100 });
            }
            var boards = new JsonArray();
            for (int i = 0; i < 4; i++)
            {
                boards.Add(new JsonObject { ["PPR"] = 1, ["TriggerLevelV"] = 5 });
            }
            return new JsonObject { ["JsonACSensors"] = sensors, ["JsonBoards"] = boards };
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is InvalidOperationException)
            {
                // the listener was stopped, while accepting or before
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream, new UTF8Encoding(false));
                    var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    string? line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        JsonObject answer;
                        try
                        {
                            answer = Answer(JsonNode.Parse(line) as JsonObject ?? new JsonObject());
                        }
                        catch (Exception ex)
                        {
                            answer = Error(ex.Message);
                        }
                        writer.WriteLine(answer.ToJsonString());
                    }
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        private static JsonObject Ok(JsonNode? data = null)
        {
            return new JsonObject { ["status"] = "ok", ["data"] = data };
        }

        private static JsonObject Error(string message)
        {
            return new JsonObject { ["status"] = "error", ["error"] = message };
        }

        private JsonObject Answer(JsonObject request)
        {
            switch ((string?)request["cmd"])
            {
                case "ping":
                    return Ok();
                case "get_channels":
                    return Ok(JsonNode.Parse(File.ReadAllText(ChannelsFile)));
                case "licensed":
                    return Ok(false);
                case "stop_engine":
                    engineRunning = false;
                    return Ok();
                case "start_engine":
                    Directory.CreateDirectory(AveragingFolder);
                    engineRunning = true;
                    return Ok();
                case "delete_folder":
                    return DeleteFolder((string?)request["path"] ?? "");
                case "set_project":
                    JsonNode? project = request["project"];
                    if (project is not JsonObject)
                    {
                        return Error("No project was sent.");
                    }
                    UseSetup(project);
                    File.WriteAllText(SetupFile, project.ToJsonString());
                    return Ok();
                case "read":
                    return Ok(Read(request["names"] as JsonArray ?? new JsonArray()));
                default:
                    return Error("Unknown command " + request["cmd"]);
            }
        }

        /// <summary>
        /// SERVERPATH stands for the data folder; no other path is accepted.
        /// </summary>
        private JsonObject DeleteFolder(string path)
        {
            const string serverPath = "SERVERPATH";
            if (!path.StartsWith(serverPath) || path.Contains(".."))
            {
                return Error("Not a unit path: " + path);
            }
            string relative = path.Substring(serverPath.Length).Replace('\\', '/').TrimStart('/');
            string folder = Path.Combine(dataDir, relative);
            if (!Directory.Exists(folder))
            {
                return Error("No such folder: " + path);
            }
            Directory.Delete(folder, true);
            return Ok();
        }

        /// <summary>
        /// Keeps the OPC name prefix and the ids of every item of the setup.
        /// </summary>
        private void UseSetup(JsonNode? project)
        {
            var ids = new HashSet<uint>();
            CollectIds(project?["subitems"] as JsonArray, ids);
            string prefix = (string?)project?["uniqueueprefix"] ?? "";
            lock (setupLock)
            {
                itemPrefix = prefix.Length > 0 ? prefix + "_OmegaItem_" : "OmegaItem_";
                itemIds = ids;
            }
        }

        private static void CollectIds(JsonArray? items, HashSet<uint> ids)
        {
            foreach (JsonNode? item in items ?? new JsonArray())
            {
                ids.Add((uint?)item?["id"] ?? 0);
                CollectIds(item?["subitems"] as JsonArray, ids);
            }
        }

        /// <summary>
        /// A name is known when it is prefix_OmegaItem_id-... with an id of the received setup.
        /// </summary>
        private JsonArray Read(JsonArray names)
        {
            string prefix;
            HashSet<uint>? ids;
            lock (setupLock)
            {
                prefix = itemPrefix;
                ids = itemIds;
            }
            var values = new JsonArray();
            string time = DateTime.UtcNow.ToString("o");
            foreach (JsonNode? node in names)
            {
                string name = (string?)node ?? "";
                uint code;
                JsonNode? value = null;
                int dash = name.StartsWith(prefix) ? name.IndexOf('-', prefix.Length) : -1;
                if (ids == null || dash < 0 ||
                    !uint.TryParse(name.Substring(prefix.Length, dash - prefix.Length), out uint id) || !ids.Contains(id))
                {
                    code = StatusCodes.BadNodeIdUnknown;
                }
                else
                {
                    code = StatusCodes.Good;
                    value = ValueOf(name, id);
                }
                values.Add(new JsonObject { ["code"] = code, ["value"] = value, ["time"] = time });
            }
            return values;
        }

        /// <summary>
        /// Semaphores are green (1), status words clear (0) or, while the engine is stopped, the
        /// Stopped bit (0x0400, as Omega's ClrConvert.eOpcStatus), the advisor a sentence, and
        /// every measured value the level.
        /// </summary>
        private JsonNode ValueOf(string name, uint id)
        {
            if (name.EndsWith("-advisor_text"))
            {
                return "No fault found; the machine runs within its limits.";
            }
            if (name.EndsWith("emaphore") || name.EndsWith("emaphoreStatus"))
            {
                return 1;
            }
            if (name.EndsWith("-Status"))
            {
                return engineRunning ? 0 : 0x0400;
            }
            if (name.EndsWith("-PointId"))
            {
                return id;
            }
            return level;
        }
    }
}
