using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Application.Features.Setup.Commands;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.WebApi.Pages.Initialize;
using Lorvomex.Detal.Server.WebApi.Pages.Initialize.Validators;
using Lorvomex.Detal.Server.WebApi.Pages.Setup.Models;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.WebApi.Pages.Setup
{
	public partial class SetupAdmin
	{
		[Inject]
		protected IMediator Mediator { get; private set; }
		[Inject]
		protected NavigationManager NavigationManager { get; private set; }

		private MudForm form;
		private string? Error;
		public SetupAdminModel Model { get; } = new();
		public SetupAdminModelValidator ModelValidator = new();

		protected override async Task OnInitializedAsync()
		{
			// jak strona logowania: konfiguracja administratora tylko gdy nie ma jeszcze użytkowników aplikacji (23427)
			var result = await Mediator.Send(new HasAnyUsersQuery());
			// Any result other than "admin not initialized", including a failed query with a
			// different code, sends the user to login with a full reload. This page is only usable
			// before the first user exists.
			if (result.ErrorCode != ErrorCode.AUTH_ADMIN_NOT_INITIALIZED)
				NavigationManager.NavigateTo("/Profile/Login", true);
		}

		private async Task Save()
		{
			await form.Validate();

			if (!form.IsValid)
				return;

			var result = await Mediator.Send(new SaveAdminConfigurationCommand(Model.UserName) { NewPassword = Model.NewPassword });
			if (result.IsSuccess)
			{
				NavigationManager.NavigateTo("/Profile/Login", true);
				return;
			}

			// A failure without messages shows the fixed "user not found" text instead of the
			// formatted error.
			Error = result.Messages.Any() ? InitializeCommon.ErrorText(result) : "Nie znaleziono użytkownika o podanej nazwie";
		}
	}
}
