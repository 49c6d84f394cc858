/*
 * Holds the admin account form values: a user name and the password entered twice.
 */
namespace Lorvomex.Detal.Server.WebApi.Pages.Setup.Models
{
	public class SetupAdminModel
	{
		public string UserName { get; set; }
		public string NewPassword { get; set; }
		public string RepeatPassword { get; set; }
	}
}
