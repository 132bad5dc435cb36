/*
 * One A3xxx vibration unit of a project: its name, address, AC sensor channels and tacho boards,
 * and the commands Omega sends it. The unit is reached over TCP with one JSON request and one
 * JSON answer per line: {"cmd":"ping"} is answered {"status":"ok"} or {"status":"error",
 * "error":"..."}, and commands that return something put it in "data". Commands go over one
 * connection, kept open from the first command until Disconnect; the Omega value reads have a
 * connection of their own. This part touches no WPF type; the constructors, OmegaOpcBinding and
 * the Omega_* data collection are in Device.Omega.cs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Omega;

namespace A3xxx
{
    /// <summary>
    /// A device as it is saved in the project file.
    /// </summary>
    public class JsonDevice
    {
        public string Name { get; set; } = "";
        public string IpAddress { get; set; } = "";
        public string DevGuid { get; set; } = "";
        public Device.JsonACSensor[] ACSensors { get; set; } = [];
        public Device.JsonBoard[] Boards { get; set; } = [];
    }

    public partial class Device
    {
        /// <summary>
        /// The unit's TCP port; an IpAddress of the form host:port picks another one.
        /// </summary>
        public const int UnitPort = 5020;
        private const int ConnectTimeoutMs = 3000;
        private const int AnswerTimeoutMs = 5000;

        public enum Commands_Re
        {
            CMD_RE_OK,
            CMD_RE_ERROR,         // the unit answered that the command failed
            CMD_RE_NO_CONNECTION, // the unit could not be reached or the connection broke
            CMD_RE_BAD_ANSWER,    // the answer could not be read
        }

        public string Name = "";
        public string IpAddress = "";
        public string DevGuid = "";
        /// <summary>
        /// Why the last connection to the unit failed.
        /// </summary>
        public string ConnectionErr = "";
        public ACSensor[] ACSensors = new ACSensor[16];
        /// <summary>
        /// Tacho boards A to D, four channels each.
        /// </summary>
        public Board[] Boards = new Board[4];
        /// <summary>
        /// The unit setup built by Project.GenerateDevicesScripts and sent by SendOmegaProject.
        /// </summary>
        public OmegaRoot? OmegaProj;

        private readonly Connection connection = new Connection();
        private readonly Connection omegaConnection = new Connection();

        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        internal Device()
        {
            DevGuid = Guid.NewGuid().ToString();
            for (int i = 0; i < ACSensors.Length; i++)
            {
                ACSensors[i] = new ACSensor();
            }
            for (int i = 0; i < Boards.Length; i++)
            {
                Boards[i] = new Board();
            }
        }

        public JsonDevice GetJson()
        {
            JsonDevice json = new JsonDevice
            {
                Name = Name,
                IpAddress = IpAddress,
                DevGuid = DevGuid,
                ACSensors = new JsonACSensor[ACSensors.Length],
                Boards = new JsonBoard[Boards.Length]
            };
            for (int i = 0; i < ACSensors.Length; i++)
            {
                json.ACSensors[i] = ACSensors[i].GetJsonOmegaTalveliaAcSensor();
            }
            for (int i = 0; i < Boards.Length; i++)
            {
                json.Boards[i] = Boards[i].GetJsonOmegaTalveliaBoard();
            }
            return json;
        }

        public bool Ping(ref Commands_Re status)
        {
            return Request(connection, "ping", null, ref status, out _);
        }

        public bool IsConnected()
        {
            return connection.Client != null && connection.Client.Connected;
        }

        public void Disconnect()
        {
            connection.Close();
        }

        /// <summary>
        /// Reads the unit's own sensor and board setup.
        /// </summary>
        public bool GetDDSChannels(ref Commands_Re status, out JsonDeviceSensors? sensors)
        {
            sensors = null;
            if (!Request(connection, "get_channels", null, ref status, out JsonNode? data))
            {
                return false;
            }
            sensors = ReadData<JsonDeviceSensors>(data, ref status);
            return sensors != null;
        }

        public bool OmegaLicensed(ref Commands_Re status)
        {
            return Request(connection, "licensed", null, ref status, out JsonNode? data) &&
                data is JsonValue value && value.TryGetValue(out bool licensed) && licensed;
        }

        public bool StopEngine()
        {
            Commands_Re status = Commands_Re.CMD_RE_OK;
            return Request(connection, "stop_engine", null, ref status, out _);
        }

        public bool StartEngine()
        {
            Commands_Re status = Commands_Re.CMD_RE_OK;
            return Request(connection, "start_engine", null, ref status, out _);
        }

        /// <summary>
        /// SERVERPATH at the start of the path stands for the unit's own data folder.
        /// </summary>
        public bool DeleteFolder(string path)
        {
            Commands_Re status = Commands_Re.CMD_RE_OK;
            return Request(connection, "delete_folder", new JsonObject { ["path"] = path }, ref status, out _);
        }

        /// <summary>
        /// Sends OmegaProj, with every item's own fields; called from a worker thread.
        /// </summary>
        public bool SendOmegaProject()
        {
            if (OmegaProj == null)
            {
                return false;
            }
            Commands_Re status = Commands_Re.CMD_RE_OK;
            var args = new JsonObject { ["project"] = JsonSerializer.SerializeToNode(OmegaProj, jsonOptions) };
            return Request(connection, "set_project", args, ref status, out _);
        }

        /// <summary>
        /// Reads the named values of the sent setup, one answer for each name in the same order.
        /// </summary>
        public List<OmegaValue>? ReadOmegaValues(List<string> names, ref Commands_Re status)
        {
            var args = new JsonObject { ["names"] = JsonSerializer.SerializeToNode(names) };
            if (!Request(omegaConnection, "read", args, ref status, out JsonNode? data))
            {
                return null;
            }
            return ReadData<List<OmegaValue>>(data, ref status);
        }

        /// <summary>
        /// Reads the data of an answer; data that does not fit is a bad answer.
        /// </summary>
        private T? ReadData<T>(JsonNode? data, ref Commands_Re status) where T : class
        {
            try
            {
                return data.Deserialize<T>(jsonOptions);
            }
            catch (JsonException ex)
            {
                ConnectionErr = ex.Message;
                status = Commands_Re.CMD_RE_BAD_ANSWER;
                return null;
            }
        }

        /// <summary>
        /// Sends one request over the connection, opening it first when needed. A broken
        /// connection is closed, so the next request opens a new one.
        /// </summary>
        private bool Request(Connection conn, string cmd, JsonObject? args, ref Commands_Re status, out JsonNode? data)
        {
            data = null;
            JsonObject request = args ?? new JsonObject();
            request["cmd"] = cmd;
            lock (conn)
            {
                JsonNode? answer;
                try
                {
                    if (conn.Client == null)
                    {
                        conn.Open(IpAddress);
                    }
                    conn.Writer!.WriteLine(request.ToJsonString());
                    string? line = conn.Reader!.ReadLine();
                    if (line == null)
                    {
                        throw new IOException("The unit closed the connection.");
                    }
                    answer = JsonNode.Parse(line);
                }
                catch (JsonException ex)
                {
                    conn.Close();
                    ConnectionErr = ex.Message;
                    status = Commands_Re.CMD_RE_BAD_ANSWER;
                    return false;
                }
                catch (Exception ex)
                {
                    conn.Close();
                    ConnectionErr = (ex is AggregateException agg ? agg.InnerException ?? ex : ex).Message;
                    status = Commands_Re.CMD_RE_NO_CONNECTION;
                    return false;
                }
                if (answer?["status"]?.GetValue<string>() != "ok")
                {
                    status = Commands_Re.CMD_RE_ERROR;
                    return false;
                }
                status = Commands_Re.CMD_RE_OK;
                data = answer["data"];
                return true;
            }
        }

        private class Connection
        {
            public TcpClient? Client;
            public StreamReader? Reader;
            public StreamWriter? Writer;

            public void Open(string address)
            {
                string host = address.Trim();
                int port = UnitPort;
                int colon = host.LastIndexOf(':');
                if (colon > 0 && int.TryParse(host.Substring(colon + 1), out int p))
                {
                    port = p;
                    host = host.Substring(0, colon);
                }
                var client = new TcpClient();
                if (!client.ConnectAsync(host, port).Wait(ConnectTimeoutMs))
                {
                    client.Dispose();
                    throw new TimeoutException(string.Format("No answer from {0}:{1}.", host, port));
                }
                client.ReceiveTimeout = client.SendTimeout = AnswerTimeoutMs;
                NetworkStream stream = client.GetStream();
                Client = client;
                Reader = new StreamReader(stream, new UTF8Encoding(false));
                Writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            }

            public void Close()
            {
                lock (this)
                {
                    Client?.Dispose();
                    Client = null;
                    Reader = null;
                    Writer = null;
                }
            }
        }

        public class ACSensor
        {
            public Units Unit = Units.g;
            public float Sensitivity_mV_unit = 100;
            public bool Icp = true;
            public bool Enabled = false;

            public JsonACSensor GetJsonOmegaTalveliaAcSensor()
            {
                return new JsonACSensor { unit = Unit.GetJsonUnit(), sensitivity = Sensitivity_mV_unit, icp = Icp ? 1 : 0, enabled = Enabled };
            }
        }

        public class Board
        {
            public uint PPR = 1;
            public float TriggerLevelV = 5;

            public JsonBoard GetJsonOmegaTalveliaBoard()
            {
                return new JsonBoard { PPR = PPR, TriggerLevelV = TriggerLevelV };
            }
        }

        public class JsonACSensor
        {
            public OmegaUnit unit { get; set; } = new OmegaUnit();
            public float sensitivity { get; set; }
            public int icp { get; set; }
            public bool enabled { get; set; }
        }

        public class JsonBoard
        {
            public uint PPR { get; set; }
            public float TriggerLevelV { get; set; }
        }

        /// <summary>
        /// The unit's own channel setup, as GetDDSChannels reads it.
        /// </summary>
        public class JsonDeviceSensors
        {
            public JsonACSensor[]? JsonACSensors { get; set; }
            public JsonBoard[]? JsonBoards { get; set; }
        }

        /// <summary>
        /// One value read from the unit: an OPC UA status code, the value and its time.
        /// </summary>
        public class OmegaValue
        {
            public uint code { get; set; }
            public JsonElement value { get; set; }
            public DateTime time { get; set; }
        }

        public class OmegaUnit
        {
            public uint id { get; set; }
            public uint prefix { get; set; }
            public string user { get; set; } = "";
        }

        [JsonDerivedType(typeof(OmegaMachine))]
        [JsonDerivedType(typeof(OmegaPoint))]
        public class OmegaItem
        {
            public string name { get; set; } = "";
            public string type { get; set; } = "";
            public uint id { get; set; }
            public List<OmegaItem> subitems { get; set; } = new List<OmegaItem>();
        }

        public class OmegaRoot : OmegaItem
        {
            /// <summary>
            /// Prefix of the OPC names the unit publishes, so two projects on one unit keep apart.
            /// </summary>
            public string uniqueueprefix { get; set; } = "";
            public JsonACSensor?[] sensors { get; set; } = new JsonACSensor?[16];
            public JsonBoard?[] tachos { get; set; } = new JsonBoard?[4];
            public JsonOpcSpeed speed_input { get; set; } = new JsonOpcSpeed();
        }

        public class OmegaMachine : OmegaItem
        {
            public bool stop_meas { get; set; }
        }

        public class OmegaSeverity
        {
            public uint type { get; set; }
            public double warning { get; set; }
            public double danger { get; set; }
            public double ref100 { get; set; }
            public double multiplier { get; set; } = 1;
        }

        public class OmegaSpectrum
        {
            public OmegaUnit unit { get; set; } = new OmegaUnit();
            public double fmin { get; set; }
            public double fmax { get; set; }
            public uint lines { get; set; }
        }

        /// <summary>
        /// Where a point's speed comes from: a fixed RPM, a tacho (of the channel's own board when
        /// common), an OPC speed input of the project, or a speed found inside an RPM interval
        /// from a vibration channel.
        /// </summary>
        public class OmegaSpeedSource
        {
            public string type { get; set; } = "";
            public double rpm { get; set; }
            public uint tacho { get; set; }
            public bool common { get; set; }
            public int server { get; set; }
            public double rpm_from { get; set; }
            public double rpm_to { get; set; }
            public byte vib_channel { get; set; }
            public double threshold_mm_s { get; set; }

            public void SetRpm(double rpm)
            {
                type = "rpm";
                this.rpm = rpm;
            }

            public void SetTacho(uint tacho)
            {
                type = "tacho";
                this.tacho = tacho;
            }

            public void SetCommon()
            {
                common = true;
            }

            public void SetServer(int id)
            {
                type = "server";
                server = id;
            }

            public void SetRpmInterval(double from, double to, byte channel, double threshold_mm_s)
            {
                type = "interval";
                rpm_from = from;
                rpm_to = to;
                vib_channel = channel;
                this.threshold_mm_s = threshold_mm_s;
            }
        }

        public class OmegaPoint : OmegaItem
        {
            public enum eDirection { RADIAL, AXIAL }
            public enum eBearingType { ROLLING, SLIDING }
            public enum eMachineType { ELMOTOR, FAN, PUMP, OTHER }
            public enum eDiagnosticType { GENERAL, BEARING }
            public enum eSeverityType { ABSOLUTE }

            public byte channel { get; set; }
            public OmegaSpeedSource speed_source { get; set; } = new OmegaSpeedSource();
            public double speed_coef { get; set; } = 1;
            public double minimum_speed { get; set; }
            public double maximum_speed { get; set; }
            public uint machine_id { get; set; }
            public uint machine_part_id { get; set; }
            public uint direction { get; set; }
            public uint bearing_type { get; set; }
            public uint machine_type { get; set; }
            public uint diagnostic_type { get; set; }
            public double vel_th { get; set; }
            public OmegaSeverity machine_severity { get; set; } = new OmegaSeverity();
            public OmegaSeverity bearing_severity { get; set; } = new OmegaSeverity();
            public OmegaSpectrum vel_spec { get; set; } = new OmegaSpectrum();
            public OmegaSpectrum acc_spec { get; set; } = new OmegaSpectrum();
        }
    }
}
