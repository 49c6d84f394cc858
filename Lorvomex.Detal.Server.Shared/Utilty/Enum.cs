using Lorvomex.Detal.Server.Shared.Abstractions;

namespace Lorvomex.Detal.Server.Shared.Utilty;

/// <summary>Lista wartości wyliczenia T (wartość, liczba, opis z atrybutu Description) - do list wyboru na ekranach.</summary>
public static class Enum<T> where T : struct, System.Enum
{
    public static List<EnumInfo<T>> ToList()
        => System.Enum.GetValues<T>().Distinct()
            .Select(e => new EnumInfo<T>(e, Convert.ToInt32(e), e.GetDescription())).ToList();
}
