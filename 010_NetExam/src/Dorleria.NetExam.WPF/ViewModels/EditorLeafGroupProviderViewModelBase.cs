using Catel.Collections;
using Catel.Data;
using Catel.MVVM;
using NetExam.DataAccess.DB;
using NetExam.DataAccess.DB.Data;
using RalveVex.SharedDTO;

namespace Dorleria.NetExam.ViewModels
{
    public class EditorLeafGroupProviderViewModelBase : ViewModelBase
    {
        protected EditorLeafGroupProviderViewModelBase()
        {
        }

        #region Properties
        public static readonly PropertyData LeafGroupCollectionProperty =
            RegisterProperty(nameof(LeafGroupCollection), typeof (FastObservableCollection<LeafGroup>),
                () => new FastObservableCollection<LeafGroup>(), true, true, true);
        public FastObservableCollection<LeafGroup> LeafGroupCollection
        {
            get { return GetValue<FastObservableCollection<LeafGroup>>(LeafGroupCollectionProperty); }
            set { SetValue(LeafGroupCollectionProperty, value); }
        }

        public static readonly PropertyData UserTicketCollectionProperty = RegisterProperty(nameof(UserTicketCollection), typeof(FastObservableCollection<WeltetorUserTicket>),
            () => new FastObservableCollection<WeltetorUserTicket>(), true, true, true);
        public FastObservableCollection<WeltetorUserTicket> UserTicketCollection
        {
            get { return GetValue<FastObservableCollection<WeltetorUserTicket>>(UserTicketCollectionProperty); }
            set { SetValue(UserTicketCollectionProperty, value); }
        }

        public static readonly PropertyData OutdatedTicketCollectionProperty = RegisterProperty(nameof(OutdatedTicketCollection), typeof(FastObservableCollection<WeltetorUserTicket>),
            () => new FastObservableCollection<WeltetorUserTicket>(), true, true, true);
        public FastObservableCollection<WeltetorUserTicket> OutdatedTicketCollection
        {
            get { return GetValue<FastObservableCollection<WeltetorUserTicket>>(OutdatedTicketCollectionProperty); }
            set { SetValue(OutdatedTicketCollectionProperty, value); }
        }
        #endregion
    }
}
