/*
 * Groups enums in which alias members reuse the value of a primary member, so both names compare
 * equal, parse from text and convert to the same number. Enum.ToString on a value with aliases may
 * return any of its names, and a switch can't list two aliased names as separate case labels.
 */
namespace Lorvomex.Detal.Server.Shared.WellKnown
{
    using System.ComponentModel;

        public class AppEnums
        {
            public enum ReturnKind
            {
                Partial,
                Full,
                PartialReturn = Partial,
                FullReturn = Full
            }

            /// <summary>
            /// Values start at 1, so default(RefundType) is 0, which matches no name.
            /// </summary>
            public enum RefundType
            {
                Card = 1,
                Cash = 2,
                CardRefund = Card,
                CreditCard = Card,
                Withdrawal = Cash
            }

            public enum PaymentOperationType
            {
                Withdrawal = 1,
                Deposit = 2,
                Withdraw = Withdrawal
            }

            /// <summary>
            /// Success is 0, so an unassigned PaymentStatus reads as Success. Every alias maps onto
            /// one of the four base values.
            /// </summary>
            public enum PaymentStatus
            {
                Success = 0,
                Error = 1,
                ErrorWithdrawalInMinus = 2,
                ErrorWithdrawalExceededLimit = 3,
                Ok = Success,
                Issued = Success,
                InsufficientFunds = ErrorWithdrawalInMinus,
                CritInMinus = ErrorWithdrawalInMinus,
                IssuedInMinus = ErrorWithdrawalInMinus,
                CreditLimitExceeded = ErrorWithdrawalExceededLimit,
                CritLimitExc = ErrorWithdrawalExceededLimit,
                IssuedExceededLimit = ErrorWithdrawalExceededLimit
            }

            /// <summary>
            /// Deposit and Gift equal GiftCard, 4. Voucher, Other and the remaining Additional
            /// names all equal 3.
            /// </summary>
            public enum PaymentType
            {
                Card = 1,
                Cash = 2,
                AdditionalPayment = 3,
                GiftCard = 4,
                Voucher = AdditionalPayment,
                Additional = AdditionalPayment,
                PaymentCard = Card,
                Deposit = GiftCard,
                Gift = GiftCard,
                AdditionalMethod = AdditionalPayment,
                AdditionalPaymentMethod = AdditionalPayment,
                Other = AdditionalPayment
            }

            /// <summary>
            /// Reflection reads Description per named field, so only Basic and Sale carry text.
            /// Promotional shares value 1 but has no attribute of its own.
            /// </summary>
            public enum LabelType
            {
                [Description("Podstawowa")]
                Basic = 0,

                [Description("Promocyjna")]
                Sale = 1,
                Promotional = Sale
            }

            public enum LogInType
            {
                JwtPassword = 0,
                JwtCard = 1,
                Web = 2,
                Remote = JwtPassword,
                RemoteCard = JwtCard,
                Login = JwtPassword,
                Bearer = JwtCard,
                Cookie = Web,
            }

            public enum EANCodeType
            {
                Default = 0,
                GS1Price = 1,
                GS1Weight = 2,

                PRICE = GS1Price,
                WEIGHT = GS1Weight,
                EAN = Default,
                Unknown = Default
            }
        }
}
