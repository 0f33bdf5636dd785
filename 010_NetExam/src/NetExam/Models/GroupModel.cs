/*
 * Holds a group's fields as Catel registered properties, so values live in the ModelBase value
 * store rather than in backing fields. Each static PropertyData field is registered once for the
 * type and paired with a CLR property whose getter and setter pass that field to GetValue and
 * SetValue. The protected constructor taking SerializationInfo and StreamingContext hands both to
 * ModelBase, which lets the type marked Serializable be rebuilt by runtime serialization.
 */
namespace Dorleria.NetExam.Models
{
    using System;
    using System.Runtime.Serialization;

    using Catel.Data;

    [Serializable]
    public class GroupModel : ModelBase
    {
        public GroupModel()
        {
        }

        protected GroupModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public static readonly PropertyData IdProperty = RegisterProperty(nameof(Id), typeof(Guid));

        /// <summary>
        /// Name is backed by this field and not by a NameProperty, so any code that looks up the
        /// property data for Name must use PropertyNameProperty.
        /// </summary>
        public static readonly PropertyData PropertyNameProperty = RegisterProperty(nameof(Name), typeof(string));

        public static readonly PropertyData CreatedProperty = RegisterProperty(nameof(Created), typeof(DateTime));

        /// <summary>
        /// FromDate and ToDate are nullable, so a group can have either bound unset.
        /// </summary>
        public static readonly PropertyData FromDateProperty = RegisterProperty(nameof(FromDate), typeof(DateTime?));

        public static readonly PropertyData ToDateProperty = RegisterProperty(nameof(ToDate), typeof(DateTime?));

        public static readonly PropertyData TicketcategoriesIdProperty = RegisterProperty(nameof(TicketcategoriesId), typeof(Guid?));

        public static readonly PropertyData IsArchiveProperty = RegisterProperty(nameof(IsArchive), typeof(bool));

        public Guid Id
        {
            get { return this.GetValue<Guid>(IdProperty); }
            // Writing through SetValue instead of a field lets ModelBase track the new value and
            // raise its property-change notification.
            set { this.SetValue(IdProperty, value); }
        }

        public string Name
        {
            get { return this.GetValue<string>(PropertyNameProperty); }
            set { this.SetValue(PropertyNameProperty, value); }
        }

        public DateTime Created
        {
            get { return this.GetValue<DateTime>(CreatedProperty); }
            set { this.SetValue(CreatedProperty, value); }
        }

        public DateTime? FromDate
        {
            get { return this.GetValue<DateTime?>(FromDateProperty); }
            set { this.SetValue(FromDateProperty, value); }
        }

        public DateTime? ToDate
        {
            get { return this.GetValue<DateTime?>(ToDateProperty); }
            set { this.SetValue(ToDateProperty, value); }
        }

        public Guid? TicketcategoriesId
        {
            get { return this.GetValue<Guid?>(TicketcategoriesIdProperty); }
            set { this.SetValue(TicketcategoriesIdProperty, value); }
        }

        public bool IsArchive
        {
            get { return this.GetValue<bool>(IsArchiveProperty); }
            set { this.SetValue(IsArchiveProperty, value); }
        }
    }
}
