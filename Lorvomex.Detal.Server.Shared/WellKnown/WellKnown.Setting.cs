/*
 * Holds fixed Guid keys for settings, one static readonly field per setting, read at run time
 * rather than inlined like a const. The fields are independent of one another. Nothing here ties a
 * key to a value type or a default.
 */
namespace Lorvomex.Detal.Server.Shared.WellKnown
{
    using System;

        public static class Setting
        {
            public static readonly Guid CLIENT_NUMBER = new Guid("8C783C9D-1422-486E-B028-21172E2CD610");
            public static readonly Guid ACCOUNT_MANAGER_NAME = new Guid("CC064F9E-D7A0-4027-B52D-4866A8915E0F");
            public static readonly Guid ACCOUNT_MANAGER_PHONE = new Guid("6F61BDCC-4E3D-47E3-9BEB-6CA824C52EA6");
            public static readonly Guid ACCOUNT_MANAGER_EMAIL = new Guid("E4F30A9E-2A4D-4E0E-8B82-E00C5B35C0F4");
            public static readonly Guid SALE_PRICE = new Guid("53833A0D-4E2C-408A-8B74-44911F8A2FA1");
            public static readonly Guid ADDITIONAL_PAYMENT_METHOD_ENABLE = new Guid("B6D5DF1F-8E96-441F-AB89-81B50D7792A7");
            public static readonly Guid GIFT_CARD_ENABLE = new Guid("DF50D275-8623-4018-8E75-76FBA3D7EFDC");

            /// <summary>
            /// Obsolete is set without the error flag, so any use still compiles and runs but
            /// raises a compiler warning. The Guid itself is unchanged and still works as a key.
            /// </summary>
            [Obsolete("From version 240.12.0 there could be more than one additional payment methods. Therefore additional payment method name was moved to new table.")]
            public static readonly Guid ADDITIONAL_PAYMENT_METHOD_NAME = new Guid("028DCA1B-8223-41BE-B586-61493586DE40");
            public static readonly Guid REQUIRE_VERIFICATION_BEFORE_OPEN_DRAWER = new Guid("F31F981A-4ECD-47B0-A317-D5084C52ABDF");
            public static readonly Guid INCLUDE_CONTRACTOR_DISCOUNT_PERCENTAGE = new Guid("025B8520-F296-4EAE-B2DB-0CEAB81EBB55");
            public static readonly Guid INFORM_ABOUT_OUT_OF_STOCK_PTODUCT = new Guid("3E273D95-7BEC-4DE0-B221-417B812B995C");
            public static readonly Guid INFORM_ABOUT_MISSING_CLIENT_CARD_BEFORE_PAYMENT = new Guid("7BEC3DA2-2734-4936-A1FE-0448DCBD5E47");
            public static readonly Guid ALLOW_ISSUING_WAREHOUSE_DOCUMENT_WITHOUT_SALE_DOCUMENT = new Guid("27AA36BC-AAD2-4C7B-9E3C-2EACBB7E8739");
        }
}
