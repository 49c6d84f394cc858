using System.Reflection;

namespace Lorvomex.Detal.Server.Shared.Utilty;

public static class EnumExt
{
    /// <summary>Atrybut typu T przypisany do wartości wyliczenia (lub null).</summary>
    public static T GetAttribute<T>(this Enum value) where T : Attribute
        => value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>();

    /// <summary>Opis z atrybutu Description (lub nazwa wartości).</summary>
    public static string GetDescription(this Enum value)
        => value.GetAttribute<System.ComponentModel.DescriptionAttribute>()?.Description ?? value.ToString();
}
