/*
 * Numeric completion codes for a terminal job; Successful is an alias of CompletedCorectly, so
 * both names mean 0.
 */
namespace zaltelin.Payments.eService.Enums
{
    public enum CompletionStatus
    {
        CompletedCorectly = 0,
        Successful = CompletedCorectly,
        GenericError = 1,
        UnknownCode = 2,
        WrongFunctionArguments = 3,
        WrongOrderOfCalls = 7,
        RequestedDataNotAvailable = 8,
        NotEnoughMemory = 9,
        WrongTerminalStatus = 99999
    }
}
