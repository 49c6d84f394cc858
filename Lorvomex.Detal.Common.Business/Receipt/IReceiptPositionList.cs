namespace Lorvomex.Detal.Common.Business.Receipt;

using System.Collections.Generic;
using System.Threading.Tasks;
using ValueObjects;
using Server.Shared.CacheEntities;
using Server.Shared.WellKnown;

/// <summary>
/// IReceiptPositionList описывает коллекцию позиций чека и предоставляет
/// добавление и удаление позиций.
/// </summary>
public interface IReceiptPositionList : System.Collections.Generic.IEnumerable<ReceiptPosition>
{
    /// <summary>
    /// Добавляет в коллекцию одну позицию
    /// </summary>
    /// <param name="position"></param>
    /// <returns>Новая позиция чека</returns>
    Task<ReceiptPosition> AddElement(ReceiptPosition position);

    /// <summary>
    /// Получает и добавляет в коллекцию позицию чека, содержащую информацию о товаре и необходимом для него количестве
    /// </summary>
    /// <param name="product">Товар</param>
    /// <param name="vatRate">vatRate</param>
    /// <param name="ean">EAN-код</param>
    /// <param name="quantity">Количество товара</param>
    /// <param name="unitOfMeasure">Единица измерения</param>
    /// <returns>Созданая позиция</returns>
    Task<ReceiptPosition> AddElement(Product product, VatRate vatRate, string ean, int quantity,
        Product.Unit unitOfMeasure = null);

    /// <summary>
    /// Получает и добавляет в коллекцию позицию чека, содержащую информацию о товаре и его весу/объёму
    /// </summary>
    /// <param name="product">Товар</param>
    /// <param name="vatRate">vatRate</param>
    /// <param name="ean">EAN-код</param>
    /// <param name="value">Количество товара</param>
    /// <param name="type">Тип единицы измерения: Вес/Объём</param>
    /// <param name="unitOfMeasure">Единица измерения</param>
    /// <returns>Созданая позиция</returns>
    Task<ReceiptPosition> AddElement(Product product, VatRate vatRate, string ean, decimal value,
        AppEnums.EANCodeType type, Product.Unit unitOfMeasure = null);

    /// <summary>
    /// удаляет определенную позицию в коллекции
    /// </summary>
    /// <param name="position">Удаляемая позиция</param>
    Task RemoveElement(ReceiptPosition position);

    /// <summary>
    /// Даёт список удаленных позиций
    /// </summary>
    /// <returns>Коллекция удаленных позиций</returns>
    IEnumerable<ReceiptPosition> YieldRemovedElements();
}
