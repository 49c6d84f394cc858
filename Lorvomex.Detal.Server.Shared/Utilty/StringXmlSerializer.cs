using System.Xml.Serialization;

namespace Lorvomex.Detal.Server.Shared.Utilty;

/// <summary>Serializacja obiektu do tekstu XML.</summary>
public static class StringXmlSerializer
{
    public static string Serialize<T>(this T obj)
    {
        var namespaces = new XmlSerializerNamespaces();
        namespaces.Add(string.Empty, string.Empty);
        using var writer = new StringWriter();
        new XmlSerializer(typeof(T)).Serialize(writer, obj, namespaces);
        return writer.ToString();
    }
}
