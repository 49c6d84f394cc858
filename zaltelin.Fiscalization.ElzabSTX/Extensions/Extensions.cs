/*
 * Converts values into the text the printer protocol expects: decimals become strings with a dot
 * separator, payment methods become numeric payment codes, and enum values become their
 * Description attribute text, which the parsers and error model use as error messages.
 */
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Fiscalization.ElzabSTX.Enums;
using System;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

namespace zaltelin.Fiscalization.ElzabSTX.Extensions
{
    public static class Extensions
    {
        #region Decimal
        /// <summary>
        /// Change a decimal text format if is doesn`t contains decimal point 
        /// </summary>
        public static string ToDecimalString(this decimal value)
        {
            // Any fractional part takes this branch, negatives included: -1.5 minus its floor of
            // -2 gives 0.5. The "#.##" format rounds to at most two places, so 12.345 becomes
            // "12.35", and the comma swap covers cultures that use a decimal comma.
            if (value - Math.Floor(value) > 0)
            {
                return value.ToString("#.##").Replace(',', '.');
            }
            // Whole values print without a fraction, so 12.00 becomes "12"; values outside the int
            // range make Convert.ToInt32 throw OverflowException.
            return Convert.ToInt32(value).ToString();
        }
        #endregion

        #region Payment

        public static string ToElzabPaymentType(this PaymentMethod paymentMethod)
        {
            switch (paymentMethod)
            {
                case PaymentMethod.Cash:
                    return "1";
                case PaymentMethod.Card:
                    return "2";
                case PaymentMethod.BankTransfer:
                    return "4";
                case PaymentMethod.Cheque:
                    return "5";
                case PaymentMethod.Demand:
                    return "6";
                case PaymentMethod.ExternalSettlement:
                    return "7";
                case PaymentMethod.EWalletTransfer:
                    return "8";
                case PaymentMethod.Voucher:
                    return "10";
                default:
                    throw new NotSupportedException();
            }
        }

        #endregion

        #region Enums extensions

        /// <summary>
        /// Return the description of an enum value
        /// </summary>

        public static string GetDescription(this Enum value)
        {
            var attribute = value.GetAttribute<DescriptionAttribute>();
            // Returns an empty string, not null, when the value has no Description attribute or no
            // matching field.
            return attribute?.Description ?? string.Empty;
        }

        public static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            // ToString gives the member name, but an undefined numeric value prints as digits and
            // has no field, so default (null) is returned.
            var type = value?.GetType()?.GetField(value.ToString());
            if (type == null) return default;
            // GetCustomAttributes also returns subclasses of T, so comparing TypeId, which
            // defaults to the attribute's runtime type, keeps only attributes that are exactly T.
            return Attribute.GetCustomAttributes(type, typeof(T))
                .FirstOrDefault(x => (x.TypeId as Type).Equals(typeof(T))) as T;
        }
        #endregion



    }
}
