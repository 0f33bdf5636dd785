/*
 * Keeps two observable ticket collections in step with two lists of subsection ids, loading
 * tickets from the injected ticket database service. Assigning a new Subsections or
 * OutdatedSubsections list fires its change callback, which reloads only the matching collection.
 * A CollectionChanged event from the service reloads both collections. The service event is held
 * through a weak listener, so the service does not keep this model alive.
 */
namespace Dorleria.NetExam.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Catel.Collections;
    using Catel.Data;
    using Catel;

    using global::NetExam.DataAccess.DB.Data;
    using NetExam.Service;

    using RalveVex.SharedDTO;

    using EventHandler = System.EventHandler;

    public class UserTicketControlModel : ModelBase
    {
        /// <summary>
        /// The factory gives each instance its own empty collection; reloads replace the
        /// collection's contents and never swap the collection object, so bindings to it stay
        /// valid.
        /// </summary>
        public static readonly PropertyData UserTicketCollectionProperty = RegisterProperty(nameof(UserTicketCollection),
            typeof(FastObservableCollection<GimsUserTicket>), () => new FastObservableCollection<GimsUserTicket>());

        public FastObservableCollection<GimsUserTicket> UserTicketCollection
        {
            get => GetValue<FastObservableCollection<GimsUserTicket>>(UserTicketCollectionProperty);
            set => SetValue(UserTicketCollectionProperty, value);
        }

        public static readonly PropertyData OldVersionUserTicketCollectionProperty = RegisterProperty(nameof(OutdatedTicketCollection),
            typeof(FastObservableCollection<GimsUserTicket>), () => new FastObservableCollection<GimsUserTicket>());
        
        public FastObservableCollection<GimsUserTicket> OutdatedTicketCollection
        {
            get => GetValue<FastObservableCollection<GimsUserTicket>>(OldVersionUserTicketCollectionProperty);
            set => SetValue(OldVersionUserTicketCollectionProperty, value);
        }

        // scope for list of Subsections
        public static readonly PropertyData SubsectionsProperty = RegisterProperty(nameof(Subsections),
            typeof(IList<Guid>),
            new List<Guid>(),
            (sender, args) =>
            {
                // Runs only when SetValue stores a different list; adding ids to the existing list
                // in place does not trigger a reload.
                if (!(sender is UserTicketControlModel model))
                    return;
                model.UpdateTicketCollection();
            });

        public IList<Guid> Subsections
        {
            get { return GetValue<IList<Guid>>(SubsectionsProperty); }
            set { SetValue(SubsectionsProperty, value); }
        }
 
        public static readonly PropertyData OutdatedSubsectionsProperty = RegisterProperty(nameof(OutdatedSubsections), 
            typeof(IList<Guid>),
            new List<Guid>(),
            (sender, args) =>
            {
                // Same rule as for Subsections: only assigning a new list reloads the outdated
                // tickets.
                if (!(sender is UserTicketControlModel model))
                    return;
                model.UpdateOutdatedTicketCollection();
            }); 

        public IList<Guid> OutdatedSubsections
        {
            get => GetValue<IList<Guid>>(OutdatedSubsectionsProperty);
            set => SetValue(OutdatedSubsectionsProperty, value);
        }

        private readonly IUserTicketDbService m_userTicketDbService;

        public UserTicketControlModel(IUserTicketDbService userTicketDbService)
        {
            m_userTicketDbService = userTicketDbService;
            // Subscribes by event name through a weak reference, so the handler receives this
            // model as its first argument instead of capturing it.
            WeakEventListener<UserTicketControlModel, IUserTicketDbService, EventArgs>.SubscribeToWeakEvent(this, m_userTicketDbService, nameof(m_userTicketDbService.CollectionChanged), new WeakEventListener<UserTicketControlModel, IUserTicketDbService, EventArgs>.OpenInstanceHandler(CollectionChangedEvent));
        }

        private void CollectionChangedEvent(UserTicketControlModel model, object sender, EventArgs e)
        {
            // Any change in the service can affect either set of tickets, so both are reloaded.
            model.UpdateOutdatedTicketCollection();
            model.UpdateTicketCollection();
        }

        public void UpdateTicketCollection()
        {
            // Suspending notifications lets ReplaceRange clear and refill the collection with one
            // batched notification when the using block ends, rather than one per item.
            using (UserTicketCollection.SuspendChangeNotifications())
            {
                // The whole id list goes to the service in a single call; an empty list yields
                // whatever the service returns for no ids.
                var sourceCollection = m_userTicketDbService.GetTicketsBySubsectionIdList(Subsections);
                UserTicketCollection.ReplaceRange(sourceCollection);
            }
        }

        public void UpdateOutdatedTicketCollection()
        {
            using (OutdatedTicketCollection.SuspendChangeNotifications())
            {
                // Queries once per id and concatenates the results in id order, so a repeated id
                // adds its tickets twice. ToList finishes all queries before the collection is
                // replaced.
                var sourceCollection = OutdatedSubsections.SelectMany(id => m_userTicketDbService.GetTicketsBySubsectionId(id)).ToList();
                OutdatedTicketCollection.ReplaceRange(sourceCollection);
            }
        }
    }
}
