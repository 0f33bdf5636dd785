/*
 * Maps Student to the "Students" table. Name, groupId, code, category_type and the archive flag
 * are required, while birthday, the document fields, card number and job place may be null, with
 * text lengths capped per column.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class StudentConfiguration : EntityTableConfirugation<Student>
    {
        public StudentConfiguration(string schema = "")
            : base("Students")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            // Name is capped at 450 characters, narrower than the 1024 allowed for the document
            // text columns.
            RegisterColumn(x => x.Name, "name").IsRequired().HasMaxLength(450);
            RegisterColumn(x => x.GroupId, "groupId").IsRequired();
            RegisterColumn(x => x.Code, "code").IsRequired();
            RegisterColumn(x => x.Birthday, "birthday").IsOptional();
            RegisterColumn(x => x.DocSerial, "doc_serial").IsOptional().HasMaxLength(1024);
            RegisterColumn(x => x.DocNumber, "doc_number").IsOptional().HasMaxLength(1024);
            RegisterColumn(x => x.DocDt, "doc_dt").IsOptional();
            RegisterColumn(x => x.DocOrg, "doc_org").IsOptional().HasMaxLength(1024);
            RegisterColumn(x => x.CategoryType, "category_type").IsRequired();
            RegisterColumn(x => x.CardNumber, "card_number").IsOptional().HasMaxLength(100);
            // This column name keeps its capital letters, unlike the camel-case or underscore
            // names of the other columns.
            RegisterColumn(x => x.IsArchive, "IsArchive").IsRequired();
            RegisterColumn(x => x.JobPlace, "jobPlace").IsOptional().HasMaxLength(256);
        }
    }
}
