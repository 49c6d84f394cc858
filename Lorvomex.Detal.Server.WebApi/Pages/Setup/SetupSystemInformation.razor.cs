/*
 * Code-behind for the setup step that edits the system information in a MudForm checked by
 * SetupSystemInformationModelValidator. The wizard may move past this step only after the form
 * validates.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.WebApi.Pages.Initialize;
using Lorvomex.Detal.Server.WebApi.Pages.Initialize.Models;
using Lorvomex.Detal.Server.WebApi.Pages.Setup.Validators;

namespace Lorvomex.Detal.Server.WebApi.Pages.Setup
{
	public partial class SetupSystemInformation : ISetupComponent
	{
		[CascadingParameter]
		public SetupModel SetupModel { get; set; }

		private MudForm form;
		/// <summary>
		/// Reads through to the cascaded SetupModel, so edits made here are the values that
		/// SetupUpdateDb later sends.
		/// </summary>
		public SetupModel.SetupSystemInformationModel Model => SetupModel.SystemInformation;
		public SetupSystemInformationModelValidator ModelValidator = new();

		public async Task<bool> OnNextClick()
		{
			// Validate must complete before IsValid is read, so that IsValid reflects the current
			// input.
			await form.Validate();

			if (form.IsValid)
				return true;

			return false;
		}
	}
}
