/*
 * Plain settable data for one category: id, search name, display name, description and image.
 */
namespace Lorvomex.Detal.Common.UI.Models;

public class CategoryModel
{
    public int Id { get; set; }

    public string SearchName { get; set; }

    public string CategoryName { get; set; }

    public string CategoryDescription { get; set; }

    public string Image { get; set; }
}
