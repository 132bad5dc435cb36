/*
 * Plain property container for one project; its reference properties have initializers, so a new
 * instance starts with empty lists and speed settings instead of nulls.
 */
using System.Collections.Generic;
using static Omega.Project;
using A3KDevice = A3xxx.JsonDevice;

namespace Omega;

public class JsonProject
{
    #region public members
    public string Name { get; set; } = "proj name";
    public string opcPrefix { get; set; } = "";
    /// <summary>
    /// A3KDevice is the alias for A3xxx.JsonDevice declared above.
    /// </summary>
    public List<A3KDevice> A3xxxDevices { get; set; } = [];
    public List<JsonMachinePart> Machines { get; set; } = [];
    public bool StopMeas { get; set; }
    public uint lastId { get; set; }
    public uint lineFrequencyHz { get; set; }
    public JsonOpcSpeed opcSpeeds { get; set; } = new();
    public int imageId { get; set; }
    #endregion
}
