/*
 * Runs the database update step of setup after the component first renders. It sends an
 * UpdateDbCommand through MediatR carrying the client and account manager details from the
 * cascaded SetupModel, reports success to the parent through OnUpdateFinish, and then sets its own
 * flags from the result and rerenders.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Server.Application.Features.Setup.Commands;
using Lorvomex.Detal.Server.WebApi.Pages.Initialize;
using Lorvomex.Detal.Server.WebApi.Pages.Initialize.Models;

namespace Lorvomex.Detal.Server.WebApi.Pages.Setup
{
	public partial class SetupUpdateDb : ISetupComponent
	{
		private bool IsInProgress = true;
		private bool IsSucceeded = false;

		[Parameter]
		public EventCallback<bool> OnUpdateFinish { get; set; }
		[CascadingParameter]
		public SetupModel SetupModel { get; set; }
		[Inject]
		protected IMediator Mediator { get; private set; }

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			// Limiting this to the first render keeps the update from being sent again when
			// StateHasChanged triggers a later render.
			if (firstRender)
			{
				await UpdateDb();
			}
		}

		private async Task UpdateDb()
		{
			var result = await Mediator.Send(new UpdateDbCommand
			{
				ClientNumber = SetupModel.SystemInformation.ClientNumber,
				AccountManagerName = SetupModel.SystemInformation.AccountManagerName,
				AccountManagerEmail = SetupModel.SystemInformation.AccountManagerEmail,
				AccountManagerPhone = SetupModel.SystemInformation.AccountManagerPhone
			});

			await OnUpdateFinish.InvokeAsync(result.IsSuccess);

			IsInProgress = false;
			IsSucceeded = result.IsSuccess;

			// Needed because state changes after an await inside OnAfterRenderAsync do not trigger
			// a render by themselves.
			StateHasChanged();
		}

		/// <summary>
		/// This step never blocks moving on, whatever the update result was.
		/// </summary>
		public Task<bool> OnNextClick() => Task.FromResult(true);
	}
}
