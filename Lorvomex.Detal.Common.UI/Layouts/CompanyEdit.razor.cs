/*
 * Code-behind for a page that edits or creates a company. When IdParameter parses as an integer,
 * OnParametersSetAsync loads that company through the mediator and fills Name, Login and Address.
 * The Id property decides what Save does: a non-null Id sends an edit command, and a null Id sends
 * an add command. The buttons share a confirm-then-act pattern through DialogMessageService.
 * Cancel and close navigate to /Companies after confirmation. Save navigates only when the command
 * succeeds. Test pings the typed address.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Features.Common.Queries;
using Lorvomex.Detal.Common.Application.Features.Companies.Commands;
using Lorvomex.Detal.Common.Application.Features.Companies.Queries;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using System.ComponentModel.DataAnnotations;

namespace Lorvomex.Detal.Common.UI.Layouts
{
    public partial class CompanyEdit
    {
        [Inject] private IMediator Mediator { get; set; } = null!;
        [Inject] private IDialogMessageService DialogMessageService { get; set; } = null!;
        /// <summary>
        /// Starts true and is cleared in the finally block of OnParametersSetAsync, even when
        /// loading fails or returns early.
        /// </summary>
        private bool isLoading = true;

        [Parameter]
        public string? IdParameter { get; set; }

		/// <summary>
		/// Any non-null value, including an empty string, makes the loaded company a template: its
		/// fields are copied but Id is left unset, so saving adds a new company.
		/// </summary>
		[Parameter]
		public string? Copy { get; set; }

		[Inject]
		public NavigationManager NavigationManager { get; set; } = default!;

		/// <summary>
		/// Null means Save adds a company; a value means Save edits the company with that id.
		/// </summary>
		public int? Id { get; set; }

		public string? Name { get; set; }

        public string? Login { get; set; }

        public string? Address { get; set; }

		protected override async Task OnParametersSetAsync()
		{
			try
			{
				isLoading = true;

                // For example, "12" loads company 12. A null, empty or non-numeric value such as
                // "abc" takes the else branch and treats the page as a new company.
                if (int.TryParse(IdParameter, out int id))
				{
					var result = await Mediator.Send(new RetrieveCompanyByIdQuery() { Id = id });

					// On failure the method returns inside the try, so the finally still clears
					// isLoading but the StateHasChanged call below is skipped.
					if (!result.IsSuccess)
					{
						await DialogMessageService.Message("Nie udało się pobrać danych firmy, lokalna baza danych mogła zostać uszkodzona");

						return;
					}

					Name = result.Data.Name;
					Login = result.Data.DefaultLogin;
					Address = result.Data.APIAddress;

                    if (Copy == null)
                    {
                        Id = result.Data.Id;
                    }
				}
				else
				{
					// Name, Login and Address are not reset here, so they keep any values from an
					// earlier parameter set.
					Id = null;
				}
			}
			finally
			{
				isLoading = false;
			}

            StateHasChanged();
        }

		public async Task<bool> Save()
		{
			if (Id != null)
			{
				var result = await Mediator.Send(new EditCompanyCommand()
				{
					Id = Id.Value,
					Name = Name,
					APIAddress = Address,
					DefaultLogin = Login,
				});

				return result.IsSuccess;
			}
			else
			{
                var result = await Mediator.Send(new AddNewCompanyCommand()
                {
                    Name = Name,
                    APIAddress = Address,
                    DefaultLogin = Login,
                });

				return result.IsSuccess;
			}
		}

		public async Task OnCloseClick()
        {
            var dialogResult = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information,
                "Czy na pewno chcesz porzucić zmiany?");

            // A null result or a cancelled dialog leaves the user on the page with edits intact.
            if (dialogResult is not null && !dialogResult.Canceled)
            {
                NavigationManager.NavigateTo("/Companies");
            }
        }

        public async Task OnTestClick()
        {
			// Checked before parsing so a missing address gets its own message instead of the
			// invalid-URL one.
			if (string.IsNullOrEmpty(Address))
            {
                await DialogMessageService.Message("Brak adresu URL!");

                return;
            }

            if (Uri.TryCreate(Address, new UriCreationOptions(), out var uri))
            {
                var res = await Mediator.Send(new CustomAddressPingQuery()
                {
                    ApiUri = uri,
                });

                if (res.IsSuccess)
                {
                    await DialogMessageService.Message("Pomyślnie nawiązano komunikację z API");
                }
                else
                {
                    await DialogMessageService.Message("Nie udało się nawiązać komunikacji z API");
                }
            }
            else
            {
                await DialogMessageService.Message("Adres nie jest prawidłowym adresem URL!");
            }
        }

        public async Task OnCancelClick()
        {
            // Same behaviour as OnCloseClick, differing only in the dialog title passed.
            var dialogResult = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information,
                "Czy na pewno chcesz porzucić zmiany?",
                "Anulowanie");

            if (dialogResult is not null && !dialogResult.Canceled)
            {
				NavigationManager.NavigateTo("/Companies");
			}
        }

        public async Task OnSaveClick()
        {
            var dialogResult = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information,
                "Czy na pewno chcesz zapisać?",
				"Zapis"
			);

            // Nothing is saved unless the user confirms.
            if (dialogResult is null || dialogResult.Canceled)
            {
                return;
            }

            // Navigation happens only on success; on failure the page stays open so the entered
            // values are not lost.
            if (await Save())
            {
                NavigationManager.NavigateTo("/Companies");
            }
            else
            {
                await DialogMessageService.Message("Nie udało się zapisać firmy");
            }
        }
    }
}
