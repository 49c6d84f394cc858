/*
 * Lists units of measure, both imperial and metric, with Other as the catch-all last member and
 * Case as the default zero value.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenUnitOfMeasureType
{
    Case,
    Foot,
    UKGallon,
    USGallon,
    Gram,
    Inch,
    Kilogram,
    Pound,
    Meter,
    Centimetre,
    Litre,
    Centilitre,
    Ounce,
    Quart,
    Pint,
    Mile,
    Kilometre,
    Yard,
    Other
}
