/*
 * Exceptions for workstation and global settings that are missing or invalid. Each concrete type
 * takes no arguments and fixes its own message. A catch on the abstract
 * SaleCharacteristicException therefore handles all eight cases at once, while a catch on a
 * subtype handles just one.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Exceptions;

/// <summary>
/// Because the class is abstract, it is raised only through a subtype; the constructor hands the
/// message straight to Exception.
/// </summary>
public abstract class SaleCharacteristicException : Exception
{
    public SaleCharacteristicException(string message) : base(message)
    {
    }
}

public class WorkStationSettingsNotFoundException : SaleCharacteristicException
{
    public WorkStationSettingsNotFoundException() : base("Could not find workstation settings") { }
}

public class GlobalSettingsNotFoundException : SaleCharacteristicException
{
    public GlobalSettingsNotFoundException() : base("Could not find global settings") { }
}

public class RelatedDocumentTypeNotFoundException : SaleCharacteristicException
{
    public RelatedDocumentTypeNotFoundException() : base("Could not find related document type from settings") { }
}

public class DocumentTypeNotFoundException : SaleCharacteristicException
{
    public DocumentTypeNotFoundException() : base("Could not find document type from workstation settings") { }
}


public class DocumentSerieNotFoundException : SaleCharacteristicException
{
    public DocumentSerieNotFoundException() : base("Could not find document serie from workstation settings") { }
}

public class RelatedDocumentSerieNotFoundException : SaleCharacteristicException
{
    public RelatedDocumentSerieNotFoundException() : base("Could not find related document serie from settings") { }
}

/// <summary>
/// This case and the department case report an invalid value in workstation settings, not a missing
/// one.
/// </summary>
public class WarehouseNotFoundException : SaleCharacteristicException
{
    public WarehouseNotFoundException() : base("Invalid warehouse in workstation settings") { }
}

public class DepartmentNotFoundException : SaleCharacteristicException
{
    public DepartmentNotFoundException() : base("Invalid department in workstation settings") { }
}
