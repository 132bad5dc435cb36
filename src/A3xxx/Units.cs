/*
 * Describes a measurement unit as a unit id, a metric prefix and, for user-defined units, free
 * text. A static table holds one definition row per unit id. GetText turns a unit into a display
 * string by joining the prefix symbol from PrefixChars with the row's short name. Equality and
 * hashing treat USER units by their text and all other units by id and prefix. GetJsonUnit and
 * FromJsonUnit convert to and from Device.OmegaUnit by casting the enum values to and from uint,
 * and static properties build commonly used units.
 */
using System;

namespace A3xxx
{
    /// <summary>
    /// The fields are private and are set only by the constructors, so a Units value keeps the id,
    /// prefix and text it was built with. Clone copies those fields into a new instance.
    /// </summary>
    public class Units
    {
        /// <summary>
        /// Key used by GetDefinition to find this unit's row in defUnitTable. The parameterless
        /// constructor leaves it at the enum default, NOTHING (value 0), which IsNone and GetText
        /// treat as having no unit.
        /// </summary>
        private Units.IdEnum UnitId;
        /// <summary>
        /// Index into PrefixChars, read by GetText. None (value 4) adds no prefix symbol. Equals
        /// and GetHashCode ignore the prefix for USER units.
        /// </summary>
        private Units.Prefixes Prefix = Units.Prefixes.None;
        /// <summary>
        /// Only GetText, Equals and GetHashCode read this text, and only for USER units.
        /// GetJsonUnit copies it for every unit.
        /// </summary>
        private string Text = "";
        /// <summary>
        /// Static initializers run in textual order. The derived constants below, and the RAD and
        /// GRAD rows of defUnitTable, depend on this value already being set, so it must stay above
        /// them.
        /// </summary>
        private static double _PI = 3.1415926535897932384626433832795;
        private static double _2PI = 2.0 * _PI;
        private static double _PI_2 = _PI / 2.0;
        /// <summary>
        /// 180 / π ≈ 57.2958, so 1 rad × 57.2958 ≈ 57.3°.
        /// </summary>
        private static double _RADIANS_TO_DEGREES = 180.0 / _PI;
        /// <summary>
        /// Equals π / 180 ≈ 0.017453. Used as BaseK in the RAD row, so 180° × 0.017453 ≈ 3.14159
        /// rad.
        /// </summary>
        private static double _DEGREES_TO_RADIANS = 1.0 / _RADIANS_TO_DEGREES;
        /// <summary>
        /// √2, the peak-to-RMS ratio of a sine: 1.0 RMS × 1.41421 ≈ 1.41421 peak. _PEAK_TO_RMS is
        /// its inverse, ≈ 0.70711.
        /// </summary>
        private static double _RMS_TO_PEAK = 1.4142135623730950488016887242097;
        private static double _PEAK_TO_RMS = 1.0 / _RMS_TO_PEAK;
        /// <summary>
        /// A gradian is 0.9°, so 100 grad × 0.9 = 90°. The inverse, 1 / 0.9 ≈ 1.1111, is the BaseK
        /// of the GRAD row: 90° × 1.1111 = 100 grad.
        /// </summary>
        private static double _GRADIANS_TO_DEGREES = 0.9;
        private static double _DEGREES_TO_GRADIANS = 1.0 / _GRADIANS_TO_DEGREES;
        /// <summary>
        /// Stores the arguments without checking them, so any id, prefix or text is accepted,
        /// including values with no table row or no PrefixChars slot. GetText handles those cases
        /// itself.
        /// </summary>
        public Units(Units.IdEnum id, Units.Prefixes prefix, string text = "")
        {
            UnitId = id;
            Prefix = prefix;
            Text = text;
        }
        /// <summary>
        /// One sUnitsDef per unit, found by GetDefinition through its UnitId field rather than by
        /// array position, so rows may appear in any order. The lookup returns the first match, so
        /// each id should appear only once. This initializer reads _DEGREES_TO_RADIANS and
        /// _DEGREES_TO_GRADIANS, which must be declared above it, or those rows would get 0.0. The
        /// rows fill BaseK and BaseQ so that a value v in the base unit equals v × BaseK + BaseQ in
        /// the row's unit.
        /// </summary>
        private static Units.sUnitsDef[] defUnitTable = new Units.sUnitsDef[]
        {
            new Units.sUnitsDef(Units.IdEnum.NOTHING, "", "", "", Units.UnitTypeIdEnum.NOTHING, Units.eImperialMetric.BOTH, Units.IdEnum.NOTHING, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.USER, "user", "user", "user", Units.UnitTypeIdEnum.USER, Units.eImperialMetric.BOTH, Units.IdEnum.USER, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.METR, "m", "m", "meter", Units.UnitTypeIdEnum.DISP, Units.eImperialMetric.METRIC, Units.IdEnum.METR, 1.0, 0.0, Units.IdEnum.MinS, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.Micro, 1, 1E-12, "nµmcd k"),
            new Units.sUnitsDef(Units.IdEnum.INCH, "in", "in", "inch", Units.UnitTypeIdEnum.DISP, Units.eImperialMetric.IMPERIAL, Units.IdEnum.METR, 39.37007874015748, 0.0, Units.IdEnum.MinS, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 2, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.MIL, "mil", "mil", "mil", Units.UnitTypeIdEnum.DISP, Units.eImperialMetric.IMPERIAL, Units.IdEnum.METR, 39370.07874015748, 0.0, Units.IdEnum.MinS, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 28, 1E-07, ""),
            new Units.sUnitsDef(Units.IdEnum.MinS, "m/s", "m/s", "meter per second", Units.UnitTypeIdEnum.VEL, Units.eImperialMetric.METRIC, Units.IdEnum.MinS, 1.0, 0.0, Units.IdEnum.MinS2, Units.IdEnum.METR, Units.ePrefixModes.Auto, Units.Prefixes.Mili, 6, 1E-09, "m "),
            new Units.sUnitsDef(Units.IdEnum.INinS, "in/s", "ips", "inch per sesond", Units.UnitTypeIdEnum.VEL, Units.eImperialMetric.IMPERIAL, Units.IdEnum.MinS, 39.37007874015748, 0.0, Units.IdEnum.MinS2, Units.IdEnum.METR, Units.ePrefixModes.Fixed, Units.Prefixes.None, 7, 1E-06, ""),
            new Units.sUnitsDef(Units.IdEnum.MinS2, "m/s^2", "m/s^2", "meter per second squared", Units.UnitTypeIdEnum.ACC, Units.eImperialMetric.METRIC, Units.IdEnum.MinS2, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.MinS, Units.ePrefixModes.Auto, Units.Prefixes.Mili, 11, 1E-06, ""),
            new Units.sUnitsDef(Units.IdEnum.G, "g", "g", "g", Units.UnitTypeIdEnum.ACC, Units.eImperialMetric.BOTH, Units.IdEnum.MinS2, 0.10197162129779283, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.MinS, Units.ePrefixModes.Fixed, Units.Prefixes.None, 24, 1E-07, ""),
            new Units.sUnitsDef(Units.IdEnum.INinS2, "in/s^2", "ips^2", "inch per sesond squared", Units.UnitTypeIdEnum.ACC, Units.eImperialMetric.IMPERIAL, Units.IdEnum.MinS2, 39.37007874015748, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.MinS, Units.ePrefixModes.Fixed, Units.Prefixes.None, 12, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.CELSIUS, "°C", "°C", "Celsius", Units.UnitTypeIdEnum.TEMP, Units.eImperialMetric.BOTH, Units.IdEnum.KELVIN, 1.0, -273.15, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 17, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.KELVIN, "K", "K", "Kelvin", Units.UnitTypeIdEnum.TEMP, Units.eImperialMetric.BOTH, Units.IdEnum.KELVIN, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 16, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.VOLT, "V", "V", "Volt", Units.UnitTypeIdEnum.VOLT, Units.eImperialMetric.BOTH, Units.IdEnum.VOLT, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 66, 1.0, "m "),
            new Units.sUnitsDef(Units.IdEnum.HERTZ, "Hz", "Hz", "Hertz", Units.UnitTypeIdEnum.SPEED, Units.eImperialMetric.BOTH, Units.IdEnum.HERTZ, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 14, 1.0, " "),
            new Units.sUnitsDef(Units.IdEnum.RPM, "RPM", "RPM", "RPM", Units.UnitTypeIdEnum.SPEED, Units.eImperialMetric.BOTH, Units.IdEnum.HERTZ, 60.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 15, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.RPS, "RPS", "RPS", "RPS", Units.UnitTypeIdEnum.SPEED, Units.eImperialMetric.BOTH, Units.IdEnum.HERTZ, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 14, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.OTSEK, "ot/s", "ot/s", "ot/s", Units.UnitTypeIdEnum.OBSOLETE, Units.eImperialMetric.BOTH, Units.IdEnum.NOTHING, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 14, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.OTMIN, "ot/min", "ot/min", "ot/min", Units.UnitTypeIdEnum.OBSOLETE, Units.eImperialMetric.BOTH, Units.IdEnum.NOTHING, 60.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 15, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.GRAM, "g", "g", "gram", Units.UnitTypeIdEnum.WH, Units.eImperialMetric.BOTH, Units.IdEnum.GRAM, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 20, 1.0, "mcd Dhk"),
            new Units.sUnitsDef(Units.IdEnum.SEC, "s", "s", "second", Units.UnitTypeIdEnum.TIME, Units.eImperialMetric.BOTH, Units.IdEnum.SEC, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 22, 1.0, "nµm "),
            new Units.sUnitsDef(Units.IdEnum.PASCAL, "Pa", "Pa", "Pascal", Units.UnitTypeIdEnum.PRESSURE, Units.eImperialMetric.BOTH, Units.IdEnum.PASCAL, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 40, 2E-05, " hkM"),
            new Units.sUnitsDef(Units.IdEnum.NEWTON, "N", "N", "Newton", Units.UnitTypeIdEnum.FORCE, Units.eImperialMetric.BOTH, Units.IdEnum.NEWTON, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 33, 1E-06, " k"),
            new Units.sUnitsDef(Units.IdEnum.WATT, "W", "W", "Watt", Units.UnitTypeIdEnum.POWER, Units.eImperialMetric.BOTH, Units.IdEnum.WATT, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 35, 1.0, "m kM"),
            new Units.sUnitsDef(Units.IdEnum.AMPER, "A", "A", "Amper", Units.UnitTypeIdEnum.CURRENT, Units.eImperialMetric.BOTH, Units.IdEnum.AMPER, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 65, 1.0, "m k"),
            new Units.sUnitsDef(Units.IdEnum.CPM, "CPM", "CPM", "CPM", Units.UnitTypeIdEnum.SPEED, Units.eImperialMetric.BOTH, Units.IdEnum.HERTZ, 60.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 15, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.CPS, "CPS", "CPS", "CPS", Units.UnitTypeIdEnum.SPEED, Units.eImperialMetric.BOTH, Units.IdEnum.HERTZ, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 14, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.OUNCE, "oz", "oz", "ounce", Units.UnitTypeIdEnum.WH, Units.eImperialMetric.IMPERIAL, Units.IdEnum.GRAM, 0.035273961949580413, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 30, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.FAHRENHEIT, "°F", "°F", "Fahrenheit", Units.UnitTypeIdEnum.TEMP, Units.eImperialMetric.BOTH, Units.IdEnum.KELVIN, 1.8, -459.67, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 18, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.BAR, "bar", "bar", "bar", Units.UnitTypeIdEnum.PRESSURE, Units.eImperialMetric.BOTH, Units.IdEnum.PASCAL, 1E-05, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 42, 2.0, "m k"),
            new Units.sUnitsDef(Units.IdEnum.ATMOSPHERE, "atm", "atm", "atmosphere", Units.UnitTypeIdEnum.PRESSURE, Units.eImperialMetric.BOTH, Units.IdEnum.PASCAL, 9.8692326671601288E-06, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 41, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.PSI, "psi", "psi", "pound per square inch", Units.UnitTypeIdEnum.PRESSURE, Units.eImperialMetric.IMPERIAL, Units.IdEnum.PASCAL, 0.00014503774389728312, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 44, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.DEG, "°", "°", "degree", Units.UnitTypeIdEnum.ANGLE, Units.eImperialMetric.BOTH, Units.IdEnum.DEG, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 85, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.PERCENT, "%", "%", "percent", Units.UnitTypeIdEnum.PERCENT, Units.eImperialMetric.BOTH, Units.IdEnum.PERCENT, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 75, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.MINUTE, "min", "min", "minute", Units.UnitTypeIdEnum.TIME, Units.eImperialMetric.BOTH, Units.IdEnum.SEC, 0.016666666666666666, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 23, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.HOUR, "h", "h", "hour", Units.UnitTypeIdEnum.TIME, Units.eImperialMetric.BOTH, Units.IdEnum.SEC, 0.00027777777777777778, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 31, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.DAY, "d", "d", "day", Units.UnitTypeIdEnum.TIME, Units.eImperialMetric.BOTH, Units.IdEnum.SEC, 1.1574074074074073E-05, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 32, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.FT, "ft", "ft", "foot", Units.UnitTypeIdEnum.DISP, Units.eImperialMetric.IMPERIAL, Units.IdEnum.METR, 3.2808399999999998, 0.0, Units.IdEnum.MinS, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.FT_PER_SEC, "fps", "fps", "foot per second", Units.UnitTypeIdEnum.VEL, Units.eImperialMetric.IMPERIAL, Units.IdEnum.MinS, 3.2808399999999998, 0.0, Units.IdEnum.MinS2, Units.IdEnum.METR, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.FT_PER_SEC2, "ft/s^2", "fps^2", "foot per second squared", Units.UnitTypeIdEnum.ACC, Units.eImperialMetric.IMPERIAL, Units.IdEnum.MinS2, 3.2808399999999998, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.MinS, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.YARD, "yd", "yd", "yard", Units.UnitTypeIdEnum.DISP, Units.eImperialMetric.IMPERIAL, Units.IdEnum.METR, 1.0936132983377078, 0.0, Units.IdEnum.MinS, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.MILE, "mi", "mi", "mile", Units.UnitTypeIdEnum.DISP, Units.eImperialMetric.IMPERIAL, Units.IdEnum.METR, 0.00062137119223733392, 0.0, Units.IdEnum.MinS, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.RAD, "rad", "rad", "radian", Units.UnitTypeIdEnum.ANGLE, Units.eImperialMetric.BOTH, Units.IdEnum.DEG, _DEGREES_TO_RADIANS, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.GRAD, "grad", "grad", "gradian", Units.UnitTypeIdEnum.ANGLE, Units.eImperialMetric.BOTH, Units.IdEnum.DEG, _DEGREES_TO_GRADIANS, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.METER_PER_HOUR, "m/h", "m/h", "meter per hour", Units.UnitTypeIdEnum.VEL, Units.eImperialMetric.METRIC, Units.IdEnum.MinS, 3600.0, 0.0, Units.IdEnum.MinS2, Units.IdEnum.METR, Units.ePrefixModes.Auto, Units.Prefixes.Kilo, 0, 1.0, "k"),
            new Units.sUnitsDef(Units.IdEnum.MILE_PER_HOUR, "mph", "mph", "mile per hour", Units.UnitTypeIdEnum.VEL, Units.eImperialMetric.IMPERIAL, Units.IdEnum.MinS, 2.237136, 0.0, Units.IdEnum.MinS2, Units.IdEnum.METR, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.CARAT_METRIC, "ct", "ct", "carat (metric)", Units.UnitTypeIdEnum.WH, Units.eImperialMetric.IMPERIAL, Units.IdEnum.GRAM, 5.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.CARAT, "kt", "kt", "carat", Units.UnitTypeIdEnum.WH, Units.eImperialMetric.IMPERIAL, Units.IdEnum.GRAM, 4.8733763219894207, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.POUND, "lb", "lb", "pound", Units.UnitTypeIdEnum.WH, Units.eImperialMetric.IMPERIAL, Units.IdEnum.GRAM, 0.0022046226218487758, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.STONE, "st", "st", "stone", Units.UnitTypeIdEnum.WH, Units.eImperialMetric.IMPERIAL, Units.IdEnum.GRAM, 0.00015747304441776972, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.TONNE, "t", "t", "tonne", Units.UnitTypeIdEnum.WH, Units.eImperialMetric.METRIC, Units.IdEnum.GRAM, 9.9999999999999995E-07, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.SH_TN, "sh tn", "sh tn", "short ton", Units.UnitTypeIdEnum.WH, Units.eImperialMetric.IMPERIAL, Units.IdEnum.GRAM, 1.1023113109243878E-06, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.LONG_TN, "long tn", "long tn", "long ton", Units.UnitTypeIdEnum.WH, Units.eImperialMetric.IMPERIAL, Units.IdEnum.GRAM, 9.8420652761106071E-07, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.CUB_MILIMETER, "mm^3", "mm^3", "cubic milimeter", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.METRIC, Units.IdEnum.CUB_METER, 1000000000.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.CUB_CENTIMETER, "cm^3", "cm^3", "cubic centimeter", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.METRIC, Units.IdEnum.CUB_METER, 1000000.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.CUB_DECIMETER, "dm^3", "dm^3", "cubic decimeter", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.METRIC, Units.IdEnum.CUB_METER, 1000.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.CUB_METER, "m^3", "m^3", "cubic meter", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.METRIC, Units.IdEnum.CUB_METER, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.CUB_KILOMETER, "km^3", "km^3", "cubic kilometer", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.METRIC, Units.IdEnum.CUB_METER, 9.9999999999999995E-10, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.LITER, "l", "l", "liter", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.METRIC, Units.IdEnum.CUB_METER, 1000.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, "mcd h"),
            new Units.sUnitsDef(Units.IdEnum.CUB_INCH, "in^3", "in^3", "cubic inch", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 61023.744094732285, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.PINT_UK, "pt (UK)", "pt (UK)", "pint (UK)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 1759.7539863927021, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.PINT_US, "pt (US)", "pt (US)", "pint (US)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 2113.3764188651868, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.GALLON_US, "gal (US)", "gal (US)", "gallon (US)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 264.17205235814842, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.GALLON_UK, "gal (UK)", "gal (UK)", "gallon (UK)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 219.96924829908778, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.CUB_FOOT, "ft^3", "ft^3", "cubic foot", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 35.314666721488586, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.CUB_YARD, "yd^3", "yd^3", "cubic yard", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 1.3079506193143922, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.BARREL_UK, "bl (UK)", "bl (UK)", "barrel (UK)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 6.1102568971968832, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.BARREL_US, "bl (US)", "bl (US)", "barrel (US)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 8.3864143605761396, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.FL_OUNCE_UK, "fl oz (UK)", "fl oz (UK)", "fluid ounce (UK)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 35195.079727854045, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.FL_OUNCE_US, "fl oz (US)", "fl oz (US)", "fluid ounce (US)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 33814.022701842994, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.QUART_UK, "qt (UK)", "qt (UK)", "quart (UK)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 879.87699319635111, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.QUART_US, "qt (US)", "qt (US)", "quart (US)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 1056.6882094325936, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.TBSP_UK, "tbsp (UK)", "tbsp (UK)", "table spoon (UK)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 56312.127564566472, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.TBSP_US, "tbsp (US)", "tbsp (US)", "table spoon (US)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 67628.045403685994, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.TSP_UK, "tsp (UK)", "tsp (UK)", "tea spoon (UK)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 168936.38269379457, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.TSP_US, "tsp (US)", "tsp (US)", "tea spoon (US)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 202884.13621105798, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.CUP_US, "c (US)", "c (US)", "cup (US)", Units.UnitTypeIdEnum.VOLUME, Units.eImperialMetric.IMPERIAL, Units.IdEnum.CUB_METER, 4226.752837730374, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.SQ_MILIMETER, "mm^2", "mm^2", "square milimeter", Units.UnitTypeIdEnum.AREA, Units.eImperialMetric.METRIC, Units.IdEnum.SQ_METER, 1000000.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.SQ_CENTIMETER, "cm^2", "cm^2", "square centimeter", Units.UnitTypeIdEnum.AREA, Units.eImperialMetric.METRIC, Units.IdEnum.SQ_METER, 10000.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.SQ_DECIMETER, "dm^2", "dm^2", "square decimeter", Units.UnitTypeIdEnum.AREA, Units.eImperialMetric.METRIC, Units.IdEnum.SQ_METER, 100.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.SQ_METER, "m^2", "m^2", "square meter", Units.UnitTypeIdEnum.AREA, Units.eImperialMetric.METRIC, Units.IdEnum.SQ_METER, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.SQ_KILOMETER, "km^2", "km^2", "square kilometer", Units.UnitTypeIdEnum.AREA, Units.eImperialMetric.METRIC, Units.IdEnum.SQ_METER, 1E-06, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.ACRE, "ac", "ac", "acre", Units.UnitTypeIdEnum.AREA, Units.eImperialMetric.IMPERIAL, Units.IdEnum.SQ_METER, 0.00024710538146716531, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.ARE, "a", "a", "are", Units.UnitTypeIdEnum.AREA, Units.eImperialMetric.METRIC, Units.IdEnum.SQ_METER, 0.01, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.HECTARE, "ha", "ha", "hectare", Units.UnitTypeIdEnum.AREA, Units.eImperialMetric.METRIC, Units.IdEnum.SQ_METER, 0.0001, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.SQ_MILE, "mi^2", "mi^2", "square mile", Units.UnitTypeIdEnum.AREA, Units.eImperialMetric.IMPERIAL, Units.IdEnum.SQ_METER, 3.8610215854244578E-07, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.SQ_INCH, "in^2", "in^2", "square inch", Units.UnitTypeIdEnum.AREA, Units.eImperialMetric.IMPERIAL, Units.IdEnum.SQ_METER, 1550.0031000062002, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.SQ_FOOT, "ft^2", "ft^2", "square foot", Units.UnitTypeIdEnum.AREA, Units.eImperialMetric.IMPERIAL, Units.IdEnum.SQ_METER, 10.763910416709722, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.SQ_YARD, "yd^2", "yd^2", "square yard", Units.UnitTypeIdEnum.AREA, Units.eImperialMetric.IMPERIAL, Units.IdEnum.SQ_METER, 1.1959900463010802, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.NEWTON_METER, "Nm", "N⋅m", "Newton meter", Units.UnitTypeIdEnum.TORQUE, Units.eImperialMetric.METRIC, Units.IdEnum.NEWTON_METER, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.GF_METER, "gfm", "gf⋅m", "gram-force meter", Units.UnitTypeIdEnum.TORQUE, Units.eImperialMetric.METRIC, Units.IdEnum.NEWTON_METER, 101.97162129779283, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, "k"),
            new Units.sUnitsDef(Units.IdEnum.LBF_FOOT, "lbfft", "lbf⋅ft", "pound-force foot", Units.UnitTypeIdEnum.TORQUE, Units.eImperialMetric.IMPERIAL, Units.IdEnum.NEWTON_METER, 0.73756214927726538, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.HORSE_POWER, "hp", "hp", "horse power", Units.UnitTypeIdEnum.POWER, Units.eImperialMetric.IMPERIAL, Units.IdEnum.WATT, 0.0013410220895950279, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.FTLB_PER_MIN, "ftlb/min", "ft⋅lb/min", "foot pound per minute", Units.UnitTypeIdEnum.POWER, Units.eImperialMetric.IMPERIAL, Units.IdEnum.WATT, 44.253728956635925, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.BTU_PER_MIN, "BTU/min", "BTU/min", "BTU per minute", Units.UnitTypeIdEnum.POWER, Units.eImperialMetric.IMPERIAL, Units.IdEnum.WATT, 0.05686902789903518, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.M_OF_HG, "mHg", "mHg", "meter of mercury", Units.UnitTypeIdEnum.PRESSURE, Units.eImperialMetric.IMPERIAL, Units.IdEnum.PASCAL, 7.5006150504341347E-06, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.KNOT, "kn", "kn", "knot", Units.UnitTypeIdEnum.VEL, Units.eImperialMetric.IMPERIAL, Units.IdEnum.MinS, 1.9438446603753485, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.MACH, "M", "M", "Mach", Units.UnitTypeIdEnum.VEL, Units.eImperialMetric.IMPERIAL, Units.IdEnum.MinS, 0.0029385836027034967, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.WEEK, "wk", "wk", "week", Units.UnitTypeIdEnum.TIME, Units.eImperialMetric.BOTH, Units.IdEnum.SEC, 1.6534391534391535E-06, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.YEAR, "yr", "yr", "year", Units.UnitTypeIdEnum.TIME, Units.eImperialMetric.BOTH, Units.IdEnum.SEC, 3.1688087814028951E-08, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.JOULE, "J", "J", "Joule", Units.UnitTypeIdEnum.ENERGY, Units.eImperialMetric.METRIC, Units.IdEnum.JOULE, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, " k"),
            new Units.sUnitsDef(Units.IdEnum.WATT_HOUR, "Wh", "W⋅h", "watt hour", Units.UnitTypeIdEnum.ENERGY, Units.eImperialMetric.METRIC, Units.IdEnum.JOULE, 0.00027777777777777778, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, " kM"),
            new Units.sUnitsDef(Units.IdEnum.WATT_SECOND, "Ws", "W⋅s", "watt second", Units.UnitTypeIdEnum.ENERGY, Units.eImperialMetric.METRIC, Units.IdEnum.JOULE, 1.0, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, " kM"),
            new Units.sUnitsDef(Units.IdEnum.EV, "eV", "eV", "electronvolt", Units.UnitTypeIdEnum.ENERGY, Units.eImperialMetric.BOTH, Units.IdEnum.JOULE, 6.2415093432601787E+18, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.CAL, "cal", "cal", "calorie", Units.UnitTypeIdEnum.ENERGY, Units.eImperialMetric.IMPERIAL, Units.IdEnum.JOULE, 0.23900573613766731, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, " k"),
            new Units.sUnitsDef(Units.IdEnum.BTU, "BTU", "BTU", "british thermal unit", Units.UnitTypeIdEnum.ENERGY, Units.eImperialMetric.IMPERIAL, Units.IdEnum.JOULE, 0.00094781712031331718, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.FOOT_POUND, "ft lb", "ft lb", "foot pound", Units.UnitTypeIdEnum.ENERGY, Units.eImperialMetric.IMPERIAL, Units.IdEnum.JOULE, 0.73756214927726538, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Fixed, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.KILOPOND, "kp", "kp", "kilopond", Units.UnitTypeIdEnum.FORCE, Units.eImperialMetric.BOTH, Units.IdEnum.NEWTON, 0.10197162129779283, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.GRAM_FORCE, "gf", "gf", "gram-force", Units.UnitTypeIdEnum.FORCE, Units.eImperialMetric.BOTH, Units.IdEnum.NEWTON, 101.97162129779282, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 0, 1.0, " k"),
            new Units.sUnitsDef(Units.IdEnum.POUND_FORCE, "lbf", "lbf", "pound-force", Units.UnitTypeIdEnum.FORCE, Units.eImperialMetric.IMPERIAL, Units.IdEnum.NEWTON, 0.22480894309971049, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 0, 1.0, ""),
            new Units.sUnitsDef(Units.IdEnum.OUNCE_FORCE, "ozf", "ozf", "ounce-force", Units.UnitTypeIdEnum.FORCE, Units.eImperialMetric.IMPERIAL, Units.IdEnum.NEWTON, 3.5969430895953682, 0.0, Units.IdEnum.NOTHING, Units.IdEnum.NOTHING, Units.ePrefixModes.Auto, Units.Prefixes.None, 0, 1.0, ""),
        };
        /// <summary>
        /// Indexed by the numeric Prefixes value. Tera=0 gives 'T', Kilo=3 gives 'k', None=4 gives
        /// ' ', Mili=5 gives 'm', Micro=6 gives 'μ' and Hecto=12 gives 'h'. The 13 characters must
        /// stay in the same order as the Prefixes members up to Hecto, or GetText will print the
        /// wrong symbols.
        /// </summary>
        private static char[] PrefixChars = "TGMk mμnpdcDh".ToCharArray();
        /// <summary>
        /// Each of these static properties builds a new instance on every read, so two reads return
        /// equal but separate objects. Compare them with == or Equals, not by reference.
        /// </summary>
        public static Units mm_s
        {
            get
            {
                // Mili selects 'm' from PrefixChars and the MinS row's short name is "m/s", so
                // GetText returns "mm/s".
                return new Units(Units.IdEnum.MinS, Units.Prefixes.Mili, "");
            }
        }

