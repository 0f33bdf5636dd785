/*
 * Maps ExamStudentGims onto table ExamStudentGims with camelCase column names. The id columns are
 * configured as plain required or optional columns, and no relationships between tables are
 * declared here.
 */
using NetExam.DataAccess.DB.Entities;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;


namespace NetExam.DataAccess.DB.Configurations
{
    internal class ExamStudentGimsConfiguration : EntityTypeConfiguration<ExamStudentGims>
    {
        public ExamStudentGimsConfiguration(string schema = "")
        {
            ToTable("ExamStudentGims");
            HasKey(x => x.Id);
            Property(x => x.Id).HasColumnName("id").IsRequired();
            Property(x => x.ExamArchiveId).HasColumnName("examArchiveId").IsRequired();
            Property(x => x.ExamStudentId).HasColumnName("examStudentId").IsRequired();
            Property(x => x.BlockNum).HasColumnName("blockNum").IsRequired();
            Property(x => x.SubsectionId).HasColumnName("subsectionId").IsRequired();

            // IsOptional matches the Guid? types of ThemeId and UserTicketId, so a row may have
            // neither of them.
            Property(x => x.ThemeId).HasColumnName("themeId").IsOptional();
            Property(x => x.UserTicketId).HasColumnName("userTicketId").IsOptional();

            Property(x => x.OrderNum).HasColumnName("orderNum").IsRequired();
            // QuestionName may be NULL and holds at most 100 characters.
            Property(x => x.QuestionName).HasColumnName("questionName").HasMaxLength(100).IsOptional();
        }
    }
}
