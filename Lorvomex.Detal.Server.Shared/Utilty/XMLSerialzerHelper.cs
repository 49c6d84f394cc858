using System.Xml.Linq;
using System.Xml.Serialization;

namespace Lorvomex.Detal.Server.Shared.Utilty;

/// <summary>Deserializacja dokumentu XML do obiektu.</summary>
public static class XMLSerialzerHelper
{
    public static T DeserializeFromXDocument<T>(XDocument xDocument)
    {
        using var reader = xDocument.CreateReader();
        return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
    }
}
