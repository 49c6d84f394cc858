/*
 * Carries the user name and password bound from the login form.
 */
namespace Lorvomex.Detal.Server.WebApi.Pages.Profile.Models;

public class LoginUserModel
{
    public string UserName { get; set; }
    public string Password { get; set; }
}
