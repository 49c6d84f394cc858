/*
 * Holds fixed Guid identifiers under ClassificationDimension. Five names repeat names in
 * Dimension, but every value differs, and SALE_DOCUMENT_CONTRACTOR_CARD_NUMBER appears only here,
 * so using the wrong class yields a different Guid.
 */
namespace Lorvomex.Detal.Server.Shared.WellKnown
{
    using System;

        public static class ClassificationDimension
        {
            public static readonly Guid PRODUCT_GROUP = new Guid("EE3963FD-C5A1-4E34-8E19-54C584A40134");
            public static readonly Guid PRODUCT_QUICK_SALE_ORDER = new Guid("0EC322C8-640A-423F-B05A-694D943CA5D3");
            public static readonly Guid PRODUCT_FOR_ADULTS_ONLY = new Guid("B2FD6236-ACD5-4D2D-B885-BCAD415297EE");
            public static readonly Guid CONTRACTOR_CARD_NUMBER = new Guid("D4137243-8A10-4D37-B1C7-1E5B6A40375B");
            public static readonly Guid SALE_DOCUMENT_NUMBER = new Guid("65766DF2-E727-466B-8A24-FEB3678A276F");
            public static readonly Guid SALE_DOCUMENT_CONTRACTOR_CARD_NUMBER = new Guid("77870F33-F6C0-4903-9D06-88785AF07596");
        }
}