        /// <summary>
        /// GetText returns the row's UnitNameA, "in/s". The "ips" spelling is stored only in
        /// UnitNameW.
        /// </summary>
        public static Units ips
        {
            get
            {
                return new Units(Units.IdEnum.INinS, Units.Prefixes.None, "");
            }
        }

        /// <summary>
        /// The given text is what GetText returns and what Equals compares. Two user units with the
        /// same text are equal whatever their prefixes.
        /// </summary>
        public static Units user(string Text)
        {
            return new Units(Units.IdEnum.USER, Units.Prefixes.None, Text);
        }

        /// <summary>
        /// GetText gives "m/s^2". The MinS2 row's DefaultPrefix is Mili, but this property uses
        /// None, so no prefix symbol is printed.
        /// </summary>
        public static Units ms2
        {
            get
            {
                return new Units(Units.IdEnum.MinS2, Units.Prefixes.None, "");
            }
        }

        /// <summary>
        /// GetText gives "ft/s^2" from the FT_PER_SEC2 row.
        /// </summary>
        public static Units fts2
        {
            get
            {
                return new Units(Units.IdEnum.FT_PER_SEC2, Units.Prefixes.None, "");
            }
        }

        /// <summary>
        /// Prints "g", the same text as the GRAM unit. Equals still tells them apart because their
        /// ids differ.
        /// </summary>
        public static Units g
        {
            get
            {
                return new Units(Units.IdEnum.G, Units.Prefixes.None, "");
            }
        }

