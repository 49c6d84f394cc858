/*
 * Holds the new card number a user submits to replace theirs.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lorvomex.Detal.Server.WebApi.Pages.Users.Models
{
	[ExcludeFromCodeCoverage]
	public class ChangeCardModel
	{
		public string NewCardNumber { get; set; }
	}
}
