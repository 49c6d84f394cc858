/*
 * Shows stock information in a dialog. Each parameter update resets the colours and icon, fills in
 * a default header and OK label when they are empty, and sizes the dialog from the number of
 * position lines.
 */
namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public partial class StockMessageDialog : ComponentBase
{
	[CascadingParameter] public MudDialogInstance MudDialog { get; set; }

	[Parameter] public string HeaderText { get; set; }
	[Parameter] public string Text { get; set; }

	[Parameter] public List<string> PositionsInfoText { get; set; }
	[Parameter] public string FooterText { get; set; }
	[Parameter] public string OkText { get; set; }

	private Color ButtonColor;
	private Color messageTextColor;
	private string messageIcon;
	private string dialogHeight;

	protected override void OnParametersSet()
	{
		messageTextColor = Color.Secondary;
		messageIcon = Icons.CustomIcons.Info;

		ButtonColor = Color.Primary;

		if (string.IsNullOrEmpty(HeaderText))
		{
			HeaderText = "Stany handlowe";
		}

		if (string.IsNullOrEmpty(OkText))
		{
			OkText = "OK";
		}

		// PositionsInfoText must not be null. One line gives 300px, an empty list or 2–5 lines
		// give 400px, and 8 lines give 500px.
		if (PositionsInfoText.Count == 1)
		{
			dialogHeight = "300px";
		}
		else if (PositionsInfoText.Count <= 5)
		{
			dialogHeight = "400px";
		}
		else
		{
			dialogHeight = "500px";
		}

		base.OnParametersSet();
	}

	private void Close()
	{
		MudDialog.Close();
	}
}
