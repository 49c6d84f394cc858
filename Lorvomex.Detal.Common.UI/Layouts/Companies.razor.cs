/*
 * Lists the companies kept in the local database on the /Companies page and lets the user add,
 * copy, edit or delete them. On initialization the list is fetched through the mediator and
 * wrapped into an observable collection of display models. The add, copy and edit handlers
 * navigate to other pages, passing the row's Id where one is needed. Delete asks for confirmation,
 * sends a delete command and then drops the row from that same collection.
 */
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.Application.Features.Companies.Queries;
using Lorvomex.Detal.Common.Application.Features.Companies.Responses;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Models;

namespace Lorvomex.Detal.Common.UI.Layouts;

[Route("/Companies")]
public partial class Companies
{
	[Inject] private IMediator Mediator { get; set; } = null!;
	[Inject] private IDialogMessageService DialogMessageService { get; set; } = null!;
	/// <summary>
	/// Stays null until a successful load, because a failed query returns before the collection is
	/// created.
	/// </summary>
	public ObservableCollection<CompanyDataModel> CompaniesList { get; set; }

	/// <summary>
	/// Starts true so that the first render, before the query finishes, shows the page as loading.
	/// </summary>
	private bool isLoading = true;

	[Inject]
	public NavigationManager NavigationManager { get; set; }

    protected override async Task OnInitializedAsync()
	{
		try
        {
			isLoading = true;
            var recordsResponse = await Mediator.Send(new RetrieveAllCompaniesQuery());
            if (!recordsResponse.IsSuccess)
            {
                // The early return skips building the list, but the finally block still clears the
                // loading flag.
                await DialogMessageService.Message("Nie udało się pobrać listy firm. Lokalna baza danych mogła zostać uszkodzona.");
                return;
            }
            CompaniesList = new ObservableCollection<CompanyDataModel>();
			// Row numbers start at 0 because the post-increment assigns the current value first,
			// so three companies get 0, 1 and 2.
			var counter = 0;
			foreach(var record in recordsResponse.Data.Companies)
			{
                var companyDataModel = new CompanyDataModel
                {
                    Id = record.Id,
                    No = counter++,
                    Name = record.Name,
                    Address = record.APIAddress
                };

                CompaniesList.Add(companyDataModel);

            }
        }
		finally 
		{
			isLoading = false;
        }

        // Only reached when the load succeeded, since the failure path returns inside the try
        // block.
        StateHasChanged();
    }


    public void OnCloseClick()
    {
		// An empty relative URI goes to the application's base address; both flags false mean a
		// client-side navigation that adds a history entry.
		NavigationManager.NavigateTo("", false, false);
	}

	public void OnAddCompanyClick()
	{
		NavigationManager.NavigateTo("/CompanyAdd", false, false);
	}

	public void OnCopyClick(CompanyDataModel model)
	{
		NavigationManager.NavigateTo($"/CompanyEdit/{model.Id}/Copy", false, false);
    }

    public void OnEditClick(CompanyDataModel model)
    {
        NavigationManager.NavigateTo($"/CompanyEdit/{model.Id}", false, false);
	}

    public async Task OnDeleteClick(CompanyDataModel model)
    {
        var result = await DialogMessageService.ShowQuestionDialog(
			 CustomizableDialogType.Warning,
			"Czy na pewno chcesz usunąć pozycję?",
			"Usunięcie danych firmy",
			"Usuń",
			"Anuluj",
            "Należy pamiętać o usunięciu stacji roboczej z serwera!");

        // A null result and a cancelled dialog both count as refusal, so nothing is deleted.
        if (result is null || result.Canceled)
        {
            return;
        }

        var deleteResult = await Mediator.Send(new Application.Features.Companies.Commands.DeleteCompanyCommand()
        {
            Id = model.Id
        });

        if (!deleteResult.IsSuccess)
        {
            await DialogMessageService.Message("Nie udało się usunąć firmy.");
            return;
        }

		// Removing from the observable collection updates the shown list without reloading, and
		// happens only after the command succeeded.
		CompaniesList.Remove(model);
    }
}