        public static Units Hz
        {
            get
            {
                return new Units(Units.IdEnum.HERTZ, Units.Prefixes.None, "");
            }
        }

        public static Units RPM
        {
            get
            {
                return new Units(Units.IdEnum.RPM, Units.Prefixes.None, "");
            }
        }

        /// <summary>
        /// Mili maps to 'm' and the VOLT row's name is "V", so GetText returns "mV".
        /// </summary>
        public static Units mV
        {
            get
            {
                return new Units(Units.IdEnum.VOLT, Units.Prefixes.Mili, "");
            }
        }

        /// <summary>
        /// Micro is index 6 in PrefixChars, which gives 'μ'. Combined with "m", GetText returns
        /// "μm".
        /// </summary>
        public static Units um
        {
            get
            {
                return new Units(Units.IdEnum.METR, Units.Prefixes.Micro, "");
            }
        }

        public static Units mil
        {
            get
            {
                return new Units(Units.IdEnum.MIL, Units.Prefixes.None, "");
            }
        }

        /// <summary>
        /// The parameterless constructor leaves the id at NOTHING, the prefix at None and the text
        /// empty. IsNone() is true and GetText returns "no unit".
        /// </summary>
        public static Units no_unit
        {
            get
            {
                return new Units();
            }
        }

        /// <summary>
        /// Returns '?' for any value outside 0..12. That covers Cnt (13) and values cast from JSON:
        /// a stored prefix of 4294967295 becomes -1 when cast to Prefixes, and the negative check
        /// catches it.
        /// </summary>
        private char GetPrefixChar(Units.Prefixes prefix)
        {
            return (int)prefix < 0 || (int)prefix >= Units.PrefixChars.Length ? '?' : Units.PrefixChars[(int)prefix];
        }

