/*
 * Creates dictionaries and adds attributes to them through stored procedures. DictionaryModel
 * builds up a list of attribute descriptions in memory, and AddDictionary then sends its name,
 * shortcut, GUID and serialized attribute XML in a single procedure call.
 * AddAttributeToExistingDictionary_Int extends a dictionary that already exists and is found by
 * its GUID. This service keeps no state of its own beyond the repository.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Shared.Utilty;
using System.Xml.Serialization;

namespace Lorvomex.Detal.Server.Domain.Common.Services;

public class DictionaryInstallerService
{
    private readonly DapperRepository dapperRepository;

    public DictionaryInstallerService(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public void AddDictionary(DictionaryModel model)
    {
        dapperRepository.ExecuteProcedure("pos.AddDictionary", new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@Name", System.Data.SqlDbType.NVarChar, model.Name)
            .AddParameter("@Shortcut", System.Data.SqlDbType.NVarChar, model.Shortcut)
            .AddParameter("@GUID", System.Data.SqlDbType.UniqueIdentifier, model.Guid)
            .AddParameter("@Attributes", System.Data.SqlDbType.NText, model.AttributesXml)
        );
    }

    /// <summary>
    /// Adds one integer attribute to the dictionary whose GUID is given. With no default given, the
    /// default value is 0.
    /// </summary>
    public void AddAttributeToExistingDictionary_Int(Guid dictionaryGuid, string name,
        string description, int defaultValue = 0)
    {
        dapperRepository.ExecuteProcedure("pos.AddAttributeToExistingDictionary_Int",
                                    new List<System.Data.SqlClient.SqlParameter>()
                                                .AddParameter("@Name", System.Data.SqlDbType.NVarChar, name)
                                                .AddParameter("@Description", System.Data.SqlDbType.NVarChar, description)
                                                .AddParameter("@DefaultValue", System.Data.SqlDbType.NVarChar, defaultValue.ToString())
                                                .AddParameter("@GUID", System.Data.SqlDbType.UniqueIdentifier, dictionaryGuid)
        );
    }
}

/// <summary>
/// Fluent builder for a new dictionary. Name, Shortcut and Guid are fixed at construction, and
/// attributes can only be appended.
/// </summary>
public class DictionaryModel
{
    /// <summary>
    /// Created in the constructor and never replaced, so AttributesXml always has a document to
    /// serialize, even with no attributes.
    /// </summary>
    private DocumentElement attributes { get; }
    /// <summary>
    /// Serializes the current attribute list each time it is read, using the Serialize extension
    /// from the shared utility namespace.
    /// </summary>
    public string AttributesXml => attributes.Serialize();
    
    public string Name { get; }
    public string Shortcut { get; }
    public Guid Guid { get; }


    public DictionaryModel(string name, string shortcut, Guid guid)
    {
        Name = name;
        Shortcut = shortcut;
        Guid = guid;
        attributes = new DocumentElement();
    }

    /// <summary>
    /// Appends a string attribute with an empty starting value and returns the same model, so calls
    /// can be chained.
    /// </summary>
    public DictionaryModel AddStringAttribute(string name, string description)
    {
        attributes.ElementExAttributes.Add(new ElementExAttributes
        {
            Name = name,
            StringValue = string.Empty,
            OriginalCLRType = $"System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089",
            Guid = Guid.NewGuid(),
            Title = description,
            InheritedFlag = true,
            ElementId = -1,
            AccessFlag = true,
            ElementExAttrId = attributes.ElementExAttributes.Count + 1
        });

        return this;
    }

    /// <summary>
    /// Same as AddStringAttribute, but the starting value is the text "0" and the recorded CLR type
    /// is Int32.
    /// </summary>
    public DictionaryModel AddIntAttribute(string name, string description)
    {
        attributes.ElementExAttributes.Add(new ElementExAttributes
        {
            Name = name,
            StringValue = "0",
            OriginalCLRType = $"System.Int32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089",
            Guid = Guid.NewGuid(),
            Title = description,
            InheritedFlag = true,
            ElementId = -1,
            AccessFlag = true,
            ElementExAttrId = attributes.ElementExAttributes.Count + 1
        });

        return this;
    }

    [XmlRoot("DocumentElement")]
    public class DocumentElement
    {
        private List<ElementExAttributes> elementExAttributes;

        [XmlElement] public List<ElementExAttributes> ElementExAttributes
        {
            get
            {
                // The list is created on first read, so the getter never returns null, even after
                // null is assigned through the setter.
                elementExAttributes ??= new List<ElementExAttributes>();
                return elementExAttributes;
            }
            set => elementExAttributes = value;
        }
    }

    /// <summary>
    /// One attribute record. Each property is serialized as a child element of that name.
    /// </summary>
    public class ElementExAttributes
    {
        [XmlElement] public int ElementId { get; init; }
        [XmlElement] public string Name { get; init; }
        [XmlElement] public string StringValue { get; init; }
        [XmlElement] public string OriginalCLRType { get; init; }
        [XmlElement] public int ElementExAttrId { get; init; }
        [XmlElement] public Guid Guid { get; init; }
        [XmlElement] public string Title { get; init; }
        [XmlElement] public bool AccessFlag { get; init; }
        [XmlElement] public bool InheritedFlag { get; init; }
    }
}
