/*
 * Pairs an origin document with the number it was assigned.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;

/// <summary>
/// The base copy constructor copies every field of the given document.
/// </summary>
public record FilledOriginDocument(OriginDocument OriginDocument, DocumentNumber Number) : OriginDocument(OriginDocument);
