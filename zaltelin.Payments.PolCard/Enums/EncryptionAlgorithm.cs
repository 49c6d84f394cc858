/*
 * Lists three cipher choices, DES, DES3 and AES, with default numbering.
 */
namespace zaltelin.Payments.PolCard.Enums
{
    public enum EncryptionAlgorithm
    {
        DES,
        DES3,
        AES
    }
}
