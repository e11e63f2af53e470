namespace NpsEmailingCommons
{
    /// <summary>
    /// Outcome of sending an e-mail.
    /// </summary>
    public enum EmailingStatusCodes
    {
        Success,
        SendMailNullMessage,
        SendMailNotPossible
    }
}
