/*
 * Holds speed-input settings, keyed by integer id, each with a scale k that defaults to 1 and an
 * OPC node string; server entries carry no data.
 */
using System.Collections.Generic;

namespace Omega
{
    public class JsonOpcSpeedInput
    {
        public string name { get; set; } = "";
        public int id { get; set; }
        public double k { get; set; } = 1;
        public string opcNode { get; set; } = "";
        public double q { get; set; }

        /// <summary>
        /// The copy is shallow, but every property is a number or a string, so changing the clone's
        /// properties leaves the original unchanged.
        /// </summary>
        public JsonOpcSpeedInput Clone()
        {
            return (JsonOpcSpeedInput)MemberwiseClone();
        }
    }

    public class JsonOpcSpeedServer
    {
    }


    public class JsonOpcSpeed
    {
        public Dictionary<int, JsonOpcSpeedInput> inputs { get; set; } = new Dictionary<int, JsonOpcSpeedInput>();
        public Dictionary<int, JsonOpcSpeedServer> servers { get; set; } = new Dictionary<int, JsonOpcSpeedServer>();
    }
}
