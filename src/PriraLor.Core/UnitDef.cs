namespace PriraLor.Core;

/// <summary>One unit of a kind: its id, name and symbol, and how it maps to the kind's base unit
/// (base = (value + offset) × factor), the factor and offset given as exact text.</summary>
public sealed class UnitDef(string id, string name, string symbol, string factor, string offset)
{
    public string Id { get; } = id;
    public string Name { get; } = name;
    public string Symbol { get; } = symbol;
    public Dec Factor { get; } = Dec.FromString(factor) ?? throw new ArgumentException($"\"{factor}\" is not a factor.", nameof(factor));
    public Dec Offset { get; } = Dec.FromString(offset) ?? throw new ArgumentException($"\"{offset}\" is not an offset.", nameof(offset));

    /// <summary>What the converter's pickers show.</summary>
    public string Label => $"{Name} ({Symbol})";
}
