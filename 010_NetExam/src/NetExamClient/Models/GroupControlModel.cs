/*
 * Catel model that mirrors the groups exposed by an IGroupService as GroupModel objects,
 * converting between entities and models with AutoMapper's static Mapper. Selecting a group pushes
 * its mapped entity back to the service as the current group. Add, save and delete each change
 * entities through the service and then call SaveChanges, which persists the changes and rebuilds
 * the whole collection from the service. The constructor fills the collection straight away, so
 * the service must already be usable when the model is built.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using Catel.Data;
using AutoMapper;
using Catel.Collections;
using Dorleria.NetExam.Service;

namespace Dorleria.NetExam.Models
{
    [Serializable]
    public class GroupControlModel : ModelBase
    {
        private readonly IGroupService _groupService;
        public static readonly PropertyData GroupCollectionProperty = RegisterProperty("GroupCollection", typeof(FastObservableCollection<GroupModel>), () => new FastObservableCollection<GroupModel>());

        public FastObservableCollection<GroupModel> GroupCollection
        {
            get { return GetValue<FastObservableCollection<GroupModel>>(GroupCollectionProperty); }
            set { SetValue(GroupCollectionProperty, value); }
        }

        /// <summary>
        /// This change callback runs whenever SelectedGroup changes. It maps the newly selected
        /// model to a separate entity object and hands that object to SetCurrentGroup.
        /// </summary>
        public static readonly PropertyData SelectedGroupProperty = RegisterProperty(nameof(SelectedGroup), typeof(GroupModel), null, (sender, args) =>
        {
            var model = sender as GroupControlModel;
            if (model == null) return;
            var entityGroup = Mapper.Map<GroupModel, Dorleria.NetExam.DB.Entities.Group>(model.SelectedGroup);
            model._groupService.SetCurrentGroup(entityGroup);
        });

        public GroupModel SelectedGroup
        {
            get { return GetValue<GroupModel>(SelectedGroupProperty); }
            set { SetValue(SelectedGroupProperty, value); }
        }

        public GroupControlModel(IGroupService groupService)
        {
            _groupService = groupService;
            UpdateCollection();
        }

        protected GroupControlModel(System.Runtime.Serialization.SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public void UpdateCollection()
        {
            // Suspending notifications while ReplaceRange swaps in the freshly mapped list batches
            // the change events instead of raising one per item.
            using (GroupCollection.SuspendChangeNotifications())
            {
                GroupCollection.ReplaceRange(
                    _groupService.Groups.Select(Mapper.Map<Dorleria.NetExam.DB.Entities.Group, GroupModel>));
            }
        }

        /// <summary>
        /// Returns an unsaved model with a new Guid and Created, FromDate and ToDate all set to the
        /// current local time. The service does not see it until AddGroup is called.
        /// </summary>
        public GroupModel NewGroup()
        {
            return new GroupModel
            {
                Id = Guid.NewGuid(),
                IsArchive = false,
                Created = DateTime.Now,
                FromDate = DateTime.Now,
                ToDate = DateTime.Now
            };
        }

        public void SaveGroup(GroupModel groupModel)
        {
            // Looks up the service's existing entity by Id and copies the model's values onto it
            // in place, so the following SaveChanges persists the edit.
            var groupEntity = _groupService.GetGroupById(groupModel.Id);
            Mapper.Map(groupModel, groupEntity);
            SaveChanges();
        }

        /// <summary>
        /// Every mutating method ends here, so after each add, save or delete, GroupCollection is
        /// rebuilt and holds fresh GroupModel instances.
        /// </summary>
        private void SaveChanges()
        {
            _groupService.SaveChanges();
            UpdateCollection();
        }

        public void AddGroup(GroupModel groupModel)
        {
            // Unlike SaveGroup, this maps to a new entity object rather than updating one fetched
            // from the service.
            var groupEntity = Mapper.Map<GroupModel, Dorleria.NetExam.DB.Entities.Group>(groupModel);
            _groupService.AddGroup(groupEntity);
            SaveChanges();
        }

        public void DeleteGroup(GroupModel group)
        {
            // The entity is fetched by the model's Id, so only the Id of the passed model matters
            // for deletion.
            _groupService.DeleteGroup(_groupService.GetGroupById(group.Id));
            SaveChanges();
        }
    }
}
