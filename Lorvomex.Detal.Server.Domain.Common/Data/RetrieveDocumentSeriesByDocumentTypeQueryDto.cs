/*
 * Holds one document series entry as settable properties, with no logic or validation.
 */
namespace Lorvomex.Detal.Server.Domain.Common.Data
{
    public class RetrieveDocumentSeriesByDocumentTypeQueryDto
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public bool IsDepartment { get; set; }
        public int Numeration { get; set; }
        public string Template { get; set; }
    }
}
