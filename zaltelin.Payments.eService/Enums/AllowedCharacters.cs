namespace zaltelin.Payments.eService.Enums
{
    /// <summary>
    /// Each value is the character code of a one-letter type marker, so casting to char gives the
    /// marker.
    /// </summary>
    public enum AllowedCharacters
    {
        /// <summary>
        /// 1 to 20 Alphanumeric chraracters
        /// </summary>
        Default = '1',
        /// <summary>
        /// 0 to 19 digits (0 to 9)
        /// </summary>
        Numeric = 'n',
        /// <summary>
        /// 1 to 58 alphabetic characters (A to Z and space)
        /// </summary>
        Alphanumeric = 'A',
        /// <summary>
        /// 1 to 251 ASCII characters
        /// </summary>
        AnyCharacters = 'S',
    }
}
