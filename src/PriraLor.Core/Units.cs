namespace PriraLor.Core;

/// Every unit conversion the converter panel offers. Each unit is defined by its factor
/// to a base unit of its kind — metres, kilograms, and so on — so any two units in the
/// same kind convert through that base.
public static class UnitKinds
{
    /// <summary>
    /// Enum.GetValues returns the kinds in declaration order, which is the order the converter
    /// lists them in.
    /// </summary>
    public static readonly UnitKind[] All = (UnitKind[])Enum.GetValues(typeof(UnitKind));

    /// The kind's lower-case id.
    public static string Id(this UnitKind kind) => kind.ToString().ToLowerInvariant();

    /// <summary>
    /// Cast to nullable so that no match gives null rather than the default Length. A null id
    /// matches nothing.
    /// </summary>
    public static UnitKind? FromId(string? id) =>
        All.Cast<UnitKind?>().FirstOrDefault(k => k!.Value.Id() == id);

    /// The heading the converter puts over the kind's convert rows.
    public static string Title(this UnitKind kind) =>
        kind switch
        {
            UnitKind.Length => "Length",
            UnitKind.Mass => "Mass",
            UnitKind.Area => "Area",
            UnitKind.Volume => "Volume",
            UnitKind.Temperature => "Temperature",
            UnitKind.Speed => "Speed",
            UnitKind.Data => "Data",
            UnitKind.Energy => "Energy",
            UnitKind.Pressure => "Pressure",
            _ => "Angle",
        };

    /// The kind's unit choices, in the order the converter's two pickers show them.
    public static IReadOnlyList<UnitDef> Units(this UnitKind kind) =>
        kind switch
        {
            UnitKind.Length => LengthUnits,
            UnitKind.Mass => MassUnits,
            UnitKind.Area => AreaUnits,
            UnitKind.Volume => VolumeUnits,
            UnitKind.Temperature => TemperatureUnits,
            UnitKind.Speed => SpeedUnits,
            UnitKind.Data => DataUnits,
            UnitKind.Energy => EnergyUnits,
            UnitKind.Pressure => PressureUnits,
            _ => AngleUnits,
        };

    /// <summary>
    /// Each row is id, name, symbol, factor, then offset, with numbers as text. The factor is base
    /// units per one unit; lengths are in metres, so a mile is 1609.344 m.
    /// </summary>
    private static readonly UnitDef[] LengthUnits =
    {
        new("km", "Kilometre", "km", "1000", "0"),
        new("m", "Metre", "m", "1", "0"),
        new("cm", "Centimetre", "cm", "0.01", "0"),
        new("mm", "Millimetre", "mm", "0.001", "0"),
        new("um", "Micrometre", "µm", "0.000001", "0"),
        new("nm", "Nanometre", "nm", "0.000000001", "0"),
        new("mi", "Mile", "mi", "1609.344", "0"),
        new("yd", "Yard", "yd", "0.9144", "0"),
        new("ft", "Foot", "ft", "0.3048", "0"),
        new("in", "Inch", "in", "0.0254", "0"),
        new("nmi", "Nautical mile", "nmi", "1852", "0"),
    };

    /// <summary>
    /// Mass in kilograms per unit.
    /// </summary>
    private static readonly UnitDef[] MassUnits =
    {
        new("t", "Tonne", "t", "1000", "0"),
        new("kg", "Kilogram", "kg", "1", "0"),
        new("g", "Gram", "g", "0.001", "0"),
        new("mg", "Milligram", "mg", "0.000001", "0"),
        new("lb", "Pound", "lb", "0.45359237", "0"),
        new("oz", "Ounce", "oz", "0.028349523125", "0"),
        new("st", "Stone", "st", "6.35029318", "0"),
        new("ton_us", "Short ton (US)", "ton (US)", "907.18474", "0"),
        new("ton_uk", "Long ton (UK)", "ton (UK)", "1016.0469088", "0"),
        new("ct", "Carat", "ct", "0.0002", "0"),
    };