        /// <summary>
        /// Scans the whole table on every call, about a hundred rows. Returns null when no row has
        /// this id, for example CNT or an id read from JSON that has no row.
        /// </summary>
        private Units.sUnitsDef GetDefinition()
        {
            foreach (Units.sUnitsDef sunitsDef in Units.defUnitTable)
            {
                if (sunitsDef.UnitId == this.UnitId)
                    return sunitsDef;
            }
            return null;
        }

        /// <summary>
        /// Builds the display text from the prefix symbol and the row's short name. For example,
        /// VOLT with Kilo gives "k" + "V" = "kV".
        /// </summary>
        public string GetText()
        {
            // User units return their stored text as given, including null if the constructor was
            // passed null, and ignore the prefix.
            if (this.UnitId == Units.IdEnum.USER)
                return this.Text;
            // Handled before the table lookup, because the NOTHING row's short name is empty and
            // would otherwise produce "".
            if (this.UnitId == Units.IdEnum.NOTHING)
                return "no unit";
            string str = "";
            // Skipping None keeps the space character at PrefixChars index 4 out of the result.
            if (this.Prefix != Units.Prefixes.None)
                str += this.GetPrefixChar(this.Prefix).ToString();
            Units.sUnitsDef definition = this.GetDefinition();
            // If there is no row for the id, the result is just the prefix symbol, or "" when the
            // prefix is None.
            if (definition != null)
                str += definition.UnitNameA;
            return str;
        }
        /// <summary>
        /// Relies on the field initializers: the prefix is None and the text is "". UnitId stays at
        /// its default, NOTHING.
        /// </summary>
        public Units()
        {
        }

