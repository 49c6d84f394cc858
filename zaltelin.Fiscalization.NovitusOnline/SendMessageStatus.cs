/*
 * Records whether a printer exchange succeeded, along with its raw reply and an error code. The
 * error code stays 0 when the two-argument constructor is used.
 */
namespace zaltelin.Fiscalization.NovitusOnline
{
    public class SendMessageStatus
    {
        public SendMessageStatus(bool isSuccess, string rawMessage)
        {
            IsSuccess = isSuccess;
            RawMessage = rawMessage;
        }

        public SendMessageStatus(bool isSuccess, string rawMessage, int errorCode) : this(isSuccess, rawMessage)
        {
            ErrorCode = errorCode;
        }

        public bool IsSuccess { get; set; }

        public string RawMessage { get; set; }

        public int ErrorCode { get; set; }
    }
}
