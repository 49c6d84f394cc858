using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Server.Application.Features.Setup.Commands;
using Lorvomex.Detal.Server.Application.Features.Setup.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.WebApi.Pages.Initialize;
using Lorvomex.Detal.Server.WebApi.Pages.Initialize.Models;
using Lorvomex.Detal.Server.WebApi.Pages.Initialize.Validators;

namespace Lorvomex.Detal.Server.WebApi.Pages.Setup
{
	public partial class SetupDb : ISetupComponent
	{
		[CascadingParameter]
		public SetupModel SetupModel { get; set; }
		[Inject]
		protected IMediator Mediator { get; private set; }

		private MudForm form;
		private string? Error;
		public SetupModel.SetupDbModel Model => SetupModel.Db;
		public SetupDbModelValidator ModelValidator = new();

		protected override async Task OnInitializedAsync()
		{
			var result = await Mediator.Send(new RetrieveDbConfigurationQuery());
			// If the stored configuration cannot be read, the fields keep whatever the shared
			// SetupModel already holds.
			if (!result.IsSuccess)
				return;

			Model.SqlServer = result.Data.SqlServer;
			Model.DbName = result.Data.DbName;
			Model.SqlUser = result.Data.SqlUser;
			Model.SqlPassword = result.Data.SqlPassword;
		}

		/// <summary>
		/// Returns false when the form is invalid or the save fails. Error is cleared only on a
		/// successful save.
		/// </summary>
		public async Task<bool> OnNextClick()
		{
			await form.Validate();

			if (!form.IsValid)
				return false;

			var result = await Mediator.Send(new SaveDbConfigurationCommand(Model.SqlServer, Model.SqlUser, Model.SqlPassword, Model.DbName));
			Error = result.IsSuccess ? null : InitializeCommon.ErrorText(result);
			// Re-render explicitly so the new Error text shows as soon as the save result is
			// known.
			StateHasChanged();

			return result.IsSuccess;
		}
	}
}
