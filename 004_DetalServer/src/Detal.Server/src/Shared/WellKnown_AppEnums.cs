namespace Lorvomex.Detal.Server.Shared.WellKnown
{
    using System.ComponentModel;

        public class AppEnums
        {
            public enum ReturnKind
            {
                Partial,
                Full
            }

            public enum RefundType
            {
                Card = 1,
                Cash = 2
            }

            public enum PaymentOperationType
            {
                Withdrawal = 1,
                Deposit = 2,
                Withdraw = Withdrawal
            }

            public enum PaymentStatus
            {
                Success = 0,
                Error = 1,
                ErrorWithdrawalInMinus = 2,
                ErrorWithdrawalExceededLimit = 3
            }

            public enum PaymentType
            {
                Card = 1,
                Cash = 2,
                AdditionalPayment = 3,
                GiftCard = 4,
                Voucher = AdditionalPayment,
                Additional = AdditionalPayment,
                PaymentCard = Card
            }

            public enum LabelType
            {
                [Description("Podstawowa")]
                Basic = 0,

                [Description("Promocyjna")]
                Sale = 1
            }

            public enum LogInType
            {
                JwtPassword = 0,
                JwtCard = 1,
                Web = 2,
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
