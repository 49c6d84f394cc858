using FluentValidation;
using Lorvomex.Detal.Server.Application;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Payments.Commands;
using Lorvomex.Detal.Server.Application.Features.Payments.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Commands;
using Lorvomex.Detal.Server.Application.Features.Workstations.Commands;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorvomex.Detal.Server.Application.Tests;

// Walidatory tak, jak rejestruje je program (AddApplicationLayer).
public class ValidatorTests
{
    private static readonly IServiceProvider Provider = new ServiceCollection().AddApplicationLayer().BuildServiceProvider();

    private static bool IsValid<T>(T request) => Provider.GetServices<IValidator<T>>().All(v => v.Validate(request).IsValid);

    [Fact]
    public void Auth_token_by_password_requires_credentials_and_a_version()
    {
        Assert.True(IsValid(new IssueTokenByPasswordCommand(1, "admin", "secret", "1.2.3.4")));
        Assert.False(IsValid(new IssueTokenByPasswordCommand(1, "admin", "secret", "wersja")));
        Assert.False(IsValid(new IssueTokenByPasswordCommand(1, "", "secret", "1.0")));
    }

    [Fact]
    public void Workstation_needs_a_machine_name()
    {
        Assert.True(IsValid(new SaveWorkstationCommand { MachineName = "KASA-1" }));
        Assert.False(IsValid(new SaveWorkstationCommand { MachineName = "" }));
    }

    [Fact]
    public void Product_id_must_be_positive()
    {
        Assert.True(IsValid(new RetrieveProductByIdQuery(7)));
        Assert.False(IsValid(new RetrieveProductByIdQuery(0)));
    }

    [Fact]
    public void Contractor_lookups_check_nip_and_pesel_checksums()
    {
        Assert.True(IsValid(new RetrieveContractorsFromLorvomexByNipQuery("1234563218")));
        Assert.False(IsValid(new RetrieveContractorsFromLorvomexByNipQuery("1234563219")));
        Assert.False(IsValid(new RetrieveContractorsFromLorvomexByNipQuery("12345A3218")));
        Assert.True(IsValid(new RetrieveContractorsFromLorvomexByPeselQuery("44051401359")));
        Assert.False(IsValid(new RetrieveContractorsFromLorvomexByPeselQuery("44051401358")));
    }

    private static IssueReceiptCommand Receipt(decimal paid) => new()
    {
        Guid = Guid.NewGuid(),
        IssueDateUtc = DateTime.UtcNow,
        FiscalNumber = 1,
        Buyer = new IssueReceiptCommand.Contractor { Nip = "1234563218" },
        ValueNet = 10m, ValueVat = 2.3m, ValueGross = 12.3m,
        Positions = new[] { new IssueReceiptCommand.Position { Guid = Guid.NewGuid(), No = 1, ProductId = 3, VatRateId = 1, UserQuantity = 1, UserUnit = "szt.", PriceGross = 12.3m, ValueNet = 10m, ValueVat = 2.3m, ValueGross = 12.3m } },
        Payments = new[] { new IssueReceiptCommand.Payment { PaymentType = AppEnums.PaymentType.Cash, PaymentValue = paid } },
    };

    [Fact]
    public void Receipt_totals_must_match_positions_and_payments()
    {
        Assert.True(IsValid(Receipt(12.3m)));
        Assert.False(IsValid(Receipt(12m)));
    }

    [Fact]
    public void Payments_refuse_zero_withdrawal_and_dates_outside_sql_range()
    {
        Assert.True(IsValid(new PublishWithdrawalCommand { Value = 50m, PaymentType = AppEnums.PaymentType.Cash }));
        Assert.False(IsValid(new PublishWithdrawalCommand { Value = 0m, PaymentType = AppEnums.PaymentType.Cash }));
        Assert.False(IsValid(new RetrievePaymentsByDateQuery(DateTime.MinValue)));
    }

    [Fact]
    public void Warehouse_document_needs_positions_and_a_buyer()
    {
        var position = new IssueWarehouseDocumentCommand.Position { Guid = Guid.NewGuid(), No = 1, ProductId = 4, UserQuantity = 2, UserUnit = "kg" };
        var document = new IssueWarehouseDocumentCommand { Guid = Guid.NewGuid(), IssueDateUtc = DateTime.UtcNow, Buyer = new() { Id = 9 }, Positions = new[] { position } };
        Assert.True(IsValid(document));
        document.Positions = Array.Empty<IssueWarehouseDocumentCommand.Position>();
        Assert.False(IsValid(document));
    }
}