        /// <summary>
        /// Writes the raw enum numbers, so a unit in mm/s is stored as id 5 (MinS) and prefix 5
        /// (Mili). The text is copied even for units that are not USER. FromJsonUnit reads these
        /// three fields back.
        /// </summary>
        public Device.OmegaUnit GetJsonUnit()
        {
            Device.OmegaUnit jsonUnit = new Device.OmegaUnit();
            // The stored id is the enum's position in IdEnum. Inserting or reordering IdEnum
            // members changes which unit an already stored number means.
            jsonUnit.id = (uint)this.UnitId;
            jsonUnit.prefix = (uint)this.Prefix;
            jsonUnit.user = this.Text;
            return jsonUnit;
        }

        /// <summary>
        /// Casts the stored numbers back without checking their range. An unknown id gives a unit
        /// whose GetText shows only a prefix symbol, and an unknown prefix prints as '?'.
        /// </summary>
        public static Units FromJsonUnit(Device.OmegaUnit jsonUnit)
        {
            return new Units((Units.IdEnum)jsonUnit.id, (Units.Prefixes)jsonUnit.prefix, jsonUnit.user);
        }

        /// <summary>
        /// Combines the fields that Equals compares: the text for USER units, id and prefix for
        /// all others, so equal units hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.UnitId == Units.IdEnum.USER ? (this.UnitId, this.Text).GetHashCode() : (this.UnitId, this.Prefix).GetHashCode();
        }

