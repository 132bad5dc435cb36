/*
 * Tests Device end to end against a UnitServer that each test instance starts with its own
 * temporary data directory on a loopback port. xUnit builds a new instance for every test, so each
 * test gets a fresh unit and folder. Dispose disconnects the device, then stops the unit and
 * deletes the folder. Each test calls Device methods that report through a bool return and a ref
 * status, then checks the result, the files in the data directory or the values read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using A3xxx;
using A3xxxUnit;
using Opc.Ua;
using Xunit;

namespace Omega.Tests
{
    /// <summary>
    /// Device against the stand-in unit, started in-process on a free loopback port.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder under the temp path stops separate runs from sharing channel,
        /// history and project files.
        /// </summary>
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "omega-unit-" + Guid.NewGuid().ToString("N"));
        private readonly UnitServer unit;
        private readonly Device device;
        /// <summary>
        /// Passed by ref to each Device call so the asserts can read the status that call leaves.
        /// </summary>
        private Device.Commands_Re status = Device.Commands_Re.CMD_RE_OK;

        public DeviceTests()
        {
            // Port 0 lets the server take a free port, which is read back through unit.Port.
            // SentSetupMakesItsNamesReadable later expects the same 2.5 as a point's vel_mms
            // reading.
            unit = new UnitServer(0, dataDir, 2.5f);
            device = new Device { Name = "unit", IpAddress = "127.0.0.1:" + unit.Port };
        }

        public void Dispose()
        {
            // The device is disconnected first, then the unit is stopped. The recursive delete
            // also clears the files the tests and the unit wrote.
            device.Disconnect();
            unit.Dispose();
            Directory.Delete(dataDir, true);
        }

        [Fact]
        public void TestConnectionReportsNotLicensed()
        {
            Assert.True(device.Ping(ref status));
            Assert.Equal(Device.Commands_Re.CMD_RE_OK, status);
            Assert.False(device.OmegaLicensed(ref status));
            Assert.Equal(Device.Commands_Re.CMD_RE_OK, status);
        }

        [Fact]
        public void NoUnitAtTheAddressFailsWithConnectionErr()
        {
            // Binding port 0 and stopping the listener at once leaves a loopback port with nothing
            // listening, so the ping has nothing to connect to.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int freePort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            device.IpAddress = "127.0.0.1:" + freePort;

            Assert.False(device.Ping(ref status));
            Assert.Equal(Device.Commands_Re.CMD_RE_NO_CONNECTION, status);
            Assert.NotEmpty(device.ConnectionErr);
            Assert.False(device.IsConnected());
        }

        /// <summary>
        /// The edit dialog pings the typed address, puts the saved one back and reads the setup
        /// over the connection the ping opened.
        /// </summary>
        [Fact]
        public void ReadsTheUnitsChannelSetupOverThePingedConnection()
        {
            // The unit's channels.json is edited before connecting, so the read has to return the
            // changed values: AC sensor 2 gets sensitivity 50 and icp 0, and board 1 gets PPR 60.
            string file = Path.Combine(dataDir, "channels.json");
            JsonNode channels = JsonNode.Parse(File.ReadAllText(file))!;
            channels["JsonACSensors"]![2]!["sensitivity"] = 50;
            channels["JsonACSensors"]![2]!["icp"] = 0;
            channels["JsonBoards"]![1]!["PPR"] = 60;
            File.WriteAllText(file, channels.ToJsonString());

            Assert.True(device.Ping(ref status));
            // With the address cleared, IsConnected and GetDDSChannels can only succeed over the
            // connection the ping opened.
            device.IpAddress = "";
            Assert.True(device.IsConnected());
            Assert.True(device.GetDDSChannels(ref status, out Device.JsonDeviceSensors? sensors));

            Assert.Equal(16, sensors!.JsonACSensors!.Length);
            Assert.Equal(50f, sensors.JsonACSensors[2].sensitivity);
            Assert.Equal(0, sensors.JsonACSensors[2].icp);
            Assert.Equal(Units.g, Units.FromJsonUnit(sensors.JsonACSensors[0].unit));
            Assert.Equal(60u, sensors.JsonBoards![1].PPR);

            // After Disconnect, with the address still empty, the same read returns false.
            device.Disconnect();
            Assert.False(device.IsConnected());
            Assert.False(device.GetDDSChannels(ref status, out _));
        }

        [Fact]
        public void ErasesTheAveragingHistoryOnce()
        {
            string history = Path.Combine(dataDir, "data", "Averaging", "h.avg");
            File.WriteAllText(history, "1");

            // The engine stops before the delete and starts again after it. The second
            // DeleteFolder returns false because the folder is already gone, and the final check
            // shows that the SERVERPATH path named the history folder.
            Assert.True(device.StopEngine());
            Assert.True(device.DeleteFolder("SERVERPATH\\data\\Averaging"));
            Assert.False(device.DeleteFolder("SERVERPATH\\data\\Averaging"));
            Assert.True(device.StartEngine());
            Assert.False(File.Exists(history));
        }

        [Fact]
        public void SentSetupMakesItsNamesReadable()
        {
            Assert.False(device.SendOmegaProject());

            // Point 1000002 sits under machine 1000001, under a root whose uniqueueprefix "Plant
            // A" begins each readable name. The send has to succeed even with a fixed 1500 rpm
            // speed source and an infinite maximum_speed.
            var point = new Device.OmegaPoint { name = "p", type = "point", id = 1000002, channel = 3 };
            point.speed_source.SetRpm(1500);
            point.maximum_speed = double.PositiveInfinity;
            var machine = new Device.OmegaMachine { name = "m", type = "machine", id = 1000001, subitems = { point } };
            device.OmegaProj = new Device.OmegaRoot { name = "Plant A", type = "root", uniqueueprefix = "Plant A", subitems = { machine } };
            Assert.True(device.SendOmegaProject());

            JsonNode stored = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "omega_project.json")))!;
            Assert.Equal(3, (int)stored["subitems"]![0]!["subitems"]![0]!["channel"]!);
            Assert.Equal("rpm", (string)stored["subitems"]![0]!["subitems"]![0]!["speed_source"]!["type"]!);

            // Results come back in request order. Only the first three names match items in the
            // sent tree with the prefix. Id 1000003 is not in the tree and the fifth name lacks
            // the prefix, so both return BadNodeIdUnknown.
            var values = device.ReadOmegaValues(new List<string>
            {
                "Plant A_OmegaItem_1000002-vel_mms",
                "Plant A_OmegaItem_1000001-Machine Condition-Semaphore",
                "Plant A_OmegaItem_1000001-advisor_text",
                "Plant A_OmegaItem_1000003-vel_mms",
                "OmegaItem_1000002-vel_mms",
            }, ref status)!;

            Assert.Equal(StatusCodes.Good, values[0].code);
            Assert.Equal(2.5f, values[0].value.GetSingle());
            Assert.Equal(1u, values[1].value.GetUInt32());
            Assert.NotEmpty(values[2].value.GetString()!);
            Assert.Equal(StatusCodes.BadNodeIdUnknown, values[3].code);
            Assert.Equal(StatusCodes.BadNodeIdUnknown, values[4].code);
        }
    }
}
