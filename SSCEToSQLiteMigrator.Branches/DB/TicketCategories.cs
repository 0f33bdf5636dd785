/*
 * Maps one row of the TicketCategories table: an id key and a required name; Tickets links to it
 * through FK_Tickets_TicketCategories.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "TicketCategories")]
    public class TicketCategories : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public string name { get; set; }
    }
}
