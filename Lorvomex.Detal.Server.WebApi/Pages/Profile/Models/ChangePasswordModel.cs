/*
 * Holds the current, new and repeated passwords bound from a password-change form.
 */
namespace Lorvomex.Detal.Server.WebApi.Pages.Profile.Models;

public class ChangePasswordModel
{
    public string CurrentPassword { get; set; }
    public string NewPassword { get; set; }
    public string RepeatPassword { get; set; }
}
