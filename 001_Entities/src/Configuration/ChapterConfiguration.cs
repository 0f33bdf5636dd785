/*
 * Maps TheoryChapter onto the TheoryChapter table, with Id as the key and a required Name of up to
 * 500 characters.
 */
using Dorleria.EF.Common;
using NetExam.Theory.Entities;

namespace NetExam.Theory.Configuration
{
    internal class ChapterConfiguration : EntityTableConfirugation<TheoryChapter>
    {
        public ChapterConfiguration(string schemaName = null) : base("TheoryChapter")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "Id").IsRequired();
            RegisterColumn(x => x.TheoryKind, "TheoryKind");
            RegisterColumn(x => x.Name, "Name").HasMaxLength(500).IsRequired();
            // Unlike the other columns, InstructorId is stored under a column with a different
            // name, instructors_id.
            RegisterColumn(x => x.InstructorId, "instructors_id");
        }
    }
}
