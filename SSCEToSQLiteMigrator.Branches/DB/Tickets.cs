/*
 * Maps one row of the Tickets table. name, isReadOnly and isArchive are required, while
 * categoryId, instructors_id and TestKind may be null. The ticket's category is reached through a
 * read-only navigation property.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "Tickets")]
    public class Tickets : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public string name { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public Guid? categoryId { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool isReadOnly { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public Guid? instructors_id { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public int? TestKind { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool isArchive { get; set; }

        /// <summary>
        /// Reads the category through TicketCategoriesReference, which looks up the
        /// TicketCategories role of databaseModel.FK_Tickets_TicketCategories. The property has no
        /// setter.
        /// </summary>
        [EdmRelationshipNavigationProperty("databaseModel", "FK_Tickets_TicketCategories", "TicketCategories")]
        public TicketCategories TicketCategories => TicketCategoriesReference.Value;

        public EntityReference<TicketCategories> TicketCategoriesReference =>
            ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TicketCategories>("databaseModel.FK_Tickets_TicketCategories", "TicketCategories");
    }
}
