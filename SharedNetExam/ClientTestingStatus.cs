namespace SharedNetExam.WCF
{
    /// <summary>Where a client PC is in its exam, as it reports it.</summary>
    public enum ClientTestingStatus
    {
        None,
        WaitIsItYou,
        ViewInfo,
        ProcessingTicket,
        ProcessingTicketBonus,
        TryMore,
        Success,
        Fail,
        ViewErrors
    }
}
