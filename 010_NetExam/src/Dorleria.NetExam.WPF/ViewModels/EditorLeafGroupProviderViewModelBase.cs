/*
 * Base view model that holds the collections an editor binds to: leaf groups (topics), user
 * tickets and outdated tickets. It adds no behaviour. Only derived types can create it, and they
 * fill or replace these collections, as DefaultLeafGroupProviderViewModel does in its constructor.
 */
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
        /// <summary>
        /// The factory lambda, rather than a single shared default object, gives each instance its
        /// own empty collection. The public setters still let a derived type swap in a collection
        /// held by another model.
        /// </summary>
        public static readonly PropertyData LeafGroupCollectionProperty =
            RegisterProperty(nameof(LeafGroupCollection), typeof (FastObservableCollection<LeafGroup>),
                () => new FastObservableCollection<LeafGroup>(), true, true, true);
        public FastObservableCollection<LeafGroup> LeafGroupCollection
        {
            get { return GetValue<FastObservableCollection<LeafGroup>>(LeafGroupCollectionProperty); }
            set { SetValue(LeafGroupCollectionProperty, value); }
        }

        public static readonly PropertyData UserTicketCollectionProperty = RegisterProperty(nameof(UserTicketCollection), typeof(FastObservableCollection<GimsUserTicket>),
            () => new FastObservableCollection<GimsUserTicket>(), true, true, true);
        public FastObservableCollection<GimsUserTicket> UserTicketCollection
        {
            get { return GetValue<FastObservableCollection<GimsUserTicket>>(UserTicketCollectionProperty); }
            set { SetValue(UserTicketCollectionProperty, value); }
        }

        public static readonly PropertyData OutdatedTicketCollectionProperty = RegisterProperty(nameof(OutdatedTicketCollection), typeof(FastObservableCollection<GimsUserTicket>),
            () => new FastObservableCollection<GimsUserTicket>(), true, true, true);
        public FastObservableCollection<GimsUserTicket> OutdatedTicketCollection
        {
            get { return GetValue<FastObservableCollection<GimsUserTicket>>(OutdatedTicketCollectionProperty); }
            set { SetValue(OutdatedTicketCollectionProperty, value); }
        }
        #endregion
    }
}
