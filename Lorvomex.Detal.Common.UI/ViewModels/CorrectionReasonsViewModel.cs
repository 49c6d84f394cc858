/*
 * Carries a correction reason's id, shortcut, name and description.
 */
namespace Lorvomex.Detal.Common.UI.ViewModels;

public class CorrectionReasonsViewModel
{
    public int Id { get; set; }
    public string? Shortcut { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
}
