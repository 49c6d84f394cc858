/*
 * Backs a dialog that creates or edits a label through MediatR. When parameters arrive and an Id
 * is present, a query's result fills the form model. Submit then sends a create or an update
 * command depending on whether Id is set. Outcomes are shown in the snackbar, and the dialog
 * closes only after a successful result.
 */
using MediatR;

using Microsoft.AspNetCore.Components;

using MudBlazor;

using Lorvomex.Detal.Server.Application.Features.Common.Commands;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;
using Lorvomex.Detal.Server.WebApi.BlazorServices;

using System.ComponentModel.DataAnnotations;

namespace Lorvomex.Detal.Server.WebApi.Pages.Labels
{
	public partial class CreateUpdateLabel
	{
		[CascadingParameter]
		public MudDialogInstance? MudDialog { get; set; }

		[Parameter]
		public int? Id { get; set; }

		[Parameter]
		public string? Title { get; set; }

		[Inject]
		private DefaultDialogService DefaultDialogService { get; set; } = null!;

		[Inject]
		protected IMediator Mediator { get; private set; } = null!;

		[Inject]
		protected ISnackbar Snackbar { get; private set; } = null!;

		private LabelModel model = new();

		protected override async Task OnParametersSetAsync()
		{
			await base.OnParametersSetAsync();
			await RetrieveData();
		}

		private async Task RetrieveData()
		{
			// Without an Id the model keeps its defaults, so the form opens empty. If the query
			// fails, only Id is set and the other fields keep their earlier values.
			if (Id.HasValue)
			{
				model.Id = Id.Value;

				var labelResult = await Mediator.Send(new RetrieveLabelQuery(Id.Value));

				if (!labelResult.IsSuccess)
				{
					Snackbar.Add("Probiem z pobieraniem danych", Severity.Error);
					return;
				}

				model.TypeOfLabel = labelResult.Data.TypeOfLabel;
				model.Name = labelResult.Data.Name;
				model.Dpi = labelResult.Data.Dpi;
				model.Height = labelResult.Data.Height;
				model.Width = labelResult.Data.Width;
				model.CodeZPL = labelResult.Data.CodeZPL;
			}
		}

		private async Task Submit()
		{
			if (!Id.HasValue)
				await AddLabel();
			else
				await UpdateLabel();
		}

		private async Task AddLabel()
		{
			try
			{
				// A null Name is sent as an empty string, and a null Dpi, Height or Width is sent
				// as 1.
				var result = await Mediator.Send(new CreateLabelCommand(
					model.TypeOfLabel,
					model.Name ?? string.Empty,
					model.Dpi ?? 1,
					model.Height ?? 1,
					model.Width ?? 1,
					model.CodeZPL));

				// A result that is not successful but throws nothing shows no message and leaves
				// the dialog open.
				if (result.IsSuccess)
				{
					Snackbar.Add("Pomyślnie dodano nową etykietę", Severity.Success);
					MudDialog!.Close();
				}

			}
			catch
			{
				Snackbar.Add("Nie udało się dodać etykiety", Severity.Error);
			}
		}

		private async Task UpdateLabel()
		{
			try
			{
				// Submit calls this only when Id has a value, so the 0 fallback is not reached
				// from there.
				var result = await Mediator.Send(new UpdateLabelCommand(
					Id ?? 0, model.TypeOfLabel,
					model.Name ?? string.Empty,
					model.Dpi ?? 1,
					model.Height ?? 1,
					model.Width ?? 1,
					model.CodeZPL));

				if (result.IsSuccess)
				{
					Snackbar.Add("Pomyślnie edytowano etykietę", Severity.Success);
					MudDialog!.Close();
				}

			}
			catch
			{
				Snackbar.Add("Nie udało się edytować etykiety", Severity.Error);
			}
		}


		private void Cancel() => MudDialog!.Close();

		public class LabelModel()
		{
			public int Id { get; set; }

			[Required(ErrorMessage = "Pole 'Typ etykiety' jest wymagane")]
			public LabelType TypeOfLabel { get; set; }

			[Required(ErrorMessage = "Pole 'Nazwa' jest wymagane")]
			public string? Name { get; set; }

			[Required(ErrorMessage = "Pole 'DPI' jest wymagane")]
			public int? Dpi { get; set; }

			[Required(ErrorMessage = "Pole 'Wysokość' jest wymagane")]
			public int? Height { get; set; }

			[Required(ErrorMessage = "Pole 'Szerokość' jest wymagane")]
			public int? Width { get; set; }

			/// <summary>
			/// The pattern needs the text to start with ^XA and end with ^XZ, with anything,
			/// newlines included, in between. For example, ^XA^FDHi^FS^XZ matches, but a trailing
			/// space after ^XZ fails.
			/// </summary>
			[Required(ErrorMessage = "Pole 'ZPL' jest wymagane")]
			[RegularExpression(@"^\^XA[\s\S]*\^XZ$", ErrorMessage = "Kod ZPL nie jest poprawny")]
			public string? CodeZPL { get; set; } = string.Empty;
		}
	}
}
