 /*
  * Completion outcomes with codes 48 to 50; an unset value of 0 matches none.
  */
 namespace zaltelin.Payments.PePUDP.Enums
{
    public enum TransactionCompletionStatus
    {
        Accepted = 48,
        Rejected = 49,
        Feedback = 50
    }
}
