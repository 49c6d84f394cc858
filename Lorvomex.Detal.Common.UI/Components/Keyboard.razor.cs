/*
 * Draws an on-screen keyboard from a flat list of key labels and reports pressed keys to the
 * parent through OnKeyboardButtonClick. That list is the only layout state: row breaks come from
 * CSS classes, not from the list. Shift, the "?123" toggle and "alt" each work by replacing the
 * list with an upper-cased, lower-cased, symbol or diacritic version of itself. Character keys go
 * through keyboardClick, which forwards the label and ends a one-shot shift. Modifier keys go
 * through onModifyButton_Clicked. keyboardMode picks the shift icon and decides whether a key
 * press drops the list back to lower case.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.UI.Components
{
	public class Keyboard : ComponentBase
	{
		#region Properties

		[Parameter]
		public EventCallback<string> OnKeyboardButtonClick { get; set; }

		[Inject]
		private IReceiptQueueService ReceiptQueue { get; set; }

		[Inject]
		private IOSKService OSKService { get; set; }

		[Inject]
		private INavigationService NavigationService { get; set; }

		[Inject]
		private IWaiterService WaiterService { get; set; }

		[Inject]
		private IDialogMessageService DialogMessageService { get; set; }

		[Inject]
		private IMediator Mediator { get; set; }

		[Inject]
		private IBarcodeScannerService BarcodeScanner { get; set; }

		[Inject]
		private IWebApplicationStyleSupplier StyleSupplier { get; set; }

		/// <summary>
		/// Holds 38 labels read row by row, with 11, 10, 11 and 6 entries. "back", "enter",
		/// "shift", "spacebar", "?123" and "alt" are control names that renderKeyboardButtons
		/// matches case-insensitively, so upper-casing the list (giving "BACK") keeps them working.
		/// </summary>
		private List<string> keyboardRows { get; set; } = new List<string>
		{
			"q", "w", "e", "r", "t", "y", "u", "i", "o", "p", "back",
			"a", "s", "d", "f", "g", "h", "j", "k", "l", "enter",
			"shift", "z", "x", "c", "v", "b", "n", "m", "!", "?", "shift",
			"?123", "/", "spacebar", "alt", ".", "?123"
		};

		/// <summary>
		/// Normal, Shift (upper case for one key) or Caps (upper case until shift is pressed
		/// again); OnInitialized sets it to Normal.
		/// </summary>
		private KeyboardMode keyboardMode;

		private const string containerClass = "d-inline keyboardButtonsContainer";
		private const string secondRowContainerClass = "d-inline secondRow keyboardButtonsContainer";
		private const string grayButtonClass = "grayKeyboardButtons keyboardButton";
		private const string whiteButtonClass = "whiteKeyboardButtons keyboardButton";

		/// <summary>
		/// SVG markup that iconContent hands to MudIcon as its Icon parameter.
		/// </summary>
		private const string backspaceIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M22 3H7c-.69 0-1.23.35-1.59.88L0 12l5.41 8.11c.36.53.9.89 1.59.89h15c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-3 12.59L17.59 17 14 13.41 10.41 17 9 15.59 12.59 12 9 8.41 10.41 7 14 10.59 17.59 7 19 8.41 15.41 12 19 15.59z\"/>";
		private const string enterIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 4l-1.41 1.41L16.17 11H4v2h12.17l-5.58 5.59L12 20l8-8z\"/>";
		private const string shiftIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M9 16h6v-6h4l-7-7-7 7h4v6zm3-10.17L14.17 8H13v6h-2V8H9.83L12 5.83zM5 18h14v2H5z\"/>";
		private const string capsLockIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M5,10h4v6h6v-6h4l-7-7L5,10z\"/></g>";

		#endregion

		#region Functions

		protected override void OnInitialized()
		{
			keyboardMode = KeyboardMode.Normal;
		}

		private void onModifyButton_Clicked(string keyboardValue)
		{
			// Lower-casing lets "SHIFT" or "ALT" from an upper-cased list match the cases below.
			keyboardValue = keyboardValue.ToLower();

			switch(keyboardValue)
			{
				case "shift":

					// Each press moves Normal to Shift to Caps and back to Normal. Shift and Caps
					// both upper-case the list; only the step back to Normal lower-cases it.
					if (keyboardMode == KeyboardMode.Normal)
					{
						keyboardMode = KeyboardMode.Shift;
						keyboardRows = keyboardRows.ConvertAll(x => x.ToUpper());
					}
					else if (keyboardMode == KeyboardMode.Shift)
					{
						keyboardMode = KeyboardMode.Caps;
						keyboardRows = keyboardRows.ConvertAll(x => x.ToUpper());
					}
					else
					{
						keyboardMode = KeyboardMode.Normal;
						keyboardRows = keyboardRows.ConvertAll(x => x.ToLower());
					}
					StateHasChanged();
					break;

				case "?123":
					
					// The first label shows which layout is on screen. "q" or "Q" means letters,
					// so the symbol list is loaded; anything else, such as "1", reloads the
					// lower-case letters. In both cases keyboardMode is left as it was.
					if (keyboardRows[0].ToLower().Equals("q"))
					{
						keyboardRows = new List<string>
						{
							"1", "2", "3", "4", "5", "6", "7", "8", "9", "0", "back",
							"@", "!", "#", "$", "%", "^", "&", "(", ")", "enter",
							"shift", "*", "[", "]", "-", "\\", "<", ">", "{", "}", "shift",
							"?123", ":", "spacebar", "alt", ".", "?123"
						};
					}
					else
					{
						keyboardRows = new List<string>
						{
							"q", "w", "e", "r", "t", "y", "u", "i", "o", "p", "back",
							"a", "s", "d", "f", "g", "h", "j", "k", "l", "enter",
							"shift", "z", "x", "c", "v", "b", "n", "m", "!", "?", "shift",
							"?123", "/", "spacebar", "alt", ".", "?123"
						};
					}
					break;
				case "alt":
					// Maps every label through ReplacePolishChars, so pressing alt twice restores
					// each letter in that table: "a" becomes "ą", then "a" again. Labels outside
					// the table, such as digits, stay unchanged.
					keyboardRows = keyboardRows.ConvertAll(p => ReplacePolishChars(p));
					break;
				case "/":
					// renderKeyboardButtons routes these keys here. They emit their character
					// without the shift reset that keyboardClick performs.
					OnKeyboardButtonClick.InvokeAsync("/");
					break;
				case ".":
					OnKeyboardButtonClick.InvokeAsync(".");
					break;
				case ":":
					OnKeyboardButtonClick.InvokeAsync(":");
					break;
			}
		}

		/// <summary>
		/// Returns the paired character when the whole string matches one side of the table
		/// exactly. Otherwise, including for null or empty input, it returns the input unchanged.
		/// </summary>
		public string ReplacePolishChars(string s)
		{
			try
			{
				if (string.IsNullOrEmpty(s)) { return s; }
				switch (s)
				{
					case "ą":
						return "a";
					case "Ą" :
						return "A";
					case "ć":
						return "c";
					case "Ć":
						return "C";
					case "ę":
						return "e";
					case "Ę":
						return "E";
					case "ł":
						return "l";
					case "Ł":
						return "L";
					case "ń":
						return "n";
					case "Ń":
						return "N";
					case "ó":
						return "o";
					case "Ó":
						return "O";
					case "ś":
						return "s";
					case "Ś":
						return "S";
					case "ź":
						return "x";
					case "Ź":
						return "X";
					case "ż":
						return "z";
					case "Ż":
						return "Z";

					case "a":
						return "ą";
					case "A":
						return "Ą";
					case "c":
						return "ć";
					case "C":
						return "Ć";
					case "e":
						return "ę";
					case "E":
						return "Ę";
					case "l":
						return "ł";
					case "L":
						return "Ł";
					case "n":
						return "ń";
					case "N":
						return "Ń";
					case "o":
						return "ó";
					case "O":
						return "Ó";
					case "s":
						return "ś";
					case "S":
						return "Ś";
					case "x":
						return "ź";
					case "X":
						return "Ź";
					case "z":
						return "ż";
					case "Z":
						return "Ż";

					default: break;
				}
			}
			catch(Exception)
			{ }
			return s;
		}

		private async Task keyboardClick(string value) 
		{
            // The label is sent in its current case, so in Shift or Caps the backspace key sends
            // "BACK". The parent receives the value before the mode changes.
            await OnKeyboardButtonClick.InvokeAsync(value);
            // Only the one-shot Shift mode reverts after a key; Caps stays upper case. The
            // EventCallback created with this component as receiver re-renders it after the
            // handler, which shows the new case.
            if (keyboardMode == KeyboardMode.Shift)
            {
                keyboardMode = KeyboardMode.Normal;
                keyboardRows = keyboardRows.ConvertAll(p => p.ToLower());
            }
        }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "b-piaad8uyza");
			builder.OpenComponent<MudItem>(2);
			builder.AddComponentParameter(3, "Class", "keyboardMainContainer");
			builder.AddAttribute(4, "ChildContent", (RenderFragment)(mainBuilder =>
			{
				mainBuilder.OpenComponent<MudItem>(5);
				mainBuilder.AddComponentParameter(6, "Class", "keyboardRowContainer");
				mainBuilder.AddAttribute(7, "ChildContent", (RenderFragment)renderKeyboardButtons);
				mainBuilder.CloseComponent();
			}));
			builder.CloseComponent();
			builder.CloseElement();
		}

		/// <summary>
		/// Chooses a style and handler for each label. Control keys get icons, modifiers call
		/// onModifyButton_Clicked with the label, and every other label is a character key sent
		/// through keyboardClick.
		/// </summary>
		private void renderKeyboardButtons(RenderTreeBuilder builder)
		{
			foreach (string item in keyboardRows)
			{
				string lowerItem = item.ToLower();

				if (lowerItem == "back")
				{
					renderButton(builder, containerClass, grayButtonClass,
						EventCallback.Factory.Create<MouseEventArgs>(this, () => keyboardClick(item)),
						iconContent(backspaceIcon, null));
				}
				else if (lowerItem == "enter")
				{
					renderButton(builder, containerClass, "keyboardButton buttonEnter",
						EventCallback.Factory.Create<MouseEventArgs>(this, () => keyboardClick(item)),
						iconContent(enterIcon, null));
				}
				else if (lowerItem == "shift")
				{
					RenderFragment shiftContent;
					// Shows the shift state: a plain arrow in Normal, the arrow in Primary colour
					// in Shift, and the caps-lock icon in Primary colour in Caps.
					if (keyboardMode == KeyboardMode.Normal)
					{
						shiftContent = iconContent(shiftIcon, null);
					}
					else if (keyboardMode == KeyboardMode.Shift)
					{
						shiftContent = iconContent(shiftIcon, Color.Primary);
					}
					else
					{
						shiftContent = iconContent(capsLockIcon, Color.Primary);
					}

					renderButton(builder, containerClass, grayButtonClass,
						EventCallback.Factory.Create<MouseEventArgs>(this, () => onModifyButton_Clicked(item)),
						shiftContent);
				}
				else if (lowerItem == "spacebar")
				{
					// The space bar has no content and sends a single space.
					renderButton(builder, containerClass, "whiteKeyboardButtons keyboardButton buttonSpace",
						EventCallback.Factory.Create<MouseEventArgs>(this, () => keyboardClick(" ")),
						null);
				}
				else if (item == "?123" || item == "/" || lowerItem == "alt" || item == "." || item == ":")
				{
					renderButton(builder, containerClass, grayButtonClass,
						EventCallback.Factory.Create<MouseEventArgs>(this, () => onModifyButton_Clicked(item)),
						textContent(item));
				}
				else if (lowerItem == "a" || lowerItem == "ą" || lowerItem == "@")
				{
					renderButton(builder, secondRowContainerClass, whiteButtonClass,
						EventCallback.Factory.Create<MouseEventArgs>(this, () => keyboardClick(item)),
						textContent(item));
				}
				else
				{
					renderButton(builder, containerClass, whiteButtonClass,
						EventCallback.Factory.Create<MouseEventArgs>(this, () => keyboardClick(item)),
						textContent(item));
				}
			}
		}

		/// <summary>
		/// Wraps one button in a MudItem. With null content the button gets no child content.
		/// </summary>
		private static void renderButton(RenderTreeBuilder builder, string itemClass, string buttonClass, EventCallback<MouseEventArgs> onClick, RenderFragment content)
		{
			builder.OpenComponent<MudItem>(0);
			builder.AddComponentParameter(1, "Class", itemClass);
			builder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder =>
			{
				itemBuilder.OpenComponent<MudButton>(3);
				itemBuilder.AddComponentParameter(4, "OnClick", onClick);
				itemBuilder.AddComponentParameter(5, "Class", buttonClass);
				if (content != null)
				{
					itemBuilder.AddAttribute(6, "ChildContent", content);
				}
				itemBuilder.CloseComponent();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// Sets the Color parameter only when a colour is given, leaving MudIcon's own default
		/// otherwise.
		/// </summary>
		private static RenderFragment iconContent(string icon, Color? color) => iconBuilder =>
		{
			iconBuilder.OpenComponent<MudIcon>(0);
			if (color.HasValue)
			{
				iconBuilder.AddComponentParameter(1, "Color", color.Value);
			}
			iconBuilder.AddComponentParameter(2, "Icon", icon);
			iconBuilder.CloseComponent();
		};

		private static RenderFragment textContent(string text) => textBuilder =>
		{
			textBuilder.OpenComponent<MudText>(0);
			textBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(2, text)));
			textBuilder.CloseComponent();
		};

		#endregion
	}
}
