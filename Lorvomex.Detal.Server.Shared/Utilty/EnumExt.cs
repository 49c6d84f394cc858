using System.Reflection;

namespace Lorvomex.Detal.Server.Shared.Utilty;

public static class EnumExt
{
    /// <summary>Atrybut typu T przypisany do wartości wyliczenia (lub null); dla aliasów (kilka nazw tej samej wartości) bierze nazwę, która go ma.</summary>
    public static T GetAttribute<T>(this Enum value) where T : Attribute
        => value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => Equals(f.GetValue(null), value))
            .Select(f => f.GetCustomAttribute<T>())
            .FirstOrDefault(a => a is not null);

    /// <summary>Opis z atrybutu Description (lub nazwa wartości).</summary>
    public static string GetDescription(this Enum value)
        => value.GetAttribute<System.ComponentModel.DescriptionAttribute>()?.Description ?? value.ToString();
}