    /// <summary>
    /// Area in square metres per unit.
    /// </summary>
    private static readonly UnitDef[] AreaUnits =
    {
        new("sq_km", "Square kilometre", "km²", "1000000", "0"),
        new("sq_m", "Square metre", "m²", "1", "0"),
        new("sq_cm", "Square centimetre", "cm²", "0.0001", "0"),
        new("sq_mm", "Square millimetre", "mm²", "0.000001", "0"),
        new("ha", "Hectare", "ha", "10000", "0"),
        new("acre", "Acre", "ac", "4046.8564224", "0"),
        new("dunam", "Dunam", "dunam", "1000", "0"),
        new("sq_mi", "Square mile", "mi²", "2589988.110336", "0"),
        new("sq_yd", "Square yard", "yd²", "0.83612736", "0"),
        new("sq_ft", "Square foot", "ft²", "0.09290304", "0"),
        new("sq_in", "Square inch", "in²", "0.00064516", "0"),
    };

    /// <summary>
    /// Volume's base is the litre, not the cubic metre, so the cubic metre's factor is 1000.
    /// </summary>
    private static readonly UnitDef[] VolumeUnits =
    {
        new("cu_m", "Cubic metre", "m³", "1000", "0"),
        new("l", "Litre", "L", "1", "0"),
        new("ml", "Millilitre", "mL", "0.001", "0"),
        new("cu_cm", "Cubic centimetre", "cm³", "0.001", "0"),
        new("us_gal", "Gallon (US)", "gal", "3.785411784", "0"),
        new("us_qt", "Quart (US)", "qt", "0.946352946", "0"),
        new("us_pt", "Pint (US)", "pt", "0.473176473", "0"),
        new("us_cup", "Cup (US)", "cup", "0.2365882365", "0"),
        new("us_floz", "Fluid ounce (US)", "fl oz", "0.0295735295625", "0"),
        new("tbsp", "Tablespoon", "tbsp", "0.01478676478125", "0"),
        new("tsp", "Teaspoon", "tsp", "0.00492892159375", "0"),
        new("uk_gal", "Gallon (UK)", "gal", "4.54609", "0"),
        new("uk_pt", "Pint (UK)", "pt", "0.56826125", "0"),
        new("uk_floz", "Fluid ounce (UK)", "fl oz", "0.0284130625", "0"),
        new("bbl", "Barrel (oil)", "bbl", "158.987294928", "0"),
        new("cu_ft", "Cubic foot", "ft³", "28.316846592", "0"),
        new("cu_in", "Cubic inch", "in³", "0.016387064", "0"),
    };

    /// <summary>
    /// Speed is in metres per second. Repeating factors such as 1/3.6 for km/h are carried to
    /// decimal's 28 places.
    /// </summary>
    private static readonly UnitDef[] SpeedUnits =
    {
        new("m_s", "Metre per second", "m/s", "1", "0"),
        new("km_h", "Kilometre per hour", "km/h", "0.2777777777777777777777777778", "0"),
        new("mph", "Mile per hour", "mph", "0.44704", "0"),
        new("kn", "Knot", "kn", "0.5144444444444444444444444444", "0"),
        new("ft_s", "Foot per second", "ft/s", "0.3048", "0"),
    };

    // Decimal and binary multiples are separate rows: kB, MB and GB beside KiB, MiB and GiB.
    private static readonly UnitDef[] DataUnits =
    {
        new("bit", "Bit", "bit", "0.125", "0"),
        new("B", "Byte", "B", "1", "0"),
        new("kB", "Kilobyte", "kB", "1000", "0"),
        new("MB", "Megabyte", "MB", "1000000", "0"),
        new("GB", "Gigabyte", "GB", "1000000000", "0"),
        new("TB", "Terabyte", "TB", "1000000000000", "0"),
        new("KiB", "Kibibyte", "KiB", "1024", "0"),
        new("MiB", "Mebibyte", "MiB", "1048576", "0"),
        new("GiB", "Gibibyte", "GiB", "1073741824", "0"),
        new("TiB", "Tebibyte", "TiB", "1099511627776", "0"),
    };

    /// <summary>
    /// Energy in joules per unit.
    /// </summary>
    private static readonly UnitDef[] EnergyUnits =
    {
        new("j", "Joule", "J", "1", "0"),
        new("kj", "Kilojoule", "kJ", "1000", "0"),
        new("cal", "Calorie", "cal", "4.184", "0"),
        new("kcal", "Kilocalorie", "kcal", "4184", "0"),
        new("wh", "Watt-hour", "Wh", "3600", "0"),
        new("kwh", "Kilowatt-hour", "kWh", "3600000", "0"),
        new("btu", "British thermal unit", "BTU", "1055.05585262", "0"),
        new("ftlb", "Foot-pound", "ft·lb", "1.3558179483314004", "0"),
    };

