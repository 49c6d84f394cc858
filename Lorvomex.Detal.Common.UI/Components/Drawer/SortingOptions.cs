/*
 * List sort choices: none (0), name ascending (1) and name descending (2).
 */
using System.ComponentModel;
namespace Lorvomex.Detal.Common.UI.Components.Drawer;

public enum SortingOptions
{
	[Description("Brak")] None = 0,
	[Description("Nazwa: od A do Z")] Ascending = 1,
	[Description("Nazwa: od Z do A")] Descending = 2
}
