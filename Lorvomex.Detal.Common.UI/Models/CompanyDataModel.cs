/*
 * Row data for a company entry whose background color alternates with its row number.
 */
namespace Lorvomex.Detal.Common.UI.Models;

public class CompanyDataModel
{
    public int Id { get; set; }
    public int No { get; set; }
    public string Name { get; set; }
    public string Login { get; set; }
    public string Address { get; set; }
    public int WorkstationId { get; set; }
    public string BackgroundColor
    {
        get
        {
            // Odd No gives "#FAFAFC", anything else white; -3 % 2 is -1, so negative odd numbers
            // also get white.
            return (No % 2) != 1 ? "#FFFFFF" : "#FAFAFC";
        }
    }
}