    /// <summary>
    /// Pressure in pascals per unit.
    /// </summary>
    private static readonly UnitDef[] PressureUnits =
    {
        new("pa", "Pascal", "Pa", "1", "0"),
        new("kpa", "Kilopascal", "kPa", "1000", "0"),
        new("bar", "Bar", "bar", "100000", "0"),
        new("mbar", "Millibar", "mbar", "100", "0"),
        new("atm", "Atmosphere", "atm", "101325", "0"),
        new("psi", "Pound per square inch", "psi", "6894.757293168361", "0"),
        new("mmhg", "Millimetre of mercury", "mmHg", "133.322387415", "0"),
        new("inhg", "Inch of mercury", "inHg", "3386.388640341", "0"),
    };

    /// <summary>
    /// Angle's base is the degree, so a radian is 180/π and a turn is 360.
    /// </summary>
    private static readonly UnitDef[] AngleUnits =
    {
        new("deg", "Degree", "°", "1", "0"),
        new("rad", "Radian", "rad", "57.29577951308232087679815481", "0"),
        new("grad", "Gradian", "grad", "0.9", "0"),
        new("arcmin", "Arcminute", "′", "0.0166666666666666666666666667", "0"),
        new("arcsec", "Arcsecond", "″", "0.0002777777777777777777777778", "0"),
        new("turn", "Turn", "turn", "360", "0"),
    };

    /// <summary>
    /// Temperature is in kelvin: the offset is added to the reading first, then the result is
    /// scaled by the factor to kelvin.
    /// </summary>
    private static readonly UnitDef[] TemperatureUnits =
    {
        new("celsius", "Celsius", "°C", "1", "273.15"),
        new("kelvin", "Kelvin", "K", "1", "0"),
        new("fahrenheit", "Fahrenheit", "°F", "0.5555555555555555555555555556", "459.67"),
        new("rankine", "Rankine", "°R", "0.5555555555555555555555555556", "0"),
    };
}

/// Converts an amount between two units of the same kind.
public static class UnitConvert
{
    /// Converts between any two units of the one kind. Null where the conversion
    /// does not yield a value.
    public static Dec? Convert(Dec value, UnitDef from, UnitDef to, UnitKind kind)
    {
        // Temperature is the one non-proportional kind: degrees convert through a
        // second, additive term — kelvin adds the Celsius zero, Fahrenheit and
        // Rankine add their own.
        if (kind == UnitKind.Temperature)
        {
            // Source side: add the offset, then scale. Target side: divide, then subtract the
            // offset. So 20 °C gives (20 + 273.15) × 1 = 293.15 K, then 293.15 / (5/9) − 459.67 =
            // 68 °F.
            var absolute = Num.Divide((value + from.Offset) * from.Factor, to.Factor);
            return absolute is null ? null : absolute.Value - to.Offset;
        }
        // Otherwise a pure ratio.
        return Num.Divide(value * from.Factor, to.Factor);
    }

    /// The unit with that id, or null if the kind has no such unit.
    public static UnitDef? Unit(string id, UnitKind kind) =>
        UnitKinds.Units(kind).FirstOrDefault(u => u.Id == id);
}

/// The converter panel's text — its everyday unit pairs, what a typed amount reads
/// back as, and the small reference of everyday figures under it.
public static class ConverterText
{
    /// The (from, to) unit ids of a kind's everyday pairings.
    public static IReadOnlyList<(string From, string To)> Pairs(UnitKind kind) =>
        kind switch
        {
            UnitKind.Length => new[] { ("mi", "km"), ("ft", "m"), ("in", "cm"), ("nmi", "km"), ("yd", "m") },
            UnitKind.Mass => new[] { ("kg", "lb"), ("oz", "g"), ("st", "kg"), ("t", "kg"), ("ct", "g") },
            UnitKind.Area => new[] { ("acre", "sq_m"), ("ha", "sq_m"), ("dunam", "sq_m"), ("sq_m", "sq_ft") },
            UnitKind.Volume => new[] { ("us_gal", "l"), ("uk_gal", "l"), ("bbl", "l"), ("cu_ft", "l"), ("us_cup", "ml") },
            UnitKind.Speed => new[] { ("km_h", "mph"), ("mph", "km_h"), ("kn", "km_h"), ("m_s", "km_h") },
            UnitKind.Data => new[] { ("GB", "MB"), ("GiB", "GB"), ("MiB", "MB"), ("TB", "GB") },
            UnitKind.Energy => new[] { ("kcal", "kj"), ("btu", "kj"), ("kwh", "kj"), ("ftlb", "j") },
            UnitKind.Pressure => new[] { ("bar", "psi"), ("atm", "kpa"), ("psi", "kpa"), ("mmhg", "kpa") },
            UnitKind.Angle => new[] { ("rad", "deg"), ("turn", "deg"), ("grad", "deg"), ("deg", "arcmin") },
            _ => new[] { ("celsius", "fahrenheit") },
        };

