/*
 * Converts values between the shared fiscalization models and the printer protocol. Decimals
 * become protocol number strings, and payment methods become numeric payment codes. A
 * SendMessageStatus becomes a FiscalizationResult whose error text comes from an enum Description
 * attribute, read through reflection by GetDescription and GetAttribute.
 */
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Fiscalization.NovitusOnline.Enums;
using zaltelin.Fiscalization.NovitusOnline.Models;
using System;
using System.Linq;
using System.Reflection;

namespace zaltelin.Fiscalization.NovitusOnline.Extensions;

public static class Extensions
{
    public static string ToDecimalString(this decimal value)
    {
        // Fractional values keep up to two decimals with a dot as separator, so 12.5 gives "12.5"
        // and 3.456 gives "3.46". Whole values go through Convert.ToInt32, so 7.00 gives "7".
        return value - Math.Floor(value) > 0
            ? value.ToString("0.##").Replace(',', '.')
            : Convert.ToInt32(value).ToString();
    }

    public static int ToNovitusPaymentType(this PaymentMethod paymentMethod)
    {
        // The codes do not follow enum order: Credit maps to 4 and Demand to 5. Any value not
        // listed throws NotSupportedException.
        return paymentMethod switch
        {
            PaymentMethod.Cash => 0,
            PaymentMethod.Card => 1,
            PaymentMethod.Coupon => 2,
            PaymentMethod.Voucher => 3,
            PaymentMethod.Demand => 5,
            PaymentMethod.Credit => 4,
            PaymentMethod.Barter => 10,
            PaymentMethod.Other => 8,
            _ => throw new NotSupportedException(),
        };
    }

    public static FiscalizationResult<T> ToFiscalizationResult<T>(this SendMessageStatus status, T obj)
    {
        // An error is attached only when IsSuccess is false, and it is built from ErrorCode. The
        // raw printer message is kept in both cases.
        return new FiscalizationResult<T>(
            status.RawMessage,
            obj,
            status.IsSuccess ? null : new FiscalizationError(status.ErrorCode)
        );
    }
    public static FiscalizationResult ToFiscalizationResult(this SendMessageStatus status)
    {
        return new FiscalizationResult(
            status.RawMessage,
            status.IsSuccess ? null : new FiscalizationError(status.ErrorCode)
        );
    }

    public static string GetDescription(this Enum value) =>
        value?.GetAttribute<System.ComponentModel.DescriptionAttribute>()?.Description ?? string.Empty;

    public static T GetAttribute<T>(this Enum value) where T : Attribute
    {
        var type = value?.GetType();
        // value.ToString() gives the member name. A value with no matching named field, such as an
        // undefined number, gets a null memberInfo and so a null result. A null value
        // short-circuits to null here as well.
        var memberInfo = type?.GetField(value.ToString());
        if (memberInfo == null)
        {
            return null;
        }

        // The TypeId check keeps only attributes whose type is exactly T. This drops subclasses of
        // T, which GetCustomAttributes also returns.
        return Attribute.GetCustomAttributes(memberInfo, typeof(T))
            .FirstOrDefault(x => (x.TypeId as Type).Equals(typeof(T))) as T;
    }
}
