/*
 * Checks the database connection form. The SQL server, SQL user, database name and SQL password
 * must each be non-empty, and each field that fails gets its own message. NotEmpty also rejects
 * null and whitespace-only values.
 */
using FluentValidation;
using Lorvomex.Detal.Server.WebApi.Pages.Initialize.Models;

namespace Lorvomex.Detal.Server.WebApi.Pages.Initialize.Validators
{
	public class SetupDbModelValidator : AbstractValidator<SetupModel.SetupDbModel>
	{
		public SetupDbModelValidator()
		{
			RuleFor(x => x.SqlServer).NotEmpty().WithMessage("Pole 'Serwer Sql' nie może być puste");
			RuleFor(x => x.SqlUser).NotEmpty().WithMessage("Pole 'Użytkownik Sql' nie może być puste");
			RuleFor(x => x.DbName).NotEmpty().WithMessage("Pole 'Baza danych' nie może być puste");
			RuleFor(x => x.SqlPassword).NotEmpty().WithMessage("Pole 'Hasło użytkownika Sql' nie może być puste");
		}
	}
}
