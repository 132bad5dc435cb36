/*
 * The part of Device that works with the project: the constructors, the table of OPC names bound
 * to the project's values, and the Omega data collection, a background loop that reads every bound
 * name from the unit about once a second and writes what it reads into the bound values, which the
 * project's timer then redraws.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using Omega;
using Opc.Ua;
using static Omega.Project;

namespace A3xxx
{
    public partial class Device
    {
        /// <summary>
        /// OPC name to bound value; rebuilt by Project.GenerateDevicesScripts while the data
        /// collection is stopped.
        /// </summary>
        public Dictionary<string, OpcValue> OmegaOpcBinding = new Dictionary<string, OpcValue>();
        private Thread? omegaThread;
        private readonly ManualResetEvent omegaStop = new ManualResetEvent(false);

        public Device(Project project) : this()
        {
        }

        public Device(Project project, JsonDevice json) : this()
        {
            Name = json.Name;
            IpAddress = json.IpAddress;
            DevGuid = json.DevGuid;
            for (int i = 0; i < json.ACSensors.Length && i < ACSensors.Length; i++)
            {
                ACSensors[i].Unit = Units.FromJsonUnit(json.ACSensors[i].unit);
                ACSensors[i].Sensitivity_mV_unit = json.ACSensors[i].sensitivity;
                ACSensors[i].Icp = json.ACSensors[i].icp != 0;
                ACSensors[i].Enabled = json.ACSensors[i].enabled;
            }
            for (int i = 0; i < json.Boards.Length && i < Boards.Length; i++)
            {
                Boards[i].PPR = json.Boards[i].PPR;
                Boards[i].TriggerLevelV = json.Boards[i].TriggerLevelV;
            }
        }

        /// <summary>
        /// Starts the loop unless it runs already.
        /// </summary>
        public void Omega_Start()
        {
            lock (omegaStop)
            {
                if (omegaThread != null)
                {
                    return;
                }
                omegaStop.Reset();
                omegaThread = new Thread(Omega_Loop) { IsBackground = true, Name = "Omega " + Name };
                omegaThread.Start();
            }
        }

        /// <summary>
        /// Stops the loop and waits until it has ended, so the bindings may be changed afterwards.
        /// </summary>
        public void Omega_Stop()
        {
            lock (omegaStop)
            {
                omegaStop.Set();
                omegaThread?.Join();
                omegaThread = null;
            }
        }

        public void Omega_Disconnect()
        {
            omegaConnection.Close();
        }

        private void Omega_Loop()
        {
            do
            {
                var names = new List<string>(OmegaOpcBinding.Keys);
                if (names.Count == 0)
                {
                    continue;
                }
                Commands_Re status = Commands_Re.CMD_RE_OK;
                List<OmegaValue>? values = ReadOmegaValues(names, ref status);
                for (int i = 0; i < names.Count; i++)
                {
                    OpcValue bound = OmegaOpcBinding[names[i]];
                    if (values == null || i >= values.Count)
                    {
                        bound.ValueInfo = StatusCodes.BadCommunicationError;
                        continue;
                    }
                    StoreValue(bound, values[i]);
                }
            } while (!omegaStop.WaitOne(1000));
        }

        /// <summary>
        /// The time moves on when the code or the value changes, or on every read for a value
        /// whose UpdateOnTimeChange is true.
        /// </summary>
        private static void StoreValue(OpcValue bound, OmegaValue read)
        {
            bool changed = bound.ValueInfo != read.code;
            bound.ValueInfo = read.code;
            bool isNumber = read.value.ValueKind == JsonValueKind.Number;
            switch (bound)
            {
                case OpcFloatValue floatValue:
                    float f = isNumber ? read.value.GetSingle() : 0;
                    changed |= !floatValue.Value.Equals(f);
                    floatValue.Value = f;
                    break;
                case OpcUIntValue uintValue:
                    uint u = isNumber && read.value.TryGetUInt32(out uint n) ? n : 0;
                    changed |= uintValue.Value != u;
                    uintValue.Value = u;
                    break;
                case OpcStringValue stringValue:
                    string s = read.value.ValueKind == JsonValueKind.String ? read.value.GetString() ?? "" : "";
                    changed |= stringValue.Value != s;
                    stringValue.Value = s;
                    break;
            }
            if (changed || bound.UpdateOnTimeChange())
            {
                bound.TimeUTC = read.time;
            }
        }
    }
}
