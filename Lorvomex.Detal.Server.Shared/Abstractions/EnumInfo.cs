/*
 * Pairs an enum member with an int value and a description. EnumInfo holds the member untyped;
 * EnumInfo<T> holds it as enum type T.
 */
namespace Lorvomex.Detal.Server.Shared.Abstractions;

public struct EnumInfo
{
    public Enum Enum { get; }

    public int Value { get; }

    public string Description { get; }

    public EnumInfo(Enum en, int val, string description)
    {
        Enum = en;
        // Value is stored as given, and nothing checks that it matches the enum member.
        Value = val;
        Description = description;
    }
}

public struct EnumInfo<T> where T : Enum
{
    public T Enum { get; }

    public int Value { get; }

    public string Description { get; }

    public EnumInfo(T en, int val, string description)
    {
        Enum = en;
        Value = val;
        Description = description;
    }
}
