namespace Lorvomex.Detal.Common.Application.Features.Settings.Commands
{
    /// <summary>
    /// Same setting fields as the Guid-based command, plus Id.
    /// </summary>
    public class AddEditSettingCommand : AddEditSettingByCompanyIdAndGuidCommand
    {
        public int Id { get; set; }
    }

    /// <summary>Zapisuje ustawienie firmy (CompanyId null = ustawienie globalne) wskazane przez Guid</summary>
    public class AddEditSettingByCompanyIdAndGuidCommand : IRequest<IResult>
    {
        /// <summary>
        /// Null CompanyId addresses the global setting, not a company one.
        /// </summary>
        public int? CompanyId { get; set; }
        public string? Code { get; set; }
        public Guid Guid { get; set; }
        public bool? ValueBool { get; set; }
        public DateTime? ValueDateTime { get; set; }
        public decimal? ValueDecimal { get; set; }
        public int? ValueInt { get; set; }
        public string? ValueString { get; set; }
    }
}
