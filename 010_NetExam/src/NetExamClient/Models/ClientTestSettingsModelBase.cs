/*
 * Abstract base that lets each kind of test-settings view model decide whether a given user ticket
 * is assigned.
 */
namespace Dorleria.NetExam.Models
{
    using System;
    using Catel.MVVM;

    public abstract class ClientTestSettingsModelBase : ViewModelBase
    {
        public abstract bool IsTestAssigned(Guid userTicketGuid);
    }
}
