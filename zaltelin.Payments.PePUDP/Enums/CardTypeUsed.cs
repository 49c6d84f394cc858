namespace zaltelin.Payments.PePUDP.Enums
{
    /// <summary>
    /// Ways a card was read, as int codes; the values start at 2 and skip 3 and 4.
    /// </summary>
    public enum CardTypeUsed : int
    {
        CardWithMagneticStripe = 2,
        ProcessorCard = 5,
        ManualInput = 6,
        ContactlessProcessorCard = 7,
        ContactlessMagstripeCard = 8
    }
}
