/*
 * Holds a new password and a second entry that must match it.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lorvomex.Detal.Server.WebApi.Pages.Users.Models
{
	[ExcludeFromCodeCoverage]
	public class ChangePasswordModel
	{
		public string NewPassword { get; set; }
		public string RepeatPassword { get; set; }
	}
}
