/*
 * Holds a unit name paired with a decimal ratio as an immutable value. Two instances are equal
 * when both fields match, so equal pairs also match in hash lookups.
 */
namespace Lorvomex.Detal.Server.Shared.Abstractions;

public struct AdditionalUnit : IEquatable<AdditionalUnit>
{
    public string Unit { get; }
    public decimal Ratio { get; }
    public AdditionalUnit(string unit, decimal ratio)
    {
        Unit = unit;
        Ratio = ratio;
    }

    public void Deconstruct(out string unit, out decimal ratio)
    {
        unit = Unit;
        ratio = Ratio;
    }

    public override bool Equals(object obj) =>  obj is AdditionalUnit unit && Equals(unit);
    /// <summary>
    /// The unit names are compared with string ==, which is ordinal and case-sensitive.
    /// </summary>
    public bool Equals(AdditionalUnit other) => Unit == other.Unit && Ratio == other.Ratio;

    public override int GetHashCode() => HashCode.Combine(Unit, Ratio);

    public static bool operator ==(AdditionalUnit a1, AdditionalUnit a2) => a1.Equals(a2);

    public static bool operator !=(AdditionalUnit a1, AdditionalUnit a2) => !a1.Equals(a2);

    /// <summary>
    /// Builds a unit whose ratio is one, so Record(u) equals new AdditionalUnit(u, 1m).
    /// </summary>
    public static AdditionalUnit Record(string unit) => new(unit, decimal.One);
}
