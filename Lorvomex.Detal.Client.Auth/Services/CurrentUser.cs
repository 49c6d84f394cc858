/*
 * The signed-in user's id and name, as read from the access token.
 */
namespace Lorvomex.Detal.Client.Auth.Services;

public record CurrentUser(string Id, string UserName);