    /// A value as text: six decimals when the value is 1 or above, one more for each
    /// tenfold step below that, up to twenty-four.
    public static string Figure(Dec value)
    {
        // 0.00123 needs three tenfold steps to reach 1.23, so it gets 9 decimals. Past 1e-18 the
        // count stops at 24.
        var magnitude = Num.Abs(value);
        // Zero is written as a bare "0".
        if (magnitude <= 0) return "0";
        var decimals = 6;
        while (magnitude < 1 && decimals < 24) { decimals++; magnitude *= 10; }
        return Num.String(value, decimals, true);
    }

    /// One reading row: its label, its figure, and a negative tone when the amount is
    /// below zero.
    private static ResultRow Reading(string label, string value, Dec amount,
        ResultRow.Weights weight = ResultRow.Weights.Primary) => new(label, value,
        weight: weight, tone: amount < 0 ? ResultRow.Tones.Negative : ResultRow.Tones.Positive);

    /// The converter panel's results: the typed amount's value in the target unit, and
    /// the two one-unit rates — or nothing at all for an empty or unreadable one.
    public static IReadOnlyList<ResultRow> Rows(UnitKind kind, string fromId, string toId, string amountText)
    {
        // Unknown ids, unreadable amounts, or conversions with no value give an empty list, not an
        // error row.
        var from = UnitConvert.Unit(fromId, kind);
        var to = UnitConvert.Unit(toId, kind);
        if (from is null || to is null || Num.Parse(amountText) is not { } amount
            || UnitConvert.Convert(amount, from, to, kind) is not { } converted)
            return new List<ResultRow>();

        var rows = new List<ResultRow>
        {
            Reading($"{Num.String(amount, 6, true)} {from.Symbol} in {to.Name.ToLowerInvariant()}",
                Figure(converted) + " " + to.Symbol, converted, ResultRow.Weights.Headline),
        };
        // The one-unit rate is shown even when the typed amount is already 1.
        if (UnitConvert.Convert(Dec.One, from, to, kind) is { } oneTo)
            rows.Add(Reading($"1 {from.Symbol} =", Figure(oneTo) + " " + to.Symbol, oneTo));
        // The reverse rate is left out when both sides are the same unit, since it would repeat
        // the row above.
        if (from.Id != to.Id && UnitConvert.Convert(Dec.One, to, from, kind) is { } oneFrom)
            rows.Add(Reading($"1 {to.Symbol} =", Figure(oneFrom) + " " + from.Symbol, oneFrom));
        return rows;
    }

    /// The panel's reference legend: one line per everyday pairing of the kind, or
    /// Celsius against Fahrenheit at five everyday readings for a temperature.
    public static IReadOnlyList<string> Reference(UnitKind kind)
    {
        var lines = new List<string>();
        if (kind == UnitKind.Temperature)
        {
            // Both ids exist in TemperatureUnits, so the lookups never return null.
            var celsius = UnitConvert.Unit("celsius", kind)!;
            var fahrenheit = UnitConvert.Unit("fahrenheit", kind)!;
            foreach (var reading in new[] { -40, 0, 20, 37, 100 })
                if (UnitConvert.Convert(reading, celsius, fahrenheit, kind) is { } converted)
                    lines.Add($"{Num.String(reading, 6, true)} °C = {Figure(converted)} °F");
            return lines;
        }
        // A pairing that names an id the kind lacks, or that gives no value, is skipped rather
        // than failing the legend.
        foreach (var (fromId, toId) in Pairs(kind))
        {
            var from = UnitConvert.Unit(fromId, kind);
            var to = UnitConvert.Unit(toId, kind);
            if (from is null || to is null
                || UnitConvert.Convert(Dec.One, from, to, kind) is not { } converted)
                continue;
            lines.Add($"1 {from.Name} = {Figure(converted)} {to.Symbol}");
        }
        return lines;
    }
}