        /// <summary>
        /// The `as` cast returns null for objects that are not Units, and Equals(Units) returns
        /// false for null.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as Units);
        }

        /// <summary>
        /// True only for the NOTHING id. A USER unit with empty text, or an id with no table row,
        /// still counts as a unit.
        /// </summary>
        public bool IsNone()
        {
            return this.UnitId == IdEnum.NOTHING;
        }

        /// <summary>
        /// The cast to object makes this a reference null check. Using p == null would call the
        /// overloaded operator ==, which calls Equals again and never returns.
        /// </summary>
        public bool Equals(Units p)
        {
            if ((object)p == null)
                return false;
            // Two USER units are compared by text only. A USER unit and any other unit differ
            // because their ids differ. All other units compare id and prefix and ignore the text.
            // For example, mm_s (MinS, Mili) is not equal to new Units(MinS, None).
            return this.UnitId == Units.IdEnum.USER && p.UnitId == Units.IdEnum.USER ? p.Text == this.Text : p.UnitId == this.UnitId && p.Prefix == this.Prefix;
        }

        /// <summary>
        /// Two null operands are equal; a null and a unit are not.
        /// </summary>
        public static bool operator ==(Units lhs, Units rhs)
        {
            // The casts to object check for null by reference without calling this operator again.
            // When lhs is not null, the comparison goes to Equals(Units), which treats a null rhs
            // as unequal.
            return (object)lhs == null ? (object)rhs == null : lhs.Equals(rhs);
        }

        public static bool operator !=(Units lhs, Units rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The fields are two enums and a string, and strings
        /// are immutable, so the copy shares nothing that can change. The result is typed as
        /// object, so callers must cast it back to Units.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Each value's number is both an index into PrefixChars and the number written by
        /// GetJsonUnit. The order must stay in step with the PrefixChars string, and with prefix
        /// numbers already stored.
        /// </summary>
        public enum Prefixes
        {
            Tera,
            Giga,
            Mega,
            Kilo,
            /// <summary>
            /// Value 4, matching the space at PrefixChars index 4. GetText checks for it and adds
            /// nothing.
            /// </summary>
            None,
            Mili,
            Micro,
            Nano,
            Pico,
            Deci,
            Centi,
            Deka,
            Hecto,
            /// <summary>
            /// Value 13, one past the last symbol, the same as PrefixChars.Length. GetPrefixChar
            /// maps it to '?'.
            /// </summary>
            Cnt,
        }

        /// <summary>
        /// The numbers these members carry are what GetJsonUnit stores and FromJsonUnit reads back,
        /// so new members must go at the end. The order of defUnitTable rows does not need to
        /// follow this enum, because lookup is by value.
        /// </summary>
        public enum IdEnum
        {
            /// <summary>
            /// Value 0, the default for an unset UnitId. IsNone tests for it, and GetText prints
            /// "no unit" for it.
            /// </summary>
            NOTHING,
            /// <summary>
            /// The only id whose text, rather than its table row and prefix, determines GetText,
            /// Equals and GetHashCode.
            /// </summary>
            USER,
            METR,
            INCH,
            MIL,
            MinS,
            INinS,
            MinS2,
            G,
            INinS2,
            CELSIUS,
            KELVIN,
            VOLT,
            HERTZ,
            RPM,
            RPS,
            OTSEK,
            OTMIN,
            GRAM,
            SEC,
            PASCAL,
            NEWTON,
            WATT,
            AMPER,
            CPM,
            CPS,
            OUNCE,
            FAHRENHEIT,
            BAR,
            ATMOSPHERE,
            PSI,
            DEG,
            PERCENT,
            MINUTE,
            HOUR,
            DAY,
            FT,
            FT_PER_SEC,
            FT_PER_SEC2,
            YARD,
            MILE,
            RAD,
            GRAD,
            METER_PER_HOUR,
            MILE_PER_HOUR,
            CARAT_METRIC,
            CARAT,
            POUND,
            STONE,
            TONNE,
            LONG_TN,
            SH_TN,
            CUB_MILIMETER,
            CUB_CENTIMETER,
            CUB_DECIMETER,
            CUB_METER,
            CUB_KILOMETER,
            LITER,
            CUB_INCH,
            PINT_UK,
            PINT_US,
            GALLON_US,
            GALLON_UK,
            CUB_FOOT,
            CUB_YARD,
            BARREL_UK,
            BARREL_US,
            FL_OUNCE_UK,
            FL_OUNCE_US,
            QUART_UK,
            QUART_US,
            TBSP_UK,
            TBSP_US,
            TSP_UK,
            TSP_US,
            CUP_US,
            SQ_MILIMETER,
            SQ_CENTIMETER,
            SQ_DECIMETER,
            SQ_METER,
            SQ_KILOMETER,
            ACRE,
            ARE,
            HECTARE,
            SQ_MILE,
            SQ_INCH,
            SQ_FOOT,
            SQ_YARD,
            NEWTON_METER,
            GF_METER,
            LBF_FOOT,
            HORSE_POWER,
            FTLB_PER_MIN,
            BTU_PER_MIN,
            M_OF_HG,
            KNOT,
            MACH,
            WEEK,
            YEAR,
            JOULE,
            WATT_HOUR,
            WATT_SECOND,
            EV,
            CAL,
            BTU,
            FOOT_POUND,
            KILOPOND,
            GRAM_FORCE,
            POUND_FORCE,
            OUNCE_FORCE,
            /// <summary>
            /// Placed after the last unit and has no table row, so GetDefinition returns null for
            /// it and GetText shows only the prefix symbol.
            /// </summary>
            CNT,
        }

        /// <summary>
        /// Quantity kind stored in each row. Rows of one kind share the same BaseUnit, for example
        /// every DISP row has METR.
        /// </summary>
        public enum UnitTypeIdEnum
        {
            NOTHING,
            USER,
            DISP,
            VEL,
            ACC,
            TEMP,
            VOLT,
            SPEED,
            /// <summary>
            /// The rows with this kind are the mass units: gram, ounce, pound, stone, carat, tonne
            /// and the tons.
            /// </summary>
            WH,
            TIME,
            PRESSURE,
            FORCE,
            POWER,
            CURRENT,
            ANGLE,
            PERCENT,
            AREA,
            VOLUME,
            FLOW,
            TORQUE,
            ENERGY,
            /// <summary>
            /// Used only by the OTSEK and OTMIN rows, whose BaseUnit is NOTHING.
            /// </summary>
            OBSOLETE,
            CNT,
        }

        /// <summary>
        /// Tag on each row. Units that both systems use, such as seconds, volts or degrees, are
        /// marked BOTH.
        /// </summary>
        public enum eImperialMetric
        {
            METRIC,
            IMPERIAL,
            BOTH,
        }

        /// <summary>
        /// Tag on each row. Whether the prefix may vary is recorded alongside DefaultPrefix and
        /// usualPrefixes.
        /// </summary>
        public enum ePrefixModes
        {
            Auto,
            Fixed,
        }

        /// <summary>
        /// One row of defUnitTable. It is a class, so GetDefinition can return null when no row
        /// matches.
        /// </summary>
        public class sUnitsDef
        {
            /// <summary>
            /// Lookup key compared by GetDefinition against Units.UnitId.
            /// </summary>
            public Units.IdEnum UnitId;
            /// <summary>
            /// Short name that GetText appends after the prefix symbol.
            /// </summary>
            public string UnitNameA;
            /// <summary>
            /// Alternative spelling of the short name. It differs from UnitNameA in a few rows, for
            /// example "N⋅m" against "Nm" and "ips" against "in/s".
            /// </summary>
            private string UnitNameW;
            private string FullName;
            private Units.UnitTypeIdEnum UnitTypeId;
            private Units.eImperialMetric ImperialUnit;
            /// <summary>
            /// Unit of the same kind that BaseK and BaseQ convert from. Base rows point to
            /// themselves, for example METR to METR.
            /// </summary>
            private Units.IdEnum BaseUnit;
            /// <summary>
            /// With BaseQ, converts a base value v into this unit as v × BaseK + BaseQ. In the
            /// CELSIUS row, 273.15 K gives 273.15 × 1.0 − 273.15 = 0 °C. In the FAHRENHEIT row,
            /// 273.15 × 1.8 − 459.67 = 32 °F. In the MINUTE row, 120 s × (1/60) = 2 min.
            /// </summary>
            private double BaseK;
            private double BaseQ;
            /// <summary>
            /// With Integrated, links units of one motion chain. The METR row has Derived MinS. The
            /// MinS row has Derived MinS2 and Integrated METR. The MinS2 row has Integrated MinS.
            /// Many rows hold NOTHING in both fields.
            /// </summary>
            private Units.IdEnum Derived;
            private Units.IdEnum Integrated;
            private Units.ePrefixModes PrefixMode;
            /// <summary>
            /// Prefix stored for the unit. The METR row holds Micro, MinS and MinS2 hold Mili,
            /// METER_PER_HOUR holds Kilo, and most rows hold None.
            /// </summary>
            private Units.Prefixes DefaultPrefix;
            private int DDSUnitEquivalent;
            private double Reference;
            /// <summary>
            /// A string of prefix symbols written like those in PrefixChars, where a space stands
            /// for the symbol at the None slot. For example, the VOLT row holds "m " and the GRAM
            /// row holds "mcd Dhk".
            /// </summary>
            private string usualPrefixes;

            /// <summary>
            /// Copies each argument into the field of the same name without checking it.
            /// </summary>
            public sUnitsDef(Units.IdEnum UnitId, string UnitNameA, string UnitNameW, string FullName, Units.UnitTypeIdEnum UnitTypeId, Units.eImperialMetric ImperialUnit, Units.IdEnum BaseUnit, double BaseK, double BaseQ, Units.IdEnum Derived, Units.IdEnum Integrated, Units.ePrefixModes PrefixMode, Units.Prefixes DefaultPrefix, int DDSUnitEquivalent, double Reference, string usualPrefixes)
            {
                this.UnitId = UnitId;
                this.UnitNameA = UnitNameA;
                this.UnitNameW = UnitNameW;
                this.FullName = FullName;
                this.UnitTypeId = UnitTypeId;
                this.ImperialUnit = ImperialUnit;
                this.BaseUnit = BaseUnit;
                this.BaseK = BaseK;
                this.BaseQ = BaseQ;
                this.Derived = Derived;
                this.Integrated = Integrated;
                this.PrefixMode = PrefixMode;
                this.DefaultPrefix = DefaultPrefix;
                this.DDSUnitEquivalent = DDSUnitEquivalent;
                this.Reference = Reference;
                this.usualPrefixes = usualPrefixes;
            }

            /// <summary>
            /// Same as the full constructor except that usualPrefixes is left empty.
            /// </summary>
            public sUnitsDef(Units.IdEnum UnitId, string UnitNameA, string UnitNameW, string FullName, Units.UnitTypeIdEnum UnitTypeId, Units.eImperialMetric ImperialUnit, Units.IdEnum BaseUnit, double BaseK, double BaseQ, Units.IdEnum Derived, Units.IdEnum Integrated, Units.ePrefixModes PrefixMode, Units.Prefixes DefaultPrefix, int DDSUnitEquivalent, double Reference)
            {
                this.UnitId = UnitId;
                this.UnitNameA = UnitNameA;
                this.UnitNameW = UnitNameW;
                this.FullName = FullName;
                this.UnitTypeId = UnitTypeId;
                this.ImperialUnit = ImperialUnit;
                this.BaseUnit = BaseUnit;
                this.BaseK = BaseK;
                this.BaseQ = BaseQ;
                this.Derived = Derived;
                this.Integrated = Integrated;
                this.PrefixMode = PrefixMode;
                this.DefaultPrefix = DefaultPrefix;
                this.DDSUnitEquivalent = DDSUnitEquivalent;
                this.Reference = Reference;
                this.usualPrefixes = "";
            }
        }
    }
}
