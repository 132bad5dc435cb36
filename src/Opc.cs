/*
 * Models the project tree shown in a WPF TreeView: a root, machines, nested parts and measurement
 * points, and under each point the defect nodes that apply to it. Each node keeps its own parent
 * link. Speed is resolved by multiplying ratios up the tree, and limits by climbing to the first
 * ancestor that does not inherit them. Every node refreshes its semaphore and label when Update
 * runs down from the root. Containers and defects hold OpcValue objects and hand them out by
 * reference through BindOpcLines, keyed by an OPC id built from the project prefix, the item id
 * and the defect name. The Json classes and ItemConverter store the tree, and ReadParamsFrom and
 * GetJson copy settings in both directions, which Clone also relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Opc.Ua;
using static Omega.Project;
namespace Omega
{
    public partial class Project
    {
    /// <summary>
    /// Holder for one value received over OPC UA: subclasses add a typed Value, ValueInfo keeps the
    /// last status code and TimeUTC its timestamp. Instances are shared by reference: BindOpcLines
    /// puts the same object into a key-to-value dictionary, so writing through a dictionary entry
    /// changes the field the tree reads.
    /// </summary>
    public abstract class OpcValue
    {
        /// <summary>
        /// Puts Value back to its type's empty value (0 or an empty string); ValueInfo and TimeUTC
        /// are left as they are.
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// False here; the UpdateOnTime subclasses override it to true, and that override is their
        /// only difference from the plain classes.
        /// </summary>
        public virtual bool UpdateOnTimeChange()
        {
            return false;
        }

        /// <summary>
        /// Starts as GoodNoData, so an item never written reads as no data: GetStatusInfo shows
        /// "Init", GetValSemaphoreAndInfo gives NotConnected, and GetGraphMax still accepts its 0.
        /// </summary>
        public StatusCode ValueInfo = StatusCodes.GoodNoData;
        public DateTime TimeUTC;
    }

    /// <summary>
    /// Float value, used for readings, limits, band edges and averages.
    /// </summary>
    public class OpcFloatValue : OpcValue
    {
        public float Value = 0;
        public override void Reset()
        {
            Value = 0;
        }
    }

    /// <summary>
    /// Used for the live act, min and max of a defect, the values for which UpdateOnTimeChange
    /// answers true.
    /// </summary>
    public class OpcFloatValueUpdateOnTime : OpcFloatValue
    {
        public override bool UpdateOnTimeChange() { return true; }
    }

    /// <summary>
    /// Unsigned value, used for semaphores, status flags and the point id.
    /// </summary>
    public class OpcUIntValue : OpcValue
    {

        public UInt32 Value = 0;
        public override void Reset()
        {
            Value = 0;
        }
    }

    public class OpcUIntValueUpdateOnTime : OpcUIntValue
    {
        public override bool UpdateOnTimeChange() { return true; }
    }

    /// <summary>
    /// Text value; Machine binds one for its advisor text.
    /// </summary>
    public class OpcStringValue : OpcValue
    {
        public string Value = "";
        public override void Reset()
        {
            Value = "";
        }
    }

    /// <summary>
    /// All OPC values of one defect of one point: reference, warning and danger limits, semaphore,
    /// status flags, a fast-change channel, four LTAVG groups (xH, xD, xW, xM) and the live values.
    /// PointDefect.BindOpcLines registers every field under a key made from the defect's OPC id.
    /// </summary>
    public class OpcDefect
    {
        /// <summary>
        /// Act, Min and Max of the live reading, bound under "-Live", "-Live-min" and "-Live-max".
        /// </summary>
        public class Live
        {
            public OpcFloatValueUpdateOnTime Act = new OpcFloatValueUpdateOnTime();
            public OpcFloatValueUpdateOnTime Min = new OpcFloatValueUpdateOnTime();
            public OpcFloatValueUpdateOnTime Max = new OpcFloatValueUpdateOnTime();
        }
        /// <summary>
        /// Act, Min and Max plus a semaphore status; AssignOpcValueLTAVG binds the four under the
        /// group's letter.
        /// </summary>
        public class LTAVG
        {
            public OpcFloatValue Act = new OpcFloatValue();
            public OpcFloatValue Min = new OpcFloatValue();
            public OpcFloatValue Max = new OpcFloatValue();
            public OpcUIntValue SemaphoreStatus = new OpcUIntValue();
        }

        public OpcFloatValue reference = new OpcFloatValue();
        public OpcFloatValue danger = new OpcFloatValue();
        public OpcFloatValue warning = new OpcFloatValue();
        /// <summary>
        /// The values 0 to 3 map to Transparent, Green, Yellow and Red in
        /// PointDefect.GetValSemaphoreAndInfo.
        /// </summary>
        public OpcUIntValue semaphore = new OpcUIntValue();
        public OpcFloatValue speedHz = new OpcFloatValue();
        /// <summary>
        /// Bit flags decoded into a message by PointDefect.GetStatusInfo.
        /// </summary>
        public OpcUIntValueUpdateOnTime status = new OpcUIntValueUpdateOnTime();
        public OpcFloatValue FastChange = new OpcFloatValue();
        public OpcFloatValue FastChange_warn = new OpcFloatValue();
        public OpcFloatValue FastChange_danger = new OpcFloatValue();
        public OpcUIntValue FastChange_semaphore = new OpcUIntValue();
        public LTAVG xH = new LTAVG();
        public LTAVG xD = new LTAVG();
        public LTAVG xW = new LTAVG();
        public LTAVG xM = new LTAVG();
        public Live xLive = new Live();
        public OpcUIntValue pointId = new OpcUIntValue();
        /// <summary>
        /// Raises Max, passed in by the caller, to a graph ceiling. Warning times 3 replaces Max
        /// only when warning is Good, and danger times 1.01 can only raise it. Then each of the
        /// five Max values with status Good or GoodNoData that is zero or a normal non-negative
        /// float rounds Max up to the next multiple of warning. Example: warning 2, danger 5, live
        /// max 7.3, others 0: Max = 6, then max(6, 5.05) = 6, ceil(7.3/2) = 4 gives 8, and the
        /// zeros give 0, so Max ends at 8. It returns true in every case.
        /// </summary>
        public bool GetGraphMax(ref double Max)
        {
            if (warning.ValueInfo == StatusCodes.Good)
            {
                Max = (warning.Value) * 3;
            }
            if (danger.ValueInfo == StatusCodes.Good)
            {
                Max = Math.Max(Max, danger.Value * 1.01);
            }

            List<OpcFloatValue> maxValues = new List<OpcFloatValue>();
            maxValues.Add(xLive.Max);
            maxValues.Add(xH.Max);
            maxValues.Add(xW.Max);
            maxValues.Add(xD.Max);
            maxValues.Add(xM.Max);

            foreach (OpcFloatValue opcVal in maxValues)
            {
                if (opcVal.ValueInfo == StatusCodes.Good ||
                    opcVal.ValueInfo == StatusCodes.GoodNoData)
                {
                    // IsNormal rejects NaN, infinities, subnormals and zero, so zero is let back
                    // in explicitly; negative values are then dropped by the next test.
                    if (Single.IsNormal(opcVal.Value) || (opcVal.Value == 0))
                    {
                        if (opcVal.Value >= 0)
                        {
                            int mult = (int)Math.Ceiling(opcVal.Value / warning.Value);
                            double newMax = warning.Value * mult;
                            Max = Math.Max(newMax, Max);
                        }
                    }

                }
            }
            return true;
        }
    }

    /// <summary>
    /// Base of every node in the project tree. It is a TreeViewItem whose header is a horizontal
    /// panel holding the semaphore, an icon and the name text, and it keeps its own parent link
    /// beside the WPF one, with child nodes in the inherited Items collection. Subclasses supply
    /// the OPC id, semaphore, tab control, cloning and the rule for which children they accept.
    /// </summary>
    public abstract class MachineItem : TreeViewItem
    {
        /// <summary>
        /// Owning project; clones take it from the target item, so new ids come from the project
        /// pasted into.
        /// </summary>
        public Project mProject;
        /// <summary>
        /// Tree parent as this model sees it, null only for the root. It is set once in the
        /// constructor; adding to a parent's Items does not change it, so both must agree.
        /// </summary>
        public MachineItem? mParent;
        /// <summary>
        /// Created for every item but put into the header only when there is a parent, so the root
        /// shows none.
        /// </summary>
        protected TreeSemaphore treeSemaphore;
        /// <summary>
        /// Numeric id used in OPC ids and in the device project. The root has 0, every PointDefect
        /// has 0, loaded items keep their saved id, and new parts, points and machines take
        /// Project.GetNewId().
        /// </summary>
        public UInt32 internalId { get; set; }
        /// <summary>
        /// Builds the path recursively from the root, joining names with a backslash: root "Plant",
        /// machine "M1" and point "P1" give "Plant\M1\P1".
        /// </summary>
        public string GetPath()
        {
            if (mParent == null)
            {
                return mName;
            }
            return mParent.GetPath() + "\\" + mName;
        }
        /// <summary>
        /// Same path without the root's name: the root yields an empty string and its children just
        /// their own name, so the example gives "M1\P1".
        /// </summary>
        public string GetPathWithoutRoot()
        {
            if (mParent == null)
            {
                return "";
            }
            string parentPath = mParent.GetPathWithoutRoot();
            if (parentPath == "")
            {
                return mName;
            }
            return parentPath + "\\" + mName;
        }

        /// <summary>
        /// Path relative to item, with item itself left out: for P1 under part "G1" of machine M1,
        /// passing M1 gives "G1\P1". If item is not an ancestor, the walk reaches the root and the
        /// full path, root name included, comes back.
        /// </summary>
        public string GetPathToItem(MachineItem item)
        {
            if (mParent == null || mParent == item)
            {
                return mName;
            }
            return mParent.GetPathToItem(item) + "\\" + mName;
        }

        /// <summary>
        /// Name text in the header; it shows mName only after UpdateName, since mName is still
        /// empty when the constructor creates it.
        /// </summary>
        public TextBlock tbText;
        /// <summary>
        /// Sets the header text to mName, followed by a space and GetAdditionalInfo when that is
        /// non-null; an empty string still adds the space. Update calls this, so the text refreshes
        /// with the timer.
        /// </summary>
        public void UpdateName()
        {
            tbText.Text = mName;
            string? Info = GetAdditionalInfo();
            if (Info != null)
            {
                tbText.Text += " " + Info;
            }
        }

        /// <summary>
        /// True when another child of the same parent, not this item, already has Name. Children
        /// that are not MachineItem are ignored, and the root always answers false.
        /// </summary>
        public bool ParentContainName(string Name)
        {
            if (mParent == null)
            {
                return false;
            }
            foreach (object mach in mParent.Items)
            {
                MachineItem? item = mach as MachineItem;
                if (item == null)
                {
                    continue;
                }
                if (item == this)
                {
                    continue;
                }
                if (item.mName == Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prefix for this item's OPC keys: containers build it from the project prefix and
        /// internalId, defects append their OPC name, and the root returns an empty string.
        /// </summary>
        public abstract string GetOpcId();

        public abstract void Update();

        public abstract UserControl GetTabControl();

        public abstract Semaphore GetSemaphore();

        public Project GetProject()
        {
            return mProject;
        }

        public virtual string? GetAdditionalInfo()
        {
            return null;
        }

        /// <summary>
        /// Looks up the item's imageId in the project's image table; gives null when no image has
        /// that id, as with the default -1.
        /// </summary>
        public KeyValuePair<int, BitmapImage>? GetImage()
        {
            return GetProject().GetImage(this);
        }

        /// <summary>
        /// -1 means no image; InsertImage hands out ids of 1 and above.
        /// </summary>
        public int imageId {  get; set; } = -1;

        public string mName = "";

        StackPanel stackPanel = new StackPanel();
        /// <summary>
        /// Starts as Undef here; each subclass constructor or ReadParamsFrom sets the type, and
        /// GetCalculatedSpeed returns null for Undef.
        /// </summary>
        public Speed speed { get; set; } = new Speed { TypeId = Speed.eTypeId.Undef };

        /// <summary>
        /// A fixed class name for each concrete type, such as "MachinePoint".
        /// </summary>
        public abstract string ItemTypeId { get; }

        /// <summary>
        /// Links project, parent and id, then builds the header: the semaphore (non-root items
        /// only), the icon when Image is non-empty, and the name text. mName is still empty here,
        /// so subclasses set it and call UpdateName afterwards.
        /// </summary>
        public MachineItem(Project Project, UInt32 Id,MachineItem? pParent, String Image)
        {
            mProject = Project;
            mParent = pParent;
            internalId = Id;

            stackPanel.Orientation = Orientation.Horizontal;
            treeSemaphore = new TreeSemaphore(this);
            if (pParent != null)
            {
                stackPanel.Children.Add(treeSemaphore);
            }

            // The icon is loaded as a pack resource from the application's img folder.
            if (Image.Length > 0)
            {
                System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/img/" + Image, UriKind.RelativeOrAbsolute));
                System.Windows.Controls.Image img = new System.Windows.Controls.Image { Source = bitmapImage };
                stackPanel.Children.Add(img);
            }

            tbText = new System.Windows.Controls.TextBlock { Text = mName };
            stackPanel.Children.Add(tbText);

            Header = stackPanel;
        }

        /// <summary>
        /// True only for an OpcInput speed whose opcInput_id equals the argument;
        /// WhereIsUsedOpcSpeedInput uses it to list the items that depend on one OPC speed input.
        /// </summary>
        public bool IsUsedOpcInputId(int opcInput_id)
        {
            if (speed.TypeId != Speed.eTypeId.OpcInput)
            {
                return false;
            }
            if (speed.opcInput_id != opcInput_id)
            {
                return false;
            }
            return true;
        }

        public abstract MachineItem Clone(MachineItem to);

        public abstract bool AddItem(MachineItem item);

        public abstract void WhereIsUsedOpcSpeedInput(ref List<MachineItem> Items, int opcInputId);

        /// <summary>
        /// Resolves the effective speed. A direct source type returns a copy of this item's own
        /// Speed. Ratio takes the parent's calculated speed and multiplies its Ratio by this one,
        /// so ratios compound down the tree: machine Tacho ratio 1, part Ratio 2 and point Ratio
        /// 0.5 give the point a Tacho speed with Ratio 1. Null comes back for Undef, for Ratio
        /// without a MachineOrPart parent, or when the parent has no speed.
        /// </summary>
        public Speed? GetCalculatedSpeed()
        {
            switch (speed.TypeId)
            {
                case Speed.eTypeId.RPM:
                case Speed.eTypeId.Interval:
                case Speed.eTypeId.FromAC:
                case Speed.eTypeId.Tacho:
                case Speed.eTypeId.OpcInput:
                case Speed.eTypeId.TachoFromBoard:
                    // A copy, so callers may change it (AddOmegaPoint fills VibrationChannel)
                    // without touching the stored settings.
                    return speed.Clone();
                case Speed.eTypeId.Ratio:
                    {
                        MachineOrPart? mop = this.mParent as MachineOrPart;
                        if (mop == null)
                        {
                            return null;
                        }
                        Speed? parent_speed = mop.GetCalculatedSpeed();
                        if (parent_speed == null)
                        {
                            return null;
                        }
                        // parent_speed is already a fresh copy, so multiplying in place leaves the
                        // parent's settings unchanged.
                        parent_speed.Ratio *= speed.Ratio;
                        return parent_speed;
                    }
            }
            return null;
        }
    }

    /// <summary>
    /// Tree item that owns the six defect objects and its own vibration values: acceleration,
    /// processed acceleration, velocity with band edges, speed and semaphore. It is the common base
    /// of machines, parts and points.
    /// </summary>
    public abstract class MachineDefectContainer : MachineItem
    {
        /// <summary>
        /// All six are created in the constructor; they become tree children only through
        /// MachinePoint.UpdateTW.
        /// </summary>
        public ISODefect? isoDefect;
        public UnbalDefect? unbalDefect;
        public LoosDefect? loosDefect;
        public MisalDefect? misalDefect;
        public OtherDefect? otherDefect;
        public BearDefect? bearingDefect;
        public OpcFloatValue velValue = new OpcFloatValue();
        public OpcFloatValue velband_min = new OpcFloatValue();
        public OpcFloatValue velband_max = new OpcFloatValue();
        public OpcFloatValue accValue = new OpcFloatValue();
        public OpcFloatValue accband_min = new OpcFloatValue();
        public OpcFloatValue accband_max = new OpcFloatValue();
        public OpcFloatValue accMedValue = new OpcFloatValue();
        public OpcFloatValue speedValue = new OpcFloatValue();
        public OpcUIntValue semaphore = new OpcUIntValue();

        public MachineDefectContainer(Project Project, UInt32 Id, MachineItem? Parent, String Image) : base(Project, Id, Parent, Image)
        {
            // Each defect gets this container as parent, so its OPC id is built on this
            // container's id.
            isoDefect = new ISODefect(this.mProject, this);
            unbalDefect = new UnbalDefect(this.mProject, this);
            loosDefect = new LoosDefect(this.mProject, this);
            misalDefect = new MisalDefect(this.mProject, this);
            otherDefect = new OtherDefect(this.mProject, this);
            bearingDefect = new BearDefect(this.mProject, this);
        }

        /// <summary>
        /// Converts the bound semaphore value to the tree's enum; the mapping itself is in
        /// ClrConvert.
        /// </summary>
        public override Semaphore GetSemaphore()
        {
            return ClrConvert.SemValue2Enum(semaphore);
        }

        /// <summary>
        /// Registers this item's value holders in lines under "&lt;OpcId&gt;-&lt;name&gt;", for
        /// example "Line1_OmegaItem_1000005-vel_mms". When bBindDefects is set, the keys of all six
        /// defects are registered first. The dictionary indexer overwrites, so binding twice leaves
        /// one entry per key. Always returns true.
        /// </summary>
        public virtual bool BindOpcLines(ref Dictionary<string, OpcValue> lines, bool bBindDefects)
        {
            if (bBindDefects)
            {
                foreach (PointDefect def in GetAllDefects())
                {
                    def.BindOpcLines(ref lines);
                }
            }
            lines[this.GetOpcId() + "-acc_g"] = accValue;
            lines[this.GetOpcId() + "-acc_g_processed"] = accMedValue;
            lines[this.GetOpcId() + "-vel_mms"] = velValue;
            lines[this.GetOpcId() + "-vel_band_min_hz"] = velband_min;
            lines[this.GetOpcId() + "-vel_band_max_hz"] = velband_max;
            lines[this.GetOpcId() + "-speed_hz"] = speedValue;
            lines[this.GetOpcId() + "-Semaphore"] = semaphore;
            return true;
        }

        /// <summary>
        /// For machines and parts the list depends on the points anywhere below: iso always,
        /// unbalance and looseness only with a radial point, misalignment only with an axial one,
        /// then other and bearing. Any other container, which here means a point, gets a fixed five
        /// without bearing.
        /// </summary>
        public List<PointDefect> GetAvailableDefects()
        {
            MachineOrPart? mop = this as MachineOrPart;
            if (mop != null)
            {
                List<PointDefect> defList = new List<PointDefect>();
                defList.Add(isoDefect);
                if (mop.HasPointWithDirection(MachinePoint.eDirection.Radial))
                {
                    defList.Add(unbalDefect);
                    defList.Add(loosDefect);
                }
                if (mop.HasPointWithDirection(MachinePoint.eDirection.Axial))
                {
                    defList.Add(misalDefect);
                }
                defList.Add(otherDefect);
                defList.Add(bearingDefect);
                return defList;

            }
            // Not filtered by the point's direction; MachinePoint.GetOnlyAvailableDefects does
            // that filtering.
            return new List<PointDefect> { isoDefect, unbalDefect, loosDefect, misalDefect, otherDefect };
        }
        /// <summary>
        /// All six, regardless of direction or diagnostic type; BindOpcLines uses it, so every
        /// defect's keys exist.
        /// </summary>
        public List<PointDefect> GetAllDefects()
        {
            return new List<PointDefect> { isoDefect, unbalDefect, loosDefect, misalDefect, otherDefect, bearingDefect };
        }

        /// <summary>
        /// With prefix "Line1" and id 1000005 this gives "Line1_OmegaItem_1000005"; with an empty
        /// prefix it gives "OmegaItem_1000005". These classes are nested in Project, which is why
        /// its private opcPrefix can be read.
        /// </summary>
        public override string GetOpcId()
        {
            if (mProject.opcPrefix.Length > 0)
            {
                return String.Format("{0}_OmegaItem_{1}", mProject.opcPrefix, internalId);
            }
            return String.Format("OmegaItem_{0}", internalId);
        }
    }

    /// <summary>
    /// Polymorphic reader for tree items stored as JsonTyped; the TypeId property picks the
    /// concrete class.
    /// </summary>
    public class ItemConverter : System.Text.Json.Serialization.JsonConverter<JsonTyped>
    {
        /// <summary>
        /// typeof(object) is assignable from every type, so this answers true for any type; the
        /// converter is attached to JsonTyped through the attribute below.
        /// </summary>
        public override bool CanConvert(Type typeToConvert)
            => typeof(object).IsAssignableFrom(typeToConvert);

        /// <summary>
        /// Parses the value into a JsonDocument so TypeId can be read before the target type is
        /// chosen. "Part"/"part" and "Point"/"point" are accepted, a missing TypeId gives null, and
        /// any other text throws JsonException.
        /// </summary>
        public override JsonTyped? Read(
            ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
        {
            using (var jsonDoc = System.Text.Json.JsonDocument.ParseValue(ref reader))
            {
                if (!jsonDoc.RootElement.TryGetProperty("TypeId", out var typeProperty))
                {
                    return null;
                }

                var typeDiscriminator = typeProperty.GetString();

                return typeDiscriminator switch
                {
                    "Part" or "part" => System.Text.Json.JsonSerializer.Deserialize<JsonMachinePart>(jsonDoc.RootElement, options),
                    "Point" or "point" => System.Text.Json.JsonSerializer.Deserialize<JsonMachinePoint>(jsonDoc.RootElement, options),
                    _ => throw new System.Text.Json.JsonException("'Type' doesn't match a known derived type"),
                };
            }
        }
        /// <summary>
        /// Serializes with the runtime type, so a JsonMachinePart's own properties are written and
        /// not only TypeId.
        /// </summary>
        public override void Write(
            System.Text.Json.Utf8JsonWriter writer, JsonTyped item, System.Text.Json.JsonSerializerOptions options)
        {
            System.Text.Json.JsonSerializer.Serialize(writer, item, item.GetType(), options);
        }


    }

    /// <summary>
    /// TypeId is the discriminator ItemConverter reads; the JSON classes set it in their
    /// constructors.
    /// </summary>
    [JsonConverter(typeof(ItemConverter))]
    public class JsonTyped
    {
        public string TypeId { get; set; } = "";
    }


    /// <summary>
    /// Speed source settings for one item, where TypeId selects which other properties matter. RPM
    /// serves a fixed speed, IntervalFrom/IntervalTo an interval, and Ratio both a multiple of the
    /// parent's speed and the coefficient for tacho and OPC input. AcChannel/AcPoles serve FromAC,
    /// TachoIdx a board tacho and opcInput_id an OPC input. A machine's RequiredFromRPM and
    /// RequiredToRPM set the speed window sent to the device.
    /// </summary>
    public class Speed
    {
        /// <summary>
        /// Cnt follows the last real value and is not a source type.
        /// </summary>
        public enum eTypeId
        {
            Undef = 0,
            RPM = 1,
            Interval = 2,
            Ratio = 3,
            FromAC = 4,
            Tacho = 5,
            OpcInput = 6,
            TachoFromBoard = 7,
            Cnt
        }


        /// <summary>
        /// MemberwiseClone gives a fully independent copy here, because every property is a value
        /// type.
        /// </summary>
        public Speed Clone()
        {
            return (Speed)this.MemberwiseClone();
        }

        /// <summary>
        /// Default Tacho; the part, point and machine constructors set their own type.
        /// </summary>
        public eTypeId TypeId { get; set; } = eTypeId.Tacho;
        public double RPM { get; set; } = Double.NaN;
        /// <summary>
        /// 255 means no channel was chosen; for Interval speed AddOmegaPoint replaces it with the
        /// point's own channel.
        /// </summary>
        public byte VibrationChannel { get; set; } = 255;
        /// <summary>
        /// NaN means no upper bound: GetInfo shows it as "inf" and ExportSpeed as "-".
        /// </summary>
        public double IntervalTo { get; set; } = double.NaN;
        /// <summary>
        /// NaN means no upper limit, in which case AddOmegaPoint sends positive infinity as the
        /// maximum speed.
        /// </summary>
        public double RequiredToRPM { get; set; } = Double.NaN;
        public double Ratio { get; set; } = 1.0;
        public byte AcChannel { get; set; } = 1;
        public UInt32 AcPoles { get; set; } = 2;

        /// <summary>
        /// Short text for the tree: the type name plus the fields that type uses, such as "RPM:1480
        /// RPM", "Interval:&lt;600,inf&gt;" when IntervalTo is NaN, or "FromAC:ch 1, poles(2)".
        /// Undef gives just "Undef".
        /// </summary>
        public string GetInfo()
        {
            string sout = TypeId.ToString();
            switch (TypeId)
            {
                case eTypeId.RPM:
                    sout += ":" + RPM.ToString() + " RPM";
                    break;
                case eTypeId.Interval:
                    sout += ":<" + IntervalFrom.ToString() + "," + (double.IsNaN(IntervalTo) ? "inf" : IntervalTo.ToString()) + ">";
                    break;
                case eTypeId.Ratio:
                    sout += ":" + Ratio.ToString();
                    break;
                case eTypeId.FromAC:
                    sout += ":ch " + AcChannel.ToString() + ", poles(" + AcPoles.ToString() + ")";
                    break;
                case eTypeId.Tacho:
                    sout += ":x " + Ratio.ToString();
                    break;
                case eTypeId.TachoFromBoard:
                    sout += ":x " + Ratio.ToString();
                    break;
                case eTypeId.OpcInput:
                    sout += ":x " + Ratio.ToString();
                    break;
            }
            return sout;
        }

        /// <summary>
        /// Board index for TachoFromBoard; ExportSpeed shows 0 as board A.
        /// </summary>
        public byte TachoIdx { get; set; } = 0;
        public double IntervalFrom { get; set; } = 0;
        /// <summary>
        /// Divided by 60 in AddOmegaPoint to give the minimum speed in Hz.
        /// </summary>
        public double RequiredFromRPM { get; set; } = 0;
        /// <summary>
        /// Key into the project's opcSpeeds.inputs.
        /// </summary>
        public int opcInput_id { get; set; } = 0;
    }

    /// <summary>
    /// Stored form of a machine or part, children included through Items. Machine writes it too,
    /// with TypeId "Machine" and diagType, deviceGuid and StopMeas filled.
    /// </summary>
    public class JsonMachinePart : JsonTyped
    {

        public string Name { get; set; } = "part name";
        public uint Id { get; set; }
        public int ImageId { get; set; }
        public bool StopMeas { get; set; } = false;
        /// <summary>
        /// Children as JsonTyped; ItemConverter restores each one as a part or a point.
        /// </summary>
        public List<JsonTyped> Items { get; set; } = new List<JsonTyped>();

        public Speed speed { get; set; } = new Speed { TypeId = Speed.eTypeId.Tacho };
        public double bandMinHz { get; set; } = 10;
        public double bandMaxHz { get; set; } = 1000;
        public MachineOrPart.eLimits limits { get; set; } = MachineOrPart.eLimits.LIMITS_ISO;
        public MachineOrPart.eGroup group { get; set; }
        public bool limitsInherited { get; set; } = true;
        public double userLimW { get; set; } = 1;
        public double userLimD { get; set; } = 2.5;
        public bool acclimitsInherited { get; set; } = true;
        public double accuserLimW { get; set; } = 1;
        public double accuserLimD { get; set; } = 2.5;

        /// <summary>
        /// It has no setter and is not public, so the serializer neither reads nor writes it, and
        /// it stays 1.
        /// </summary>
        int isoCateg { get; } = 1;
        public MachineOrPart.eMachType machType { get; set; } = MachineOrPart.eMachType.ELMOTOR;
        public Machine.eDiagType diagType { get; set; }
        public string deviceGuid { get; set; } = String.Empty;
        public JsonMachinePart() : base()
        {
            TypeId = "part";
        }

        /// <summary>
        /// Always 1, so ReadParamsFrom maps an Undef group to Grp_3_LR.
        /// </summary>
        public int GetObsoleteIsoGroup()
        {
            return isoCateg;
        }
    }

    /// <summary>
    /// Part below a machine or another part; it can hold further parts and points.
    /// </summary>
    public class MachinePart : MachineOrPart
    {
        /// <summary>
        /// New part: a fresh id from the project, plus the Ratio speed and default limits set by
        /// MachineOrPart.
        /// </summary>
        public MachinePart(Project Project, MachineItem Parent) : base(Project, Parent,"Gearwheels_32_S.png")
        {
            UpdateName();
        }

        /// <summary>
        /// Loaded part: id, settings and children all come from json.
        /// </summary>
        public MachinePart(Project Project,JsonMachinePart json, MachineItem Parent) : base(Project, json, Parent, "Gearwheels_32_S.png")
        {
            UpdateName();
        }
        /// <summary>
        /// Deep copy under to. The new part takes a new id from to's project and copies its
        /// settings through GetJson/ReadParamsFrom, which carry neither id nor children. It then
        /// joins to, after which every part and point child is cloned into it in turn. Returns null
        /// when to refuses the part; a child whose clone comes back null is passed over while the
        /// rest still go in.
        /// </summary>
        public override MachineItem? Clone(MachineItem to)
        {
            MachinePart newMachinePart = new MachinePart(to.mProject, to);
            newMachinePart.ReadParamsFrom(GetJson());
            // The children as they stood before the copy was added, as "to" may be this part.
            List<object> children = Items.Cast<object>().ToList();
            if (!to.AddItem(newMachinePart))
            {
                return null;
            }
            foreach (object obj in children)
            {
                MachineOrPart? mop = obj as MachineOrPart;
                if (mop != null)
                {
                    mop.Clone(newMachinePart);
                    continue;
                }

                MachinePoint? macp = obj as MachinePoint;
                if (macp != null)
                {
                    macp.Clone(newMachinePart);
                    continue;
                }
            }
            return newMachinePart;
        }

        /// <summary>
        /// Accepts only parts and points, appending to Items without touching the item's mParent,
        /// so the item must already have been built with this part as parent. Anything else shows
        /// an error box and returns false.
        /// </summary>
        public override bool AddItem(MachineItem item)
        {
            if (item is MachinePart || item is MachinePoint)
            {
                Items.Add(item);
                return true;
            }
            MessageBox.Show(String.Format("{0} " + Resource.ErrItemIsNotMPartOrMPoint, item.GetPathWithoutRoot()), Resource.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        public override string ItemTypeId { get; } = "MachinePart";
    }

    /// <summary>
    /// Common base of Machine and MachinePart. It holds the velocity and acceleration limit
    /// settings (each either inherited or its own), the group table, band edges and machine type,
    /// and it builds or saves its subtree from JSON.
    /// </summary>
    public abstract class MachineOrPart : MachineDefectContainer
    {
        /// <summary>
        /// Numbered in hundreds by part, with each run closed by a _cnt member; only the members
        /// listed in Groups carry limit values.
        /// </summary>
        public enum eGroup
        {
            Undef = 0,
            Grp_1 = 100,
            Grp_1_cnt,
            Grp_2 = 200,
            Grp_2_STaG_1500_1800 = 201,
            Grp_2_STaG_3000_3600 = 202,
            Grp_2_GT_3000_3600 = 203,
            Grp_2_cnt = 204,
            Grp_3 = 300,
            Grp_3_LR = 301, //Low power up to 300KW, Rigid foundation
            Grp_3_LF = 302, //Low power up to 300KW, Flexible foundation
            Grp_3_MR = 303, //Medium power above 300kW to 50MW, Rigid foundation
            Grp_3_MF = 304, //Medium power above 300kW to 50MW, Flexible foundation
            Grp_3_cnt = 305,
            Grp_4 = 400,
            Grp_4_NRP = 401,
            Grp_4_cnt = 402,
            Grp_5 = 500,
            Grp_5_cnt = 501,
            Grp_6 = 600,
            Grp_6_MC1 = 601,
            Grp_6_MC2 = 602,
            Grp_6_MC3 = 603,
            Grp_6_MC4 = 604,
            Grp_6_MC5 = 605,
            Grp_6_MC6 = 606,
            Grp_6_MC7 = 607,
            Grp_6_cnt = 608,
            Grp_7 = 700,
            Grp_7_C1_below_200kW = 701,
            Grp_7_C1_above_200kW = 702,
            Grp_7_C2_below_200kW = 703,
            Grp_7_C2_above_200kW = 704,
            Grp_7_cnt = 705,
            Grp_8 = 800,
            Grp_8_HC_Foundation = 801,
            Grp_8_HC_Frame = 802,
            Grp_8_HC_Cyl_Lat = 803,
            Grp_8_HC_Cyl_Rod = 804,
            Grp_8_HC_Dampers = 805,
            Grp_8_HC_Piping = 806,
            Grp_8_VC_Foundation = 807,
            Grp_8_VC_Frame = 808,
            Grp_8_VC_Cyl_Lat = 809,
            Grp_8_VC_Cyl_Rod = 810,
            Grp_8_VC_Dampers = 811,
            Grp_8_VC_Piping = 812,
            Grp_8_cnt = 813,
            Grp_9 = 900,
            Grp_9_VR_3_15 = 901,
            Grp_9_VR_5_0 = 902,
            Grp_9_VR_8_0 = 903,
            Grp_9_VR_12_5 = 904,
            Grp_9_VR_20_0 = 905,
            Grp_9_cnt = 906
        }
        

        /// <summary>
        /// LIMITS_UNDEFINED and LIMITS_CNT bound the valid range that MachinePoint.GetIsoLimits
        /// checks.
        /// </summary>
        public enum eLimits
        {
            LIMITS_UNDEFINED,
            LIMITS_ISO,
            LIMITS_USER,
            LIMITS_CNT
        }

        /// <summary>
        /// Table of groups with menu text, description and the warning and danger values that
        /// GetIsoLimits returns under LIMITS_ISO. Entry 0 is the Undef fallback that GetGroup
        /// returns for any group missing here, such as Grp_1 or Grp_5, giving 0 and 0.
        /// </summary>
        public static List<sGroup> Groups = new List<sGroup>
        {
            new sGroup(eGroup.Undef, ePart.Undef, "Unknown?", "Unknown?", 0, 0),
            new sGroup (eGroup.Grp_2_STaG_1500_1800, ePart.Part_2, Resource.P2_STaG_1500_Menu, Resource.P2_STaG_1500_Desc, 5.3, 8.5),
            new sGroup (eGroup.Grp_2_STaG_3000_3600, ePart.Part_2, Resource.P2_STaG_3000_Menu, Resource.P2_STaG_3000_Desc, 7.5, 11.8),
            new sGroup (eGroup.Grp_2_GT_3000_3600, ePart.Part_2, Resource.P2_GT_3000_Menu, Resource.P2_GT_3000_Desc, 9.3, 14.7),

            new sGroup (eGroup.Grp_3_LR, ePart.Part_3, Resource.P3_G1_LR_Menu, Resource.P3_G1_LR_Desc, 4.5, 7.1),
            new sGroup (eGroup.Grp_3_LF, ePart.Part_3, Resource.P3_G1_LF_Menu, Resource.P3_G1_LF_Desc, 7.1, 11),
            new sGroup (eGroup.Grp_3_MR, ePart.Part_3, Resource.P3_G2_MR_Menu, Resource.P3_G2_MR_Desc, 2.8, 4.5),
            new sGroup (eGroup.Grp_3_MF, ePart.Part_3, Resource.P3_G2_MF_Menu, Resource.P3_G2_MF_Desc, 4.5, 7.1),

            new sGroup (eGroup.Grp_4_NRP, ePart.Part_4, Resource.P4_NRP_Menu, Resource.P4_NRP_Desc, 9.3, 14.7),

            new sGroup (eGroup.Grp_6_MC1, ePart.Part_6, Resource.P6_MC1_Menu, Resource.P6_MC1_Desc, 4.46, 7.07),
            new sGroup (eGroup.Grp_6_MC2, ePart.Part_6, Resource.P6_MC2_Menu, Resource.P6_MC2_Desc, 7.07, 11.2),
            new sGroup (eGroup.Grp_6_MC3, ePart.Part_6, Resource.P6_MC3_Menu, Resource.P6_MC3_Desc, 11.2, 17.8),
            new sGroup (eGroup.Grp_6_MC4, ePart.Part_6, Resource.P6_MC4_Menu, Resource.P6_MC4_Desc, 17.8, 28.2),
            new sGroup (eGroup.Grp_6_MC5, ePart.Part_6, Resource.P6_MC5_Menu, Resource.P6_MC5_Desc, 28.2, 44.6),
            new sGroup (eGroup.Grp_6_MC6, ePart.Part_6, Resource.P6_MC6_Menu, Resource.P6_MC6_Desc, 44.6, 70.7),
            new sGroup (eGroup.Grp_6_MC7, ePart.Part_6, Resource.P6_MC7_Menu, Resource.P6_MC7_Desc, 70.7, 112),
            
            new sGroup (eGroup.Grp_7_C1_below_200kW, ePart.Part_7, Resource.P7_C1_below_200kW_Menu, Resource.P7_C1_below_200kW_Desc, 4, 6.6),
            new sGroup (eGroup.Grp_7_C1_above_200kW, ePart.Part_7, Resource.P7_C1_above_200kW_Menu, Resource.P7_C1_above_200kW_Desc, 5, 7.6),
            new sGroup (eGroup.Grp_7_C2_below_200kW, ePart.Part_7, Resource.P7_C2_below_200kW_Menu, Resource.P7_C2_below_200kW_Desc, 5.1, 8.5),
            new sGroup (eGroup.Grp_7_C2_above_200kW, ePart.Part_7, Resource.P7_C2_above_200kW_Menu, Resource.P7_C2_above_200kW_Desc, 6.1, 9.5),

            new sGroup (eGroup.Grp_8_HC_Foundation, ePart.Part_8, Resource.P8_HC_Foundation_Menu, Resource.P8_HC_Foundation_Desc, 3, 4.5),
            new sGroup (eGroup.Grp_8_HC_Frame, ePart.Part_8, Resource.P8_HC_Frame_Menu, Resource.P8_HC_Frame_Desc, 8, 12),
            new sGroup (eGroup.Grp_8_HC_Cyl_Lat, ePart.Part_8, Resource.P8_HC_Cyl_Lat_Menu, Resource.P8_HC_Cyl_Lat_Desc, 13, 19.5),
            new sGroup (eGroup.Grp_8_HC_Cyl_Rod, ePart.Part_8, Resource.P8_HC_Cyl_Rod_Menu, Resource.P8_HC_Cyl_Rod_Desc, 16, 24),
            new sGroup (eGroup.Grp_8_HC_Dampers, ePart.Part_8, Resource.P8_HC_Dampers_Menu, Resource.P8_HC_Dampers_Desc, 19, 28.5),
            new sGroup (eGroup.Grp_8_HC_Piping, ePart.Part_8, Resource.P8_HC_Piping_Menu, Resource.P8_HC_Piping_Desc, 19, 28.5),
            new sGroup (eGroup.Grp_8_VC_Foundation, ePart.Part_8, Resource.P8_VC_Foundation_Menu, Resource.P8_VC_Foundation_Desc, 3, 4.5),
            new sGroup (eGroup.Grp_8_VC_Frame, ePart.Part_8, Resource.P8_VC_Frame_Menu, Resource.P8_VC_Frame_Desc, 8, 12),
            new sGroup (eGroup.Grp_8_VC_Cyl_Lat, ePart.Part_8, Resource.P8_VC_Cyl_Lat_Menu, Resource.P8_VC_Cyl_Lat_Desc, 16, 24),
            new sGroup (eGroup.Grp_8_VC_Cyl_Rod, ePart.Part_8, Resource.P8_VC_Cyl_Rod_Menu, Resource.P8_VC_Cyl_Rod_Desc, 13, 19.5),
            new sGroup (eGroup.Grp_8_VC_Dampers, ePart.Part_8, Resource.P8_VC_Dampers_Menu, Resource.P8_VC_Dampers_Desc, 19, 28.5),
            new sGroup (eGroup.Grp_8_VC_Piping, ePart.Part_8, Resource.P8_VC_Piping_Menu, Resource.P8_VC_Piping_Desc, 19, 28.5),

            new sGroup (eGroup.Grp_9_VR_3_15, ePart.Part_9, Resource.P9_VR_3_15_Menu, Resource.P9_VR_3_15_Desc, 3.15, 5),
            new sGroup (eGroup.Grp_9_VR_5_0, ePart.Part_9, Resource.P9_VR_5_0_Menu, Resource.P9_VR_5_0_Desc, 5, 8),
            new sGroup (eGroup.Grp_9_VR_8_0, ePart.Part_9, Resource.P9_VR_8_0_Menu, Resource.P9_VR_8_0_Desc, 8, 12.5),
            new sGroup (eGroup.Grp_9_VR_12_5, ePart.Part_9, Resource.P9_VR_12_5_Menu, Resource.P9_VR_12_5_Desc, 12.5, 20),
            new sGroup (eGroup.Grp_9_VR_20_0, ePart.Part_9, Resource.P9_VR_20_0_Menu, Resource.P9_VR_20_0_Desc, 20, 31.5),
        };


        /// <summary>
        /// One row of Groups; GetIsoLimits copies Warning and Danger as they stand.
        /// </summary>
        public struct sGroup
        {
            public eGroup Group = eGroup.Undef;
            public ePart Part = ePart.Undef;
            public String Name = "";
            public String Description = "";
            public double Warning = 0;
            public double Danger = 0;

            public sGroup(eGroup group,ePart part,String name,  String description, double warning, double danger)
            {
                Group = group;
                Part = part;
                Name = name;
                Description = description;
                Warning = warning;
                Danger = danger;
            }
        }
        /// <summary>
        /// Key of Parts; no row of Groups uses Part_1 or Part_5.
        /// </summary>
        public enum ePart
        {
            Undef = 0,
            Part_1 = 1,
            Part_2 = 2,
            Part_3 = 3,
            Part_4 = 4,
            Part_5 = 5,
            Part_6 = 6,
            Part_7 = 7,
            Part_8 = 8,
            Part_9 = 9,
        }

        /// <summary>
        /// UNDEF and CNT bound the range that MachinePoint.GetMachineType accepts.
        /// </summary>
        public enum eMachType
        {
            UNDEF = 0,
            ELMOTOR = 1,
            FAN = 2,
            PUMP = 3,
            OTHER = 4,
            CNT = 5
        }

        public struct sPart
        {
            public string MenuName;
            public string Description;

            public sPart(string menuName, string description)
            {
                MenuName = menuName;
                Description = description;
            }
        }

        /// <summary>
        /// Menu name and description per part, with entries for Undef and for exactly the parts
        /// that occur in Groups.
        /// </summary>
        public static Dictionary<ePart, sPart> Parts = new Dictionary<ePart, sPart>
        {
            { ePart.Undef, new sPart("?Unknown","?Unknown") },
            { ePart.Part_2, new sPart(Resource.IsoPart2_Menu,Resource.IsoPart2) },
            { ePart.Part_3,new sPart(Resource.IsoPart3_Menu,Resource.IsoPart3)},
            { ePart.Part_4,new sPart(Resource.IsoPart4_Menu,Resource.IsoPart4)},
            { ePart.Part_6,new sPart(Resource.IsoPart6_Menu,Resource.IsoPart6)},
            { ePart.Part_7,new sPart(Resource.IsoPart7_Menu,Resource.IsoPart7)},
            { ePart.Part_8,new sPart(Resource.IsoPart8_Menu,Resource.IsoPart8)},
            { ePart.Part_9,new sPart(Resource.IsoPart9_Menu,Resource.IsoPart9)},
       };
        /// <summary>
        /// When true, the velocity limits come from an ancestor; see GetVelLimitsPart, GetLimitPart
        /// and MachinePoint.GetIsoLimits.
        /// </summary>
        public bool limitsInherited { get; set; } = true;
        public eLimits limits { get; set; } = eLimits.LIMITS_ISO;

        /// <summary>
        /// Own velocity limits, used when limits is LIMITS_USER.
        /// </summary>
        public double userLimW { get; set; } = 1;
        public double userLimD { get; set; } = 2.0;
        /// <summary>
        /// Same choice for acceleration limits; a Machine sets it to false in its constructor, so
        /// GetAccLimitPart's search ends at the machine at the latest.
        /// </summary>
        public bool acclimitsInherited { get; set; } = true;
        public double userAccW { get; set; } = 1;
        public double userAccD { get; set; } = 2.5;
        public eMachType machType { get; set; } = eMachType.ELMOTOR;
        /// <summary>
        /// Band edges; MachinePoint.GetBand reads them only from the machine, never from parts.
        /// </summary>
        public double bandMinHz = 10;// in Hz
        public double bandMaxHz = 1000;// in Hz


        /// <summary>
        /// Default group Grp_3_LR until ReadParamsFrom sets one.
        /// </summary>
        public sGroup Group = GetGroup(eGroup.Grp_3_LR);
        public double InputPower { get; set; } = double.NaN;
        public int Vanes { get; set; } = int.MaxValue;

        /// <summary>
        /// Copies settings from json into this item, but not its id, children or OPC values; Clone
        /// and the JSON constructor use it. A speed of type Undef is turned into Tacho with
        /// IntervalFrom 0. Machine overrides it to read diagType, device and StopMeas as well.
        /// </summary>
        public virtual void ReadParamsFrom(JsonMachinePart json)
        {
            mName = json.Name;
            // A copy, so that an item cloned through GetJson does not share its speed.
            speed = json.speed.Clone();
            if (speed.TypeId == Speed.eTypeId.Undef)
            {
                speed.TypeId = Speed.eTypeId.Tacho;
                speed.IntervalFrom = 0;
            }
            bandMinHz = json.bandMinHz;
            bandMaxHz = json.bandMaxHz;
            // An Undef group falls back to the old numeric category, where 1 to 4 pick the four
            // Grp_3 groups; any other number keeps the current Group.
            if (json.group == eGroup.Undef)
            {
                switch (json.GetObsoleteIsoGroup())
                {
                    case 1:
                        this.Group = GetGroup(eGroup.Grp_3_LR);
                        break;
                    case 2:
                        this.Group = GetGroup(eGroup.Grp_3_LF);
                        break;
                    case 3:
                        this.Group = GetGroup(eGroup.Grp_3_MR);
                        break;
                    case 4:
                        this.Group = GetGroup(eGroup.Grp_3_MF);
                        break;
                }
            }
            else
            {
                this.Group = GetGroup(json.group);
            }
            limits = json.limits;
            limitsInherited = json.limitsInherited;
            userLimW = json.userLimW;
            userLimD = json.userLimD;
            acclimitsInherited = json.acclimitsInherited;
            userAccW = json.accuserLimW;
            userAccD = json.accuserLimD;
            machType = json.machType;
            imageId = json.ImageId;
        }

        /// <summary>
        /// New item: an id from the project's counter, a Ratio speed so it follows its parent, and
        /// inherited acceleration limits.
        /// </summary>
        public MachineOrPart(Project Project, MachineItem Parent,String Image) : base(Project, Project.GetNewId(), Parent, Image)
        {
            speed.TypeId = Speed.eTypeId.Ratio;
            acclimitsInherited = true;
            UpdateName();
        }
        /// <summary>
        /// Loaded item: it keeps the stored id, reads its settings, then builds each child from
        /// json.Items recursively, adding them straight to Items. Children of unknown type are
        /// skipped, and every JsonMachinePart child becomes a MachinePart.
        /// </summary>
        public MachineOrPart(Project Project, JsonMachinePart json,MachineItem Parent, String Image) : base(Project, json.Id, Parent, Image)
        {
            // For a Machine this runs the Machine override, since the call is virtual, before the
            // Machine constructor body does.
            ReadParamsFrom(json);
            foreach (JsonTyped item in json.Items)
            {
                JsonMachinePart? vJsonMachPart = item as JsonMachinePart;
                if (vJsonMachPart != null)
                {
                    MachinePart mp = new MachinePart(Project, vJsonMachPart, this);
                    this.Items.Add(mp);
                    continue;
                }
                JsonMachinePoint? vJsonMachPoint = item as JsonMachinePoint;
                if (vJsonMachPoint != null)
                {
                    MachinePoint mp = new MachinePoint(Project, vJsonMachPoint, this);
                    this.Items.Add(mp);
                    continue;
                }
            }
            UpdateName();
        }
        /// <summary>
        /// Snapshot of the settings and, recursively, of all part and point children; speed is
        /// placed in as this item's own object.
        /// </summary>
        public virtual JsonMachinePart GetJson()
        {
            var root = new JsonMachinePart();
            root.Name = mName;
            root.speed = speed;
            root.bandMinHz = bandMinHz;
            root.bandMaxHz = bandMaxHz;
            root.group = Group.Group;
            root.limits = limits;
            root.limitsInherited = limitsInherited;
            root.userLimW = userLimW;
            root.userLimD = userLimD;
            root.acclimitsInherited = acclimitsInherited;
            root.accuserLimW = userAccW;
            root.accuserLimD = userAccD;
            root.machType = machType;
            root.Id = internalId;
            root.ImageId = imageId;
            foreach (object obj in Items)
            {

                MachineOrPart? macpart = obj as MachineOrPart;
                if (macpart != null)
                {
                    root.Items.Add(macpart.GetJson());
                    continue;
                }
                MachinePoint? macpoint = obj as MachinePoint;
                if (macpoint != null)
                {
                    root.Items.Add(macpoint.GetJson());
                    continue;
                }
            }
            return root;
        }

        public MachineOrPart? GetVelLimitsPart()
        {
            // For this part or parent part in which are defined Vel Limits
            // This part limitsInherited(false) or parent part or machine
            if (limitsInherited) //go deeper
            {
                // A Machine's parent is the root, not a MachineOrPart, so the climb stops at the
                // machine even if the machine inherits too.
                MachineOrPart? mop = this.mParent as MachineOrPart;
                if (mop != null)
                {
                    return mop.GetVelLimitsPart();
                }
            }
            return this;
        }
        /// <summary>
        /// Linear search of Groups; an unknown group yields the Undef row at index 0.
        /// </summary>
        public static sGroup GetGroup(eGroup group)
        {
            foreach(var item in Groups)
            {
                if (item.Group == group)
                {
                    return item;
                }
            }
            return Groups[0];
        }

        /// <summary>
        /// Adds this item if it uses the OPC input, then recurses into every MachineItem child:
        /// points add themselves and defect nodes add nothing.
        /// </summary>
        public override void WhereIsUsedOpcSpeedInput(ref List<MachineItem> pItems, int opcInputId)
        {
            if (this.IsUsedOpcInputId(opcInputId))
            {
                pItems.Add(this);
            }
            foreach (object itemobj in Items)
            {
                MachineItem? item = itemobj as MachineItem;
                if (item != null)
                {
                    item.WhereIsUsedOpcSpeedInput(ref pItems, opcInputId);
                    continue;
                }
            }
        }
        public MachineOrPart GetLimitPart()
        {
            //return the part with vel branch definition.
            //if machine or limitsInherited=false -return
            //else cal parent function
            Machine ?mach = this as Machine;
            if (mach != null)
            {
                return mach;
            }
            if (!limitsInherited)
            {
                return this;
            }
            // For a part the parent is a part or a machine, so the machine test above ends the
            // climb.
            MachineOrPart? mp = (MachineOrPart?)this.mParent;
            if (mp == null)
            {
                throw new NotImplementedException();
            }
            return mp.GetLimitPart();
        }

        public MachineOrPart GetAccLimitPart()
        {
            //return the part with acc branch definition.
            //if machine or acclimitsInherited =false - return
            //else cal parent function
            Machine? mach = this as Machine;
            if (mach != null)
            {
                return mach;
            }
            if (!acclimitsInherited)
            {
                return this;
            }
            MachineOrPart? mp = (MachineOrPart?)this.mParent;
            if (mp == null)
            {
                throw new NotImplementedException();
            }
            return mp.GetAccLimitPart();
        }

        /// <summary>
        /// Called every second through RootItem.Update from the project timer: children update
        /// depth-first, then this item's semaphore and name follow.
        /// </summary>
        public override void Update()
        {
            foreach (object mach in Items)
            {
                MachineItem? item = mach as MachineItem;
                if (item == null)
                {
                    continue;
                }

                item.Update();
            }
            treeSemaphore.Redraw();
            UpdateName();
        }

        /// <summary>
        /// Same list as GetAvailableDefects; no ranking is applied.
        /// </summary>
        public List<PointDefect> GetWorstDefects()
        {
            return GetAvailableDefects();
        }
        /// <summary>
        /// Used when a machine's saved device guid is not found: depth-first, the first part that
        /// yields a device or the first point directly under this item decides.
        /// </summary>
        protected A3xxx.Device? GetOldDeviceFromFirstPoint()
        {
            foreach (object item in Items)
            {
                MachinePart? mpart = item as MachinePart;
                A3xxx.Device? partDevice = mpart?.GetOldDeviceFromFirstPoint();
                if (partDevice != null)
                {
                    return partDevice;
                }
                MachinePoint? mpoint = item as MachinePoint;
                if (mpoint != null)
                {
                    // A first point whose saved guid matches no device still ends the search, in
                    // that case with null.
                    return mProject.GetDeviceByGuid(mpoint.old_deviceGuid);
                }
            }
            return null;
        }
        /// <summary>
        /// Depth-first search, in child order, for the first point with machThold_mms above 0; NaN
        /// and zero fail the test. AddOmegaPoint gives that point its threshold and every other
        /// point of the machine infinity.
        /// </summary>
        public MachinePoint? GetTholdPoint()
        {
            foreach (object obj in Items)
            {
                MachinePoint? point = obj as MachinePoint;
                if (point != null)
                {
                    if (!(point.machThold_mms > 0))
                    {
                        continue;
                    }
                    return point;
                }
                MachineOrPart? mop = obj as MachineOrPart;
                if (mop != null)
                {
                    MachinePoint? p = mop.GetTholdPoint();
                    if (p != null)
                    {
                        return p;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// True when any point at any depth below has direction dir.
        /// </summary>
        public bool HasPointWithDirection(MachinePoint.eDirection dir)
        {
            foreach (object item in Items)
            {
                MachinePoint? point = item as MachinePoint;
                if (point != null)
                {
                    if (point.direction == dir)
                    {
                        return true;
                    }
                }
                MachineOrPart? mop = item as MachineOrPart;
                if (mop != null)
                {
                    if (mop.HasPointWithDirection(dir))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override UserControl GetTabControl()
        {
            return new MachinePartControl(this);
        }

        /// <summary>
        /// Tree suffix: "[M]" for a machine, then, when ShowTreeValues is on, its own and its
        /// calculated speed, as in "[M] thisspd:Tacho:x 1, , calcspd:Tacho:x 1". For a part with
        /// the setting off the result is empty rather than null, so UpdateName still appends a
        /// space.
        /// </summary>
        public override string? GetAdditionalInfo()
        {
            string sout = "";

            if (this is Machine)
            {
                sout += "[M]";
            }
            if (App.settings.ShowTreeValues)
            {
                sout += " thisspd:";
                if (speed != null)
                {
                    sout += speed.GetInfo();
                }
                else
                {
                    sout += "?";
                }
                sout += ", ";
                sout += ", calcspd:";
                Speed? calcSpeed = GetCalculatedSpeed();
                if (calcSpeed != null)
                {
                    sout += calcSpeed.GetInfo();
                }
                else
                {
                    sout += "?";
                }
            }
            return sout;
        }
    }
    /// <summary>
    /// Stored form of a point; it carries no children and its TypeId is "point".
    /// </summary>
    public class JsonMachinePoint : JsonTyped
    {
        public string Name { get; set; } = "point name";

        public uint Id { get; set; }
        public double machThold_mms { get; set; } = 0.0;
        /// <summary>
        /// Device link as stored per point; a Machine falls back to it when its own device guid is
        /// not found.
        /// </summary>
        public string deviceGuid { get; set; } = "undefined guid";
        public byte deviceChannel { get; set; } = 255;
        public bool limVelInherited { get; set; } = true;
        public double limVelW { get; set; } = 1;
        public double limVelD { get; set; } = 1;
        public MachinePoint.eDirection direction { get; set; } = MachinePoint.eDirection.Radial;
        public MachinePoint.eBearingType bearingType { get; set; } = MachinePoint.eBearingType.Rolling;

        public MachinePoint.eBearingLim limAccType { get; set; } = MachinePoint.eBearingLim.BySpeed;
        public double limAccCoef { get; set; } = 1.0;
        public bool limAccInherited { get; set; } = true;
        public double limAccW { get; set; } = 1;
        public double limAccD { get; set; } = 2;

        public Speed speed { get; set; } = new Speed { TypeId = Speed.eTypeId.Tacho, TachoIdx = 0 };
        public JsonMachinePoint() : base()
        {
            TypeId = "point";
        }
    }
    /// <summary>
    /// Measurement point: a sensor channel on the machine's device, a direction and bearing type,
    /// and its own or inherited velocity and acceleration limits. Its tree children are its defect
    /// nodes, shown or hidden on each Update according to the machine's diagnostic type and the
    /// point's direction.
    /// </summary>
    public class MachinePoint : MachineDefectContainer
    {
        /// <summary>
        /// Read for the fallback in MachineOrPart.GetOldDeviceFromFirstPoint and written back on
        /// save.
        /// </summary>
        public string old_deviceGuid { get; set; } = "undefined guid";
        /// <summary>
        /// Channel number counted from 1, with 255 meaning none. AddOmegaPoint ignores a point
        /// whose channel is outside 1..ACSensors.Length.
        /// </summary>
        public byte deviceChannel { get; set; } = 255;
        /// <summary>
        /// When false, limVelW and limVelD are this point's velocity limits and GetIsoLimits
        /// reports LIMITS_USER.
        /// </summary>
        public bool limVelInherited { get; set; } = true;
        public double limVelW { get; set; } = 1.0;
        public double limVelD { get; set; } = 2.5;
        public eBearingLim limAccType { get; set; } = eBearingLim.BySpeed;
        public double limAccCoef = 1.0;

        /// <summary>
        /// Own acceleration limits, used by GetBearingLimits when limAccInherited is false.
        /// </summary>
        public double limAccW { get; set; } = 1;
        public double limAccD { get; set; } = 2.5;

        public enum eBearingLim
        {
            ByValue,
            BySpeed
        }

        /// <summary>
        /// New point: a fresh id, a Ratio speed so it follows its parent, and inherited
        /// acceleration limits. limAccInherited has no initializer and would otherwise be false.
        /// </summary>
        public MachinePoint(Project Project, MachineItem Parent) : base(Project, Project.GetNewId(), Parent, "Sensor01_32_S.png")
        {
            speed.TypeId = Speed.eTypeId.Ratio;
            limAccInherited = true;
            UpdateName();
        }

        /// <summary>
        /// A point's only tree children are defects, so only the point itself is checked.
        /// </summary>
        public override void WhereIsUsedOpcSpeedInput(ref List<MachineItem> pItems, int opcInputId)
        {
            if (IsUsedOpcInputId(opcInputId))
            {
                pItems.Add(this);
            }
        }

        /// <summary>
        /// Copies every stored setting except the id; speed is cloned, so two points never share
        /// one Speed object.
        /// </summary>
        internal void ReadParamsFrom(JsonMachinePoint json)
        {
            mName = json.Name;
            old_deviceGuid = json.deviceGuid;
            deviceChannel = json.deviceChannel;
            direction = json.direction;
            bearingType = json.bearingType;
            speed = json.speed.Clone();
            limVelInherited = json.limVelInherited;
            limVelW = json.limVelW;
            limVelD = json.limVelD;
            limAccType = json.limAccType;
            limAccCoef = json.limAccCoef;
            limAccInherited = json.limAccInherited;
            limAccW = json.limAccW;
            limAccD = json.limAccD;
            machThold_mms = json.machThold_mms;
        }

        /// <summary>
        /// Copy under to, with a new id from to's project. The defects are new objects made by the
        /// constructor, so none of their values carry over. Returns null when to refuses the point.
        /// </summary>
        public override MachineItem? Clone(MachineItem to)
        {
            MachinePoint newMachinePoint = new MachinePoint(to.mProject, to);
            newMachinePoint.ReadParamsFrom(this.GetJson());
            if (!to.AddItem(newMachinePoint))
            {
                return null;
            }
            return newMachinePoint;
        }

        /// <summary>
        /// Points accept no children through AddItem; defect nodes are added by UpdateTW instead.
        /// </summary>
        public override bool AddItem(MachineItem? item)
        {
            MessageBox.Show(Resource.ErrCantAddItemsToMP, Resource.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
        /// <summary>
        /// Loaded point: it keeps the stored id, and its defect nodes appear on the first Update.
        /// </summary>
        public MachinePoint(Project Project, JsonMachinePoint json, MachineItem Parent) : base(Project, json.Id, Parent, "Sensor01_32_S.png")
        {
            ReadParamsFrom(json);
            UpdateName();
        }

        public JsonMachinePoint GetJson()
        {
            JsonMachinePoint point = new JsonMachinePoint();
            point.Name = mName;
            point.deviceGuid = old_deviceGuid;
            point.deviceChannel = deviceChannel;
            point.direction = direction;
            point.bearingType = bearingType;
            point.Id = internalId;
            point.speed = speed;
            point.limVelInherited = limVelInherited;
            point.limVelW = limVelW;
            point.limVelD = limVelD;
            point.limAccType = limAccType;
            point.limAccCoef = limAccCoef;
            point.limAccInherited = limAccInherited;
            point.limAccW = limAccW;
            point.limAccD = limAccD;
            point.machThold_mms = machThold_mms;
            return point;
        }

        /// <summary>
        /// Tree suffix "[Pt Ch:3]", or "[Pt Ch:?]" when no channel is set. With ShowTreeValues on
        /// it adds the point's own and calculated speed, then velocity, acceleration and processed
        /// acceleration, each shown as "?" when its status is not Good.
        /// </summary>
        public override string? GetAdditionalInfo()
        {
            string sout = "[Pt Ch:";
            if (deviceChannel == 255)
            {
                sout += "?";
            }
            else
            {
                sout += (deviceChannel).ToString();
            }
          
            sout += "]";
            if (!App.settings.ShowTreeValues)
            {
                return sout;
            }
            sout += " thisspd:";
            if (speed != null)
            {
                sout += speed.GetInfo();
            }
            else
            {
                sout += "?";
            }
            sout += ", ";
            sout += ", calcspd:";
            Speed? calcSpeed = GetCalculatedSpeed();
            if (calcSpeed != null)
            {
                sout += calcSpeed.GetInfo();
            }
            else
            {
                sout += "?";
            }
            sout += ", ";
            // StatusCode.IsGood tests only the severity, so any Good-class code passes, not just
            // Good itself.
            if (StatusCode.IsGood(velValue.ValueInfo))
            {
                // Truncates toward zero at three decimals: 1.23456 gives 1.234 and -0.0019 gives
                // -0.001.
                sout += Math.Truncate(velValue.Value * 1000)/1000;
            }
            else
            {
                sout += "?";
            }

            sout += " mm/s, ";
            if (StatusCode.IsGood(accValue.ValueInfo))
            {
                sout += Math.Truncate(accValue.Value * 1000) / 1000;
            }
            else
            {
                sout += "?";
            }
            sout += " g, ";

            if (StatusCode.IsGood(accMedValue.ValueInfo))
            {
                sout += Math.Truncate(accMedValue.Value * 1000) / 1000;
            }
            else
            {
                sout += "?";
            }
            sout += " g-med";
            return sout;
        }
        /// <summary>
        /// No initializer: false unless the new-point constructor sets it or JSON supplies it.
        /// </summary>
        public bool limAccInherited {  get; set; }
        /// <summary>
        /// Threshold that GetTholdPoint picks up when it is above 0.
        /// </summary>
        public double machThold_mms { get; set; } = 0.0;
        public enum eBearingType
        {
            Rolling,
            Journal,
        }
        public enum eDirection
        {
            Radial,
            Axial,
        }
        public eDirection direction { get; set; } = eDirection.Radial;
        public eBearingType bearingType = eBearingType.Rolling;

        /// <summary>
        /// Walks up through parts to the first one whose machType lies strictly between UNDEF and
        /// CNT; since parts default to ELMOTOR, the nearest part usually decides. Reaching an item
        /// that is not a part, such as the root, gives UNDEF.
        /// </summary>
        public MachineOrPart.eMachType GetMachineType()
        {
            MachineItem? parent = mParent;
            while (parent != null)
            {
                MachineOrPart? part = parent as MachineOrPart;
                if (part == null)
                {
                    break;
                }
                if (part.machType > MachineOrPart.eMachType.UNDEF && part.machType < MachineOrPart.eMachType.CNT)
                {
                    return part.machType;
                }

                parent = part.mParent;
            }
            return MachineOrPart.eMachType.UNDEF;
        }

        /// <summary>
        /// Nearest Machine ancestor, or null when the point is not under one.
        /// </summary>
        public Machine? GetMachine()
        {
            MachineItem? parent = mParent;
            while (parent != null)
            {
                var machine = parent as Machine;
                if (machine != null)
                {
                    return machine;
                }
                parent = parent.mParent;
            }
            return null;
        }

        // 0 for iso, 1 for Bearing
        public Machine.eDiagType GetMachineDiagType()
        {
            // A point outside a machine has no diagnostic type, so this throws; every availability
            // check below goes through here.
            Machine? machine = GetMachine();
            if (machine == null)
            {
                throw new NotImplementedException();
            }
            return machine.diagType;
        }

        /// <summary>
        /// Iso, unbalance, looseness, misalignment and other apply only to General machines, with
        /// unbalance and looseness only on radial points and misalignment only on axial ones.
        /// Bearing applies to both General and Bearing, so a Bearing machine shows the bearing
        /// defect alone.
        /// </summary>
        public bool IsIsoAvailable()
        {
            return GetMachineDiagType() == Machine.eDiagType.General;
        }

        public ISODefect? GetISODefect()
        {
            return isoDefect;
        }

        public BearDefect? GetBearingDefect()
        {
            return bearingDefect;
        }
        public bool IsUnbalAvailable()
        {
            return GetMachineDiagType() == Machine.eDiagType.General && direction == eDirection.Radial;
        }

        public bool IsLoosAvailable()
        {
            return GetMachineDiagType() == Machine.eDiagType.General && direction == eDirection.Radial;
        }
        public bool IsMisalAvailable()
        {
            return GetMachineDiagType() == Machine.eDiagType.General && direction == eDirection.Axial;
        }
        public bool IsOtherAvailable()
        {
            return GetMachineDiagType() == Machine.eDiagType.General;
        }

        public bool IsBearingAvailable()
        {
            return GetMachineDiagType() == Machine.eDiagType.General || GetMachineDiagType() == Machine.eDiagType.Bearing;
        }

        /// <summary>
        /// Finds the velocity warning and danger for this point and reports where they came from.
        /// Own limits win when limVelInherited is false. Otherwise it climbs past items that are
        /// not parts and past inheriting parts, but never skips a Machine for inheriting. The first
        /// part with LIMITS_ISO gives its group's values, and with LIMITS_USER its userLimW/D.
        /// Example: point and part inherit, machine has LIMITS_ISO and Grp_3_LF, giving Warn 7.1,
        /// Danger 11 and LIMITS_ISO. With no match it returns LIMITS_UNDEFINED and leaves Warn and
        /// Danger as they were passed.
        /// </summary>
        public MachineOrPart.eLimits GetIsoLimits(ref double Warn, ref double Danger)
        {
            if (!limVelInherited)
            {
                Warn = limVelW;
                Danger = limVelD;
                return MachineOrPart.eLimits.LIMITS_USER;
            }
            MachineItem? parent = mParent;
            while (parent != null)
            {
                MachineOrPart? part = parent as MachineOrPart;
                if (part == null)
                {
                    parent = parent.mParent;
                    continue;
                }
                if (part.limitsInherited && (part as Machine) == null)
                {
                    parent = part.mParent;
                    continue;
                }
                if (part.limits > MachineOrPart.eLimits.LIMITS_UNDEFINED && part.limits < MachineOrPart.eLimits.LIMITS_CNT)
                {
                    switch (part.limits)
                    {
                        case MachineOrPart.eLimits.LIMITS_ISO:
                            Warn = part.Group.Warning;
                            Danger = part.Group.Danger;
                            break;
                        case MachineOrPart.eLimits.LIMITS_USER:
                            Warn = part.userLimW;
                            Danger = part.userLimD;
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                    return part.limits;
                }
                parent = part.mParent;
            }
            return MachineOrPart.eLimits.LIMITS_UNDEFINED;
        }

        /// <summary>
        /// Acceleration warning and danger. These are the point's own limAccW/D when not inherited,
        /// otherwise the userAccW/D of the part that GetAccLimitPart finds from the parent, which
        /// is the machine at most. A parent that is not a part or machine throws. AddOmegaPoint
        /// passes null for speed.
        /// </summary>
        public void GetBearingLimits(Speed speed, ref double warnG, ref double dangerG)
        {
            if (limAccInherited)
            {
                MachineOrPart? pmp = this.mParent as MachineOrPart;
                if (pmp != null)
                {
                    MachineOrPart mop = pmp.GetAccLimitPart();
                    warnG = mop.userAccW;
                    dangerG = mop.userAccD;
                    return;
                }
                throw new NotImplementedException();
            }
            warnG = limAccW;
            dangerG = limAccD;
        }
        /// <summary>
        /// Takes the band from the nearest Machine ancestor, skipping parts; with no machine above,
        /// it gives 2 to 1000 Hz.
        /// </summary>
        public void GetBand(ref double minHz, ref double maxHz)
        {
            MachineItem? parent = mParent;
            while (parent != null)
            {
                Machine? machine = parent as Machine;
                if (machine == null)
                {
                    parent = parent.mParent;
                    continue;
                }
                minHz = machine.bandMinHz;
                maxHz = machine.bandMaxHz;
                return;
            }
            minHz = 2;
            maxHz = 1000;
            return;
        }

        /// <summary>
        /// Shows or hides one defect as a tree child of this point so the tree matches
        /// availability, then refreshes the defect either way. A defect that is removed and later
        /// made available again is appended at the end of Items.
        /// </summary>
        void UpdateTW(bool bAvailable, PointDefect? defect)
        {
            if (defect == null)
            {
                return;
            }

            if (bAvailable)
            {
                if (!Items.Contains(defect))
                {
                    Items.Add(defect);
                }
            }
            else
            {
                if (Items.Contains(defect))
                {
                    Items.Remove(defect);
                }
            }
            defect.Update();
        }

        /// <summary>
        /// Runs on every timer tick: brings all six defect nodes in line, then redraws this point.
        /// The availability checks throw when the point is not under a machine.
        /// </summary>
        public override void Update()
        {
            UpdateTW(IsIsoAvailable(), isoDefect);
            UpdateTW(IsUnbalAvailable(), unbalDefect);
            UpdateTW(IsLoosAvailable(), loosDefect);
            UpdateTW(IsMisalAvailable(), misalDefect);
            UpdateTW(IsOtherAvailable(), otherDefect);
            UpdateTW(IsBearingAvailable(), bearingDefect);
            treeSemaphore.Redraw();
            UpdateName();
        }
        /// <summary>
        /// Same rules as Update, returned as a list without changing the tree.
        /// </summary>
        public List<PointDefect> GetOnlyAvailableDefects()
        {
            List<PointDefect> list = new List<PointDefect>();
            if (IsIsoAvailable() && isoDefect != null)
            {
                list.Add(isoDefect);
            }
            if (IsUnbalAvailable() && unbalDefect != null)
            {
                list.Add(unbalDefect);
            }
            if (IsLoosAvailable() && loosDefect != null)
            {
                list.Add(loosDefect);
            }
            if (IsMisalAvailable() && misalDefect != null)
            {
                list.Add(misalDefect);
            }
            if (IsOtherAvailable() && otherDefect != null)
            {
                list.Add(otherDefect);
            }
            if (IsBearingAvailable() && bearingDefect != null)
            {
                list.Add(bearingDefect);
            }
            return list;
        }
        /// <summary>
        /// The iso and bearing defects as a pair, or null if either is missing.
        /// </summary>
        public Tuple<ISODefect, BearDefect>? GetValueDefects()
        {
            if (isoDefect != null && bearingDefect != null)
            {
                return new Tuple<ISODefect, BearDefect>(isoDefect, bearingDefect);
            }
            return null;
        }

        /// <summary>
        /// The device comes from the machine, not from the point's old guid.
        /// </summary>
        public A3xxx.Device? GetDevice()
        {
            Machine? machine = GetMachine();
            if (machine == null)
            {
                return null;
            }
            return machine.device;
        }
        public override UserControl GetTabControl()
        {
            return new PointControl(this);
        }

        public override string ItemTypeId { get; } = "MachinePoint";
    }

    /// <summary>
    /// A defect node under a point. It shows the semaphore and status decoded from its OpcDefect,
    /// which BindOpcLines exposes under keys built from the parent's OPC id and the defect's fixed
    /// OPC name. Subclasses only supply names, images and the type id.
    /// </summary>
    public abstract class PointDefect : MachineItem
    {
        private String mImage = "";
        public enum eDefectTypeId
        {
            Undef = 0, //not used
            Iso,
            Unbal,
            Loos,
            Misalign,
            Other,
            Bearing,
            CNT
        }
        /// <summary>
        /// Every defect has internalId 0. The virtual GetDefectName runs before the subclass
        /// constructor body, and the overrides return resource text only, so they need no subclass
        /// state.
        /// </summary>
        public PointDefect(Project Project, MachineDefectContainer Point, String Image) : base(Project, 0, Point, Image)
        {
            mName = GetDefectName();
            mImage = Image;
        }

        public String GetPngName()
        {
            return mImage;
        }

        public virtual String GetPngAlfaName()
        {
            return GetPngName();
        }

        /// <summary>
        /// Defects are not copied; cloning a point creates new ones.
        /// </summary>
        public override MachineItem? Clone(MachineItem? to)
        {
            return null;
        }

        public override bool AddItem(MachineItem? item)
        {
            System.Windows.MessageBox.Show(String.Format("Can't add items to a defect"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
        /// <summary>
        /// Defects carry no speed, so nothing is added.
        /// </summary>
        public override void WhereIsUsedOpcSpeedInput(ref List<MachineItem> Items, int opcInputId)
        {
        }

        public override void Update()
        {
            treeSemaphore.Redraw();
            UpdateName();
        }
        /// <summary>
        /// The parent's id plus the OPC defect name, as in "Line1_OmegaItem_1000005-Unbalance";
        /// throws when the parent is not a container.
        /// </summary>
        public override string GetOpcId()
        {
            MachineDefectContainer? mach = this.mParent as MachineDefectContainer;
            if (mach != null)
            {
                return String.Format("{0}-{1}", mach.GetOpcId(), GetOpcDefectName());
            }
            throw new NotImplementedException();
        }
        /// <summary>
        /// Binds an LTAVG group under the name and under its "-min", "-max" and "-semaphoreStatus"
        /// variants, as in "...-Unbalance-H-max".
        /// </summary>
        public void AssignOpcValueLTAVG(ref Dictionary<String, OpcValue> lines, String Name, OpcDefect.LTAVG val)
        {
            lines[GetOpcId() + "-" + Name] = val.Act;
            lines[GetOpcId() + "-" + Name + "-min"] = val.Min;
            lines[GetOpcId() + "-" + Name + "-max"] = val.Max;
            lines[GetOpcId() + "-" + Name + "-semaphoreStatus"] = val.SemaphoreStatus;
        }
        /// <summary>
        /// Like AssignOpcValueLTAVG, but with no semaphore status.
        /// </summary>
        public void AssignLive(ref Dictionary<String, OpcValue> lines, String Name, OpcDefect.Live val)
        {
            lines[GetOpcId() + "-" + Name] = val.Act;
            lines[GetOpcId() + "-" + Name + "-min"] = val.Min;
            lines[GetOpcId() + "-" + Name + "-max"] = val.Max;
        }
        /// <summary>
        /// Registers every value holder of this defect, such as "&lt;id&gt;-FastChange-warning" or
        /// "&lt;id&gt;-M-semaphoreStatus". Always returns true.
        /// </summary>
        public virtual bool BindOpcLines(ref Dictionary<String, OpcValue> lines)
        {
            lines[GetOpcId() + "-Reference"] = opcdefect.reference;
            lines[GetOpcId() + "-Warning"] = opcdefect.warning;
            lines[GetOpcId() + "-Danger"] = opcdefect.danger;
            lines[GetOpcId() + "-Semaphore"] = opcdefect.semaphore;
            lines[GetOpcId() + "-PointId"] = opcdefect.pointId;
            lines[GetOpcId() + "-SpeedHz"] = opcdefect.speedHz;
            lines[GetOpcId() + "-Status"] = opcdefect.status;

            lines[GetOpcId() + "-FastChange"] = opcdefect.FastChange;
            lines[GetOpcId() + "-FastChange-warning"] = opcdefect.FastChange_warn;
            lines[GetOpcId() + "-FastChange-danger"] = opcdefect.FastChange_danger;
            lines[GetOpcId() + "-FastChange-semaphore"] = opcdefect.FastChange_semaphore;

            AssignLive(ref lines, "Live", opcdefect.xLive);
            AssignOpcValueLTAVG(ref lines, "H", opcdefect.xH);
            AssignOpcValueLTAVG(ref lines, "D", opcdefect.xD);
            AssignOpcValueLTAVG(ref lines, "W", opcdefect.xW);
            AssignOpcValueLTAVG(ref lines, "M", opcdefect.xM);
            return true;
        }
        
        public override UserControl GetTabControl()
        {
            return new DefectControl(this);
        
        }

        /// <summary>
        /// Both graph methods build the same HDWMGraph from this defect, its path relative to
        /// PathTo and its alpha image name.
        /// </summary>
        public HDWMGraph GetHDWMGraph(MachineItem PathTo)
        {
            return new HDWMGraph(this, GetPathToItem(PathTo),GetPngAlfaName());
        }
        public HDWMGraph GetMachineGraph(MachineItem PathTo)
        {
            return new HDWMGraph(this, GetPathToItem(PathTo),GetPngAlfaName());
        }

        /// <summary>
        /// Per-defect value holders; BindOpcLines hands out these same objects, so the binding and
        /// the display read and write one instance.
        /// </summary>
        public OpcDefect opcdefect = new OpcDefect();
        protected abstract string GetOpcDefectName();
        protected abstract string GetDefectName();
        public abstract eDefectTypeId GetDefectTypeId();

        /// <summary>
        /// The live act value when its status is exactly Good, otherwise -1 as a no-value marker.
        /// </summary>
        public double GetPercentVal()
        {
            if (opcdefect.xLive.Act.ValueInfo == StatusCodes.Good)
            {
                return opcdefect.xLive.Act.Value;
            }
            return -1;
        }

        /// <summary>
        /// Message for the status flags. Under code Good, a value of 0 gives an empty string;
        /// otherwise the first set flag in the order below decides, so a hardware error outranks
        /// overload, the speed conditions and stop. Bits none of the tests know give "?Status" with
        /// the value in hex. GoodNoData gives "Init", and any other code a "Status" text with code
        /// and value.
        /// </summary>
        string GetStatusInfo(OpcUIntValue status)
        {
            switch (status.ValueInfo.Code)
            {
                case StatusCodes.Good:
                    if (status.Value == 0)
                    {
                        return "";
                    }
                    if ((status.Value & (uint)ClrConvert.eOpcStatus.Hardware) > 0)
                    {
                        return Resource.MsgHWError;
                    }
                    if ((status.Value & (uint)ClrConvert.eOpcStatus.ICP) > 0)
                    {
                        return Resource.MsgICPError;
                    }
                    if ((status.Value & (uint)ClrConvert.eOpcStatus.CtrlCell) > 0)
                    {
                        return Resource.MsgCtrlCellError;
                    }
                    if ((status.Value & (uint)ClrConvert.eOpcStatus.Setup) > 0)
                    {
                        return Resource.MsgSetupError;
                    }
                    if ((status.Value & (uint)ClrConvert.eOpcStatus.Overload) > 0)
                    {
                        return Resource.MsgOverload;
                    }
                    if ((status.Value & (uint)ClrConvert.eOpcStatus.CondHigh) > 0)
                    {
                        return Resource.MsgHiSpeed;
                    }
                    if ((status.Value & (uint)ClrConvert.eOpcStatus.CondLow) > 0)
                    {
                        return Resource.MsgNoSpeed;
                    }
                    if ((status.Value & (uint)ClrConvert.eOpcStatus.CondNotValid) > 0)
                    {
                        return Resource.MsgSpeedOutOfBounds;
                    }
                    if ((status.Value & (uint)ClrConvert.eOpcStatus.CondNotMet) > 0)
                    {
                        return Resource.MsgConditionNotMet;
                    }
                    if ((status.Value & (uint)ClrConvert.eOpcStatus.NotRunning) > 0)
                    {
                        return Resource.MsgNotRunning;
                    }
                    if ((status.Value & (uint)ClrConvert.eOpcStatus.Stopped) > 0)
                    {
                        return Resource.MsgStopped;
                    }
                    if ((status.Value & (uint)ClrConvert.eOpcStatus.NoValue) > 0)
                    {
                        return Resource.MsgNotAvailable;
                    }
                    return String.Format("?Status {0:X}", status.Value);

                case StatusCodes.GoodNoData:
                    return "Init";
            }
            return String.Format("Status {0} {1:x}", status.ValueInfo.Code, status.Value);
        }

        /// <summary>
        /// Colour and message for the defect. Under a Good semaphore, 0 to 3 map to Transparent,
        /// Green, Yellow and Red with the status text as info, and other values to Unknown. No
        /// data, communication errors and node-id errors give NotConnected with a matching message;
        /// any other code gives Gray.
        /// </summary>
        public Semaphore GetValSemaphoreAndInfo(ref string info)
        {
            switch (opcdefect.semaphore.ValueInfo.Code)
            {

                case StatusCodes.Good:
                    info = "";
                    switch (opcdefect.semaphore.Value)
                    {
                        case 0:
                            info = GetStatusInfo(opcdefect.status);
                            return Semaphore.Transparent;
                        case 1:
                            info = GetStatusInfo(opcdefect.status);
                            return Semaphore.Green;
                        case 2:
                            info = GetStatusInfo(opcdefect.status);
                            return Semaphore.Yellow;
                        case 3:
                            info = GetStatusInfo(opcdefect.status);
                            return Semaphore.Red;
                    }
                    info = String.Format("Semaphore Status ? {0}", opcdefect.semaphore.Value);
                    return Semaphore.Unknown;
                case StatusCodes.GoodNoData:
                    info = Resource.MsgNotAvailable;
                    return Semaphore.NotConnected;
                case StatusCodes.BadCommunicationError:
                case StatusCodes.BadWaitingForInitialData:
                    info = Resource.MsgConnecting;
                    return Semaphore.NotConnected;
                case StatusCodes.BadNodeIdInvalid:
                case StatusCodes.BadNodeIdUnknown:
                    info = Resource.MsgProjectQ;
                    return Semaphore.NotConnected;
            }
            info = String.Format("Status {0} {1:x}", opcdefect.semaphore.ValueInfo.Code, opcdefect.semaphore.Value);
            return Semaphore.Gray;
        }

        /// <summary>
        /// Discards the message.
        /// </summary>
        public override Semaphore GetSemaphore()
        {
            string s = "";
            return GetValSemaphoreAndInfo(ref s);
        }
    }

    /// <summary>
    /// Machine-condition defect. The fixed OPC name below becomes part of every key BindOpcLines
    /// makes for it, so changing that text changes those keys.
    /// </summary>
    public class ISODefect : PointDefect
    {
        public ISODefect(Project Project, MachineDefectContainer Parent) : base(Project, Parent, "ISO.png")
        {

        }
        protected override string GetDefectName()
        {
            return Resource.defectMachCondition;
        }
        protected override string GetOpcDefectName()
        {
            return "Machine Condition";
        }
        public override eDefectTypeId GetDefectTypeId()
        {
            return eDefectTypeId.Iso;
        }
        /// <summary>
        /// Alpha image used by the graphs, distinct from the tree icon.
        /// </summary>
        public override String GetPngAlfaName()
        {
            return "ISO_alfa.png";
        }
        public override string ItemTypeId { get; } = "ISODefect";

    }

    /// <summary>
    /// Unbalance defect, shown only on radial points of General machines.
    /// </summary>
    public class UnbalDefect : PointDefect
    {
        public UnbalDefect(Project Project, MachineDefectContainer Parent) : base(Project, Parent, "Unbal.png")
        {
        }

        protected override string GetDefectName()
        {
            return Resource.defectUnbalance;
        }
        protected override string GetOpcDefectName()
        {
            return "Unbalance";
        }
        public override eDefectTypeId GetDefectTypeId()
        {
            return eDefectTypeId.Unbal;
        }

        public override String GetPngAlfaName()
        {
            return "unbal_alfa.png";
        }

        public override string ItemTypeId { get; } = "UnbalDefect";

    }

    /// <summary>
    /// Looseness defect, with the same availability as unbalance.
    /// </summary>
    public class LoosDefect : PointDefect
    {
        public LoosDefect(Project Project, MachineDefectContainer Parent) : base(Project, Parent, "Looseness.png")
        {
        }

        protected override string GetDefectName()
        {
            return Resource.defectLooseness;
        }
        protected override string GetOpcDefectName()
        {
            return "Looseness";
        }
        public override eDefectTypeId GetDefectTypeId()
        {
            return eDefectTypeId.Loos;
        }
        public override String GetPngAlfaName()
        {
            return "Looseness_alfa.png";
        }
        public override string ItemTypeId { get; } = "LoosDefect";
    }

    /// <summary>
    /// Misalignment defect, shown only on axial points of General machines.
    /// </summary>
    public class MisalDefect : PointDefect
    {
        public MisalDefect(Project Project, MachineDefectContainer Parent) : base(Project, Parent, "Misalignment.png")
        {
        }
        protected override string GetDefectName()
        {
            return Resource.defectMisalignment;
        }
        protected override string GetOpcDefectName()
        {
            return "Misalignment";
        }
        public override eDefectTypeId GetDefectTypeId()
        {
            return eDefectTypeId.Misalign;
        }
        public override String GetPngAlfaName()
        {
            return "Misalignment_alfa.png";
        }
        public override string ItemTypeId { get; } = "MisalDefect";
    }
    /// <summary>
    /// Other defect, shown on every point of a General machine.
    /// </summary>
    public class OtherDefect : PointDefect
    {
        public OtherDefect(Project Project, MachineDefectContainer Parent) : base(Project, Parent, "Other.png")
        {
        }
        protected override string GetDefectName()
        {
            return Resource.defectOther;
        }
        protected override string GetOpcDefectName()
        {
            return "Other";
        }
        public override eDefectTypeId GetDefectTypeId()
        {
            return eDefectTypeId.Other;
        }
        public override String GetPngAlfaName()
        {
            return "Other_alfa.png";
        }
        public override string ItemTypeId { get; } = "OtherDefect";
    }

    /// <summary>
    /// Bearing defect, the one defect shown under both diagnostic types.
    /// </summary>
    public class BearDefect : PointDefect
    {
        public BearDefect(Project Project, MachineDefectContainer Point) : base(Project, Point, "Bearing.png")
        {
        }
        protected override string GetDefectName()
        {
            return Resource.defectBearing;
        }
        protected override string GetOpcDefectName()
        {
            return "Bearing";
        }
        public override eDefectTypeId GetDefectTypeId()
        {
            return eDefectTypeId.Bearing;
        }
        public override String GetPngAlfaName()
        {
            return "bearing_alfa.png";
        }
        public override string ItemTypeId { get; } = "BearDefect";
    }
    /// <summary>
    /// Top-level tree item below the root. It links its subtree to one device, sets the diagnostic
    /// type that decides which defects its points show, and carries a stop flag and the advisor
    /// text value.
    /// </summary>
    public class Machine : MachineOrPart
    {
        /// <summary>
        /// Combined with the project's StopMeas into stop_meas in GenerateDevicesScripts.
        /// </summary>
        public bool StopMeas = false;
        public enum eDiagType
        {
            General,
            Bearing
        }
        /// <summary>
        /// Bound as "&lt;id&gt;-advisor_text"; its status decides whether the right-click menu
        /// offers the advisor.
        /// </summary>
        public OpcStringValue advisorText = new OpcStringValue();
        /// <summary>
        /// New machine with a Tacho speed and its own acceleration limits. It is not yet in the
        /// tree; AddMachine or RootItem.AddItem adds it.
        /// </summary>
        public Machine(Project Project) : base(Project, Project.rootItem,"Motor_32_S.png")
        {
            speed.TypeId = Speed.eTypeId.Tacho;
            acclimitsInherited = false;
        }

        /// <summary>
        /// Device whose channels the points use, or null when none is linked; ContainDevice
        /// compares by reference.
        /// </summary>
        public A3xxx.Device? device;
        public eDiagType diagType;

        /// <summary>
        /// The base constructor has already run Machine.ReadParamsFrom; these lines repeat the
        /// lookups, and when the guid matches no device the first point's saved guid is tried.
        /// </summary>
        public Machine(Project Project,JsonMachinePart json) : base(Project, json,Project.rootItem, "Motor_32_S.png")
        {
            diagType = json.diagType;
            device = Project.GetDeviceByGuid(json.deviceGuid);
            StopMeas = json.StopMeas;
            if (device == null)
            {
                device = GetOldDeviceFromFirstPoint();
            }
        }
        /// <summary>
        /// Adds the machine-only fields to the part JSON; a missing device is written as an empty
        /// guid.
        /// </summary>
        public override JsonMachinePart GetJson()
        {
            var s = base.GetJson();
            s.TypeId = "Machine";
            s.diagType = diagType;
            s.deviceGuid = device == null ? String.Empty : device.DevGuid;
            s.StopMeas = StopMeas;
            return s;
        }
        /// <summary>
        /// The device is looked up in this machine's project, so a clone in another project links
        /// only a device with the same guid there.
        /// </summary>
        public override void ReadParamsFrom(JsonMachinePart json)
        {
            base.ReadParamsFrom(json);
            diagType = json.diagType;
            device = mProject.GetDeviceByGuid(json.deviceGuid);
            StopMeas = json.StopMeas;
        }
        /// <summary>
        /// The base keys plus the advisor text.
        /// </summary>
        public override bool BindOpcLines(ref Dictionary<string, OpcValue> lines, bool bBindDefects)
        {
            base.BindOpcLines(ref lines, bBindDefects);
            lines[GetOpcId() + "-advisor_text"] = advisorText;
            return true;
        }

        public override MachineItem? Clone(MachineItem? to)
        {
            // The copy is made under the root of the project pasted into; "to" must accept a
            // Machine for it to be added.
            Machine newMachine = new Machine(to.mProject);
            newMachine.ReadParamsFrom(GetJson());
            if (!to.AddItem(newMachine))
            {
                return null;
            }
            foreach (object obj in Items)
            {
                MachineOrPart? mop = obj as MachineOrPart;
                if (mop != null)
                {
                    mop.Clone(newMachine);
                    continue;
                }
                
                MachinePoint? macp = obj as MachinePoint;
                if (macp != null)
                {
                    macp.Clone(newMachine);
                    continue;
                }
            }
            return newMachine;
        }

        /// <summary>
        /// Same rule as MachinePart.AddItem.
        /// </summary>
        public override bool AddItem(MachineItem? item)
        {
            if (item is MachinePart || item is MachinePoint)
            {
                Items.Add(item);
                return true;
            }

            MessageBox.Show(String.Format("{0} " + Resource.ErrItemIsNotMPartOrMPoint, item.GetPathWithoutRoot()), Resource.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        public bool ContainDevice(A3xxx.Device dev)
        {
            return dev == this.device;
        }

        public override string ItemTypeId { get; } = "Machine";
    }

    /// <summary>
    /// Tree root showing the project name; its children are the machines, kept in step with
    /// Project.Machines.
    /// </summary>
    public class RootItem : MachineItem
    {
        /// <summary>
        /// Id 0 and no semaphore, since the base constructor adds one only for items that have a
        /// parent.
        /// </summary>
        public RootItem(Project Project, UInt32 Id) : base(Project, Id, null, "Project.png")
        {
            // The timer copies this name to the tab header every second.
            mName = Project.Name;
        }

        public bool ContainDevice(A3xxx.Device dev)
        {
            foreach (Machine mach in this.mProject.Machines)
            {
                if(mach.ContainDevice(dev))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the Machines list rather than Items; both hold the same machines.
        /// </summary>
        public override void WhereIsUsedOpcSpeedInput(ref List<MachineItem> Items, int opcInputId)
        {
            foreach (Machine mach in mProject.Machines)
            {
                mach.WhereIsUsedOpcSpeedInput(ref Items, opcInputId);
            }
        }

        public override System.Windows.Controls.UserControl GetTabControl()
        {
            return new ProjectControl(mProject);
        }

        /// <summary>
        /// Entry point of the timer for the whole tree: each machine updates its subtree.
        /// </summary>
        public override void Update()
        {
            foreach (Machine mach in mProject.Machines)
            {
                mach.Update();
            }

            treeSemaphore.Redraw();
            UpdateName();
        }

        /// <summary>
        /// Empty, since the root has no OPC values of its own.
        /// </summary>
        public override string GetOpcId()
        {
            return "";
        }

        public override Semaphore GetSemaphore()
        {
            return Semaphore.Transparent;
        }

        public override MachineItem? Clone(MachineItem? to)
        {
            return null;
        }

        /// <summary>
        /// Only machines are accepted. They go into both Items and Project.Machines, so the list
        /// that export, device generation and saving use matches the tree.
        /// </summary>
        public override bool AddItem(MachineItem? item)
        {
            Machine? machine = item as Machine;
            if (machine == null)
            {
                System.Windows.MessageBox.Show(String.Format("{0} " + Resource.ItemIsNotAMachine, item.GetPathWithoutRoot()), Resource.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            Items.Add(machine);
            mProject.Machines.Add(machine);
            return true;
        }

        public override string ItemTypeId { get;} = "RootItem";
    }

    /// <summary>
    /// Image table keyed by id; items refer to it through imageId, and SaveTo writes each entry as
    /// Images/&lt;id&gt;.jpg.
    /// </summary>
    public class Images : Dictionary<int, BitmapImage>
    {
        public Images() : base()
        {
        }
    }
    }
}
