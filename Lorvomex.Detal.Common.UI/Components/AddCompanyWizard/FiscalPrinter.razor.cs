/*
 * Collects the fiscal printer connection settings for a company wizard step: protocol, page
 * coding, printer IP, local network interface and port. Each value is written straight into the
 * shared CompanyWizardModel. On initialization it sends three MediatR queries to load the option
 * lists, and each query falls back to an empty list when it fails. It also pre-selects values
 * where the lists allow. The render tree is built by hand and binds each MudBlazor field to the
 * model through ValueChanged callbacks, showing the error strings the component holds. Validate,
 * exposed through ICompanyWizardStep, fills those error strings and forces a re-render so the
 * fields display them.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Features.Settings.Commands;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard
{
    public class FiscalPrinter : ComponentBase, ICompanyWizardStep
    {
        /// <summary>
        /// The step reads and writes its values directly on this model, so values already on it
        /// when the step opens are shown and kept. The exceptions are the local IP and page coding,
        /// which initialization overwrites when exactly one option exists.
        /// </summary>
        [Parameter]
        public required CompanyWizardModel WizardModel { get; set; }
        [Inject]
        IReceiptQueueService ReceiptQueue { get; set; }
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

        public int Columns => 1;
        /// <summary>
        /// Each error string is null when its field is valid. Validate sets them and
        /// BuildRenderTree reads them for the Error and ErrorText parameters of the matching field.
        /// </summary>
        public string ProtocolError { get; set; }
        public string PrinterPageCodingError { get; set; }
        public string PrinterIpError { get; set; }
        public string PrinterPortError { get; set; }
        public string LocalIpError { get; set; }
        /// <summary>
        /// These option lists stay null until OnInitializedAsync assigns them, which is why the
        /// render code guards every loop with Enumerable.Empty.
        /// </summary>
        public List<RetrieveLocalInterfacesQueryResponse> LocalIpAddresses { get; set; }
        public List<RetrievePageCodingQueryResponse>? PageCodings { get; set; }
        public List<RetrieveFiscalProtocolsQueryResponse>? Protocols { get; set; }

        protected override async Task OnInitializedAsync()
        {
            Protocols = await getProtocols();
            // Keeps a protocol already on the model, otherwise takes the first loaded one. With an
            // empty list FirstOrDefault gives null, which Validate then reports as a missing
            // protocol.
            WizardModel.Protocol = WizardModel.Protocol ?? Protocols.FirstOrDefault();
            LocalIpAddresses = await getLocalIPAddresses();
            // Auto-selection happens only for exactly one interface. With two or more the user
            // must choose, and with none the model keeps whatever value it already had.
            if (LocalIpAddresses.Count == 1)
            {
                WizardModel.LocalIpAddress = LocalIpAddresses.FirstOrDefault();
            }
            PageCodings = await getCodingPages();
            // Same rule as the local interfaces: a single page coding is chosen automatically, and
            // any other count leaves the model's value as it was.
            if (PageCodings.Count == 1)
            {
                WizardModel.PageCoding = PageCodings.FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the query data on success and a new empty list on failure, so the failure path
        /// never yields null and the Count check in OnInitializedAsync can run. The two helpers
        /// below follow the same pattern for interfaces and protocols.
        /// </summary>
        private async Task<List<RetrievePageCodingQueryResponse>?> getCodingPages()
        {
            var result = await Mediator.Send(new RetrievePageCodingQuery());
            if (result.IsSuccess)
            {
                return result.Data;
            }
            return new List<RetrievePageCodingQueryResponse>();
        }

        private async Task<List<RetrieveLocalInterfacesQueryResponse>> getLocalIPAddresses()
        {
            var result = await Mediator.Send(new RetrieveLocalInterfacesQuery());
            if (result.IsSuccess)
            {
                return result.Data;
            }
            return new List<RetrieveLocalInterfacesQueryResponse>();
        }


        private async Task<List<RetrieveFiscalProtocolsQueryResponse>?> getProtocols()
        {
            var result = await Mediator.Send(new RetrieveFiscalProtocolsQuery());
            if (result.IsSuccess)
            {
                return result.Data;
            }
            return new List<RetrieveFiscalProtocolsQueryResponse>();
        }

        /// <summary>
        /// Recomputes all five error strings on every call, so errors from an earlier attempt are
        /// cleared once fixed. If any required value is missing it returns false before the IP
        /// format check. For example, port 0 with everything else filled sets only PrinterPortError
        /// and returns false.
        /// </summary>
        public async Task<bool> Validate()
        {
            try
            {
                ProtocolError = WizardModel.Protocol is null ? "Protokół nie może być pusty" : null;
                PrinterIpError = String.IsNullOrEmpty(WizardModel.FiscalPrinterIP) ? "Adres nie może być pusty" : null;
                PrinterPortError = WizardModel.FiscalPrinterPort <= 0 ? "Port musi być większy od zera" : null;
                PrinterPageCodingError = WizardModel.PageCoding is null ? "Kodowanie nie może być puste" : null;
                LocalIpError = WizardModel.LocalIpAddress is null ? "Lokalny adres IP nie może być pusty" : null;
                if (!string.IsNullOrEmpty(ProtocolError) ||
                    !string.IsNullOrEmpty(LocalIpError) ||
                    !string.IsNullOrEmpty(PrinterIpError) ||
                    !string.IsNullOrEmpty(PrinterPortError) ||
                    !string.IsNullOrEmpty(PrinterPageCodingError))
                {
                    return false;
                }

                // Awaits a one-millisecond delay, so the IP format check and the rest of the
                // method run as a continuation after the task has been handed back to the caller.
                await Task.Delay(1);
                // The parsed address is discarded; only the success of parsing matters.
                // IPAddress.TryParse also accepts IPv6 text and short IPv4 forms. With all fields
                // filled and FiscalPrinterIP set to "abc", parsing fails and the invalid-address
                // message is shown.
                if (IPAddress.TryParse(WizardModel.FiscalPrinterIP, out var _))
                {
                    PrinterIpError = null;
                    return true;
                }

                PrinterIpError = "Adres nie jest prawidłowym adresem IP!";
                return false;
            }
            finally
            {
                // Placed in finally so the component re-renders on every return path, including
                // the early false, which makes the fields pick up the new error strings.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Sequence numbers are literal constants that rise in code order, which Blazor's diffing
        /// relies on. Inside the loops each item reuses the same numbers on every iteration. A new
        /// field needs its own numbers placed in order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Podaj dane drukarki fiskalnej</h3>\r\n");

            builder.OpenComponent<MudSelect<RetrieveFiscalProtocolsQueryResponse>>(1);
            builder.AddComponentParameter(2, "FullWidth", false);
            builder.AddComponentParameter(3, "Label", "Protokół");
            builder.AddComponentParameter(4, "TransformOrigin", Origin.TopCenter);
            builder.AddComponentParameter(5, "AnchorOrigin", Origin.BottomCenter);
            builder.AddComponentParameter(6, "Class", "formField");
            builder.AddComponentParameter(7, "AdornmentIcon", CustomIcons.ChevronDown);
            builder.AddComponentParameter(8, "Underline", false);
            builder.AddComponentParameter(9, "Variant", Variant.Text);
            // The error flag is derived from the text, so clearing the string also removes the red
            // state on the next render.
            builder.AddComponentParameter(10, "Error", !string.IsNullOrEmpty(ProtocolError));
            builder.AddComponentParameter(11, "ErrorText", ProtocolError);
            builder.AddComponentParameter(12, "Value", WizardModel.Protocol);
            // The callback only writes the model and does not re-run validation, so an error
            // message stays visible until Validate is called again.
            builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<RetrieveFiscalProtocolsQueryResponse>(this, value => WizardModel.Protocol = value));
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(listBuilder =>
            {
                // The first render can happen while OnInitializedAsync is still awaiting a query,
                // when Protocols is still null; the fallback renders an empty list instead.
                foreach (var item in Protocols ?? Enumerable.Empty<RetrieveFiscalProtocolsQueryResponse>())
                {
                    listBuilder.OpenComponent<MudSelectItem<RetrieveFiscalProtocolsQueryResponse>>(15);
                    // The response object itself is the item value, so matching the selected Value
                    // to an item depends on how that type compares for equality.
                    listBuilder.AddComponentParameter(16, "Value", item);
                    listBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.AddContent(18, item.FriendlyName);
                    }));
                    listBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(19, "\r\n");

            builder.OpenComponent<MudSelect<RetrievePageCodingQueryResponse>>(20);
            builder.AddComponentParameter(21, "FullWidth", false);
            builder.AddComponentParameter(22, "Label", "Kodowanie drukarki");
            builder.AddComponentParameter(23, "TransformOrigin", Origin.TopCenter);
            builder.AddComponentParameter(24, "AnchorOrigin", Origin.BottomCenter);
            builder.AddComponentParameter(25, "Class", "formField");
            builder.AddComponentParameter(26, "AdornmentIcon", CustomIcons.ChevronDown);
            builder.AddComponentParameter(27, "Underline", false);
            builder.AddComponentParameter(28, "Variant", Variant.Text);
            builder.AddComponentParameter(29, "Error", !string.IsNullOrEmpty(PrinterPageCodingError));
            builder.AddComponentParameter(30, "ErrorText", PrinterPageCodingError);
            builder.AddComponentParameter(31, "Value", WizardModel.PageCoding);
            builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<RetrievePageCodingQueryResponse>(this, value => WizardModel.PageCoding = value));
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(listBuilder =>
            {
                foreach (var item in PageCodings ?? Enumerable.Empty<RetrievePageCodingQueryResponse>())
                {
                    listBuilder.OpenComponent<MudSelectItem<RetrievePageCodingQueryResponse>>(34);
                    listBuilder.AddComponentParameter(35, "Value", item);
                    listBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        // CodingName is turned into text with ToString, so the label is whatever
                        // that member's string form is.
                        itemBuilder.AddContent(37, item.CodingName.ToString());
                    }));
                    listBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(38, "\r\n");

            builder.OpenComponent<MudTextField<string>>(39);
            builder.AddComponentParameter(40, "Label", "Adres IP drukarki");
            builder.AddComponentParameter(41, "Class", "formField");
            builder.AddComponentParameter(42, "Underline", false);
            builder.AddComponentParameter(43, "Placeholder", " ");
            builder.AddComponentParameter(44, "Error", !string.IsNullOrEmpty(PrinterIpError));
            builder.AddComponentParameter(45, "ErrorText", PrinterIpError);
            builder.AddComponentParameter(46, "Value", WizardModel.FiscalPrinterIP);
            builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<string>(this, value => WizardModel.FiscalPrinterIP = value));
            builder.CloseComponent();
            builder.AddMarkupContent(48, "\r\n");

            builder.OpenComponent<MudSelect<RetrieveLocalInterfacesQueryResponse>>(49);
            builder.AddComponentParameter(50, "FullWidth", false);
            builder.AddComponentParameter(51, "Label", "Lokalny adres IP");
            builder.AddComponentParameter(52, "TransformOrigin", Origin.TopCenter);
            builder.AddComponentParameter(53, "AnchorOrigin", Origin.BottomCenter);
            builder.AddComponentParameter(54, "Class", "formField");
            builder.AddComponentParameter(55, "AdornmentIcon", CustomIcons.ChevronDown);
            builder.AddComponentParameter(56, "Underline", false);
            builder.AddComponentParameter(57, "Variant", Variant.Text);
            builder.AddComponentParameter(58, "Error", !string.IsNullOrEmpty(LocalIpError));
            builder.AddComponentParameter(59, "ErrorText", LocalIpError);
            builder.AddComponentParameter(60, "Value", WizardModel.LocalIpAddress);
            // Selecting an item stores the whole interface response on the model, not just its
            // address text.
            builder.AddComponentParameter(61, "ValueChanged", EventCallback.Factory.Create<RetrieveLocalInterfacesQueryResponse>(this, value => WizardModel.LocalIpAddress = value));
            builder.AddAttribute(62, "ChildContent", (RenderFragment)(listBuilder =>
            {
                foreach (var item in LocalIpAddresses ?? Enumerable.Empty<RetrieveLocalInterfacesQueryResponse>())
                {
                    listBuilder.OpenComponent<MudSelectItem<RetrieveLocalInterfacesQueryResponse>>(63);
                    listBuilder.AddComponentParameter(64, "Value", item);
                    listBuilder.AddAttribute(65, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.AddContent(66, item.IPAddress.ToString());
                        itemBuilder.AddContent(67, " (");
                        itemBuilder.AddContent(68, item.InterfaceName);
                        itemBuilder.AddContent(69, ")");
                    }));
                    listBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(70, "\r\n");

            // The port is an int field, so the model always holds a number; Validate rejects only
            // values of zero or below.
            builder.OpenComponent<MudNumericField<int>>(71);
            builder.AddComponentParameter(72, "Class", "formField");
            builder.AddComponentParameter(73, "Label", "Port drukarki");
            builder.AddComponentParameter(74, "Error", !string.IsNullOrEmpty(PrinterPortError));
            builder.AddComponentParameter(75, "ErrorText", PrinterPortError);
            builder.AddComponentParameter(76, "Pattern", "[0-9]");
            builder.AddComponentParameter(77, "HideSpinButtons", true);
            builder.AddComponentParameter(78, "Underline", false);
            // Immediate pushes the value through ValueChanged as the user types rather than on
            // blur. HideSpinButtons removes the increment arrows, and Pattern limits input to
            // digits.
            builder.AddComponentParameter(79, "Immediate", true);
            builder.AddComponentParameter(80, "Value", WizardModel.FiscalPrinterPort);
            builder.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<int>(this, value => WizardModel.FiscalPrinterPort = value));
            builder.CloseComponent();
        }
    }
}
