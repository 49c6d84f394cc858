/*
 * Payment kinds used by sale document payments. Voucher is obsolete and kept only for backward
 * compatibility.
 */
using System;

namespace Lorvomex.Detal.Common.DAL.DTO;
public enum PaymentType
{
    Card = 1,
    Cash = 2,
    AdditionalPayment = 3,
    [Obsolete("Tylko dla kompatybilności wstecznej")]
    Voucher = 999,
}
