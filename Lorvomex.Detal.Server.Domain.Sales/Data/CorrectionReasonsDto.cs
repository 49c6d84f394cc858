/*
 * Read-only correction reason record: id, name, shortcut and description, settable only during
 * object initialization.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Data;

public class CorrectionReasonsDto
{
    public int Id { get; init; }

    public string Name { get; init; } = string.Empty;

    public string Shortcut { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;
}
