/*
 * Wraps an XML string in a SqlXml value, reading the string through an XmlReader.
 */
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Xml;

namespace Lorvomex.Detal.DataAccess.Utility;

public static class ConvertToSqlXml
{
    public static SqlXml Convert(string xml)
    {
        // Null or empty input throws ArgumentException instead of producing a null SqlXml.
        if (string.IsNullOrEmpty(xml))
        {
            throw new ArgumentException($"{nameof(xml)} cannot be null or empty", nameof(xml));
        }

        using (var stringReader = new StringReader(xml))
        {
            using (var xmlTextReader = XmlReader.Create(stringReader))
            {
                return new SqlXml(xmlTextReader);
            }
        }
    }
}
