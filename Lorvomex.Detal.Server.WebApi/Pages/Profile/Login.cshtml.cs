/*
 * Runs the login page. OnGet asks the mediator whether any users exist. If the query fails, it
 * redirects to admin setup, or first stores the result messages in session and then redirects to a
 * setup page named by the error code. OnPost sends the credentials as an IssueCookieCommand. On
 * success it signs in with a persistent cookie and redirects; on failure it sets a view flag and
 * shows the form again.
 */
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.WebApi.Pages.Profile.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Primitives;
using System.Text.Json;
using MediatR;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.WebApi.Pages.Profile;

public class LoginModel : PageModel
{
    private readonly IMediator mediator;

    [BindProperty]
    public LoginUserModel Model { get; set; }

    public LoginModel(IMediator mediator)
    {
        this.mediator = mediator;
    }

    public async Task<IActionResult> OnGet()
    {
        var result = await mediator.Send(new HasAnyUsersQuery());

        if (!result.IsSuccess)
        {
            if (result.ErrorCode == ErrorCode.AUTH_ADMIN_NOT_INITIALIZED)
            {
                return Redirect("/Setup/Admin");
            }

            // The messages go into session as UTF-8 JSON, so they are still available after the
            // redirect response.
            var serializedMessages = JsonSerializer.SerializeToUtf8Bytes(result.Messages);
            HttpContext.Session.Set("messages", serializedMessages);

            if (result.ErrorCode.HasValue)
            {
                // The error code is written into the path by name, so a code X sends the browser
                // to "/Setup/X".
                return Redirect($"/Setup/{result.ErrorCode}");
            }

            return Redirect($"/Setup");
        }

        // Both flags start false, so the view shows no error on a plain visit.
        ViewData["InvalidCredentials"] = false;
        ViewData["InactiveUser"] = false;
        Model = new LoginUserModel();
        return Page();
    }

    public async Task<IActionResult> OnPost()
    {
        ViewData["InvalidCredentials"] = false;
        ViewData["InactiveUser"] = false;

        if (!ModelState.IsValid)
        {
            // A form that fails binding or validation is shown as invalid credentials, not as a
            // separate message.
            ViewData["InvalidCredentials"] = true;
            return Page();
        }

        var result = await mediator.Send(new IssueCookieCommand(Model.UserName, Model.Password));

        if (!result.IsSuccess)
        {
            // Signing out on a failed attempt removes any cookie already issued to this browser.
            await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);

            if (result.ErrorCode == ErrorCode.AUTH_USER_INACTIVE)
            {
                ViewData["InactiveUser"] = true;
            }
            else
            {
                ViewData["InvalidCredentials"] = true;
            }
            
            return Page();
        }

        // IsPersistent keeps the cookie after the browser closes.
        await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme,
            result.Data.Principal,
            new AuthenticationProperties { IsPersistent = true }
        );

        StringValues returnUrl = Request.Query["ReturnUrl"];
        // An empty ReturnUrl, or an absolute URL to another host, falls back to "/", so only local
        // redirects are followed.
        return Redirect(string.IsNullOrEmpty(returnUrl) || !Url.IsLocalUrl(returnUrl) ? "/" : returnUrl!);
    }
}
