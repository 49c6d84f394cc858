/*
 * Holds fixed Guid identifiers. Each is a static readonly field because a Guid can't be const, so
 * the value is read at run time rather than inlined. The same names in ClassificationDimension and
 * Dictionary carry different Guids, so the class name decides which value is meant.
 */
namespace Lorvomex.Detal.Server.Shared.WellKnown
{
    using System;

        public static class Dimension
        {
            public static readonly Guid PRODUCT_GROUP = new Guid("5923FB7C-5215-4A5F-933C-B943C9B8F052");
            public static readonly Guid PRODUCT_QUICK_SALE_ORDER = new Guid("96FB2C16-3699-4A0E-9463-C6F15F5D9D0B");
            public static readonly Guid PRODUCT_FOR_ADULTS_ONLY = new Guid("F5732D99-EFC4-45E3-B04E-1DBC42F95A69");
            public static readonly Guid CONTRACTOR_CARD_NUMBER = new Guid("F06BAD0D-6C07-436A-B79A-E50F2E09578B");
            public static readonly Guid SALE_DOCUMENT_NUMBER = new Guid("0E1FA87E-BCC8-424B-B63F-F179F61CE49A");
            public static readonly Guid CORRECTION_REASON = new Guid("5077120F-52C0-4809-B9AB-B746D5967262");
        }
}
