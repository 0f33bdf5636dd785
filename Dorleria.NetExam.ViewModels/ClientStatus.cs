namespace Dorleria.NetExam.ViewModels
{
    /// <summary>The state of a client PC as the instructor sees it.</summary>
    public enum ClientStatus { Off, RecoveryConnection, Ready, WaitIsItYou, ViewInfo, ProcessingTicket, ProcessingTicketBonus, Success, Fail }
}
