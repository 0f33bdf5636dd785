/*
 * Maps ExamArchiveEntry onto table ExamArchive using the Entity Framework 6 fluent API, giving
 * each property its column name, whether it may be null and, for strings, a length limit. All of
 * the mapping runs in the constructor. Each archive row keeps the student's and the inspector's
 * names and details as columns of its own, next to their ids.
 */
using NetExam.DataAccess.DB.Entities;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

namespace NetExam.DataAccess.DB.Configurations
{
    internal class ExamArchiveEntryConfiguration : EntityTypeConfiguration<ExamArchiveEntry>
    {
        /// <summary>
        /// The rules set here take effect only once this instance is added to a DbModelBuilder's
        /// configurations while the model is being built.
        /// </summary>
        public ExamArchiveEntryConfiguration(string schema = "")
        {
            ToTable("ExamArchive");
            HasKey(x => x.Id);
            Property(x => x.Id).HasColumnName("id").IsRequired();          
            Property(x => x.ExamId).HasColumnName("exam_id").IsRequired();
            Property(x => x.ExamResult).HasColumnName("result").IsRequired();
            // Elapsed holds ticks as a long. The TimeSpan wrapper on the entity is NotMapped, so
            // this column is the only stored form of the time.
            Property(x => x.Elapsed).HasColumnName("elapsed").IsRequired();
            // There is no IsRequired call and the type is long?, so the column accepts NULL when
            // no bonus time was recorded.
            Property(x => x.ElapsedBonus).HasColumnName("elapsed_bonus");
            Property(x => x.AttemptNumber).HasColumnName("attempt").IsRequired();
            Property(x => x.VehicleCategory).HasColumnName("category").IsRequired();
            
            // StudentId and Birthday have no IsRequired call, but their Guid and DateTime types
            // are non-nullable, so EF still makes these columns NOT NULL.
            Property(x => x.StudentId).HasColumnName("student_id");
            Property(x => x.Birthday).HasColumnName("birthday");
            Property(x => x.LastName).HasColumnName("lastName").IsRequired().HasMaxLength(150);
            Property(x => x.FirstName).HasColumnName("firstName").IsRequired().HasMaxLength(150);
            // MiddleName is required, so a student without a middle name must be saved with an
            // empty string. A null fails EF validation on SaveChanges.
            Property(x => x.MiddleName).HasColumnName("midName").IsRequired().HasMaxLength(150);
            Property(x => x.IndividualNumber).HasColumnName("code").HasMaxLength(100);


            Property(x => x.InstructorId).HasColumnName("inspector_id").IsRequired();
            Property(x => x.InspectorLastName).HasColumnName("inspLastName").IsRequired().HasMaxLength(150);
            Property(x => x.InspectorFirstName).HasColumnName("inspFirstName").IsRequired().HasMaxLength(150);
            Property(x => x.InspectorMiddleName).HasColumnName("inspMidName").IsRequired().HasMaxLength(150);
            // These strings are optional, so their columns accept NULL. Their limits range from
            // 150 to 1024 characters.
            Property(x => x.JobTitle).HasColumnName("jobTitle").HasMaxLength(200);
            Property(x => x.JobStatus).HasColumnName("jobStatus").HasMaxLength(200);
            Property(x => x.Workplace).HasColumnName("workplace").HasMaxLength(500);
            Property(x => x.SchoolName).HasColumnName("schoolName").HasMaxLength(1024);
            Property(x => x.SchoolInn).HasColumnName("schoolInn").HasMaxLength(150);
            Property(x => x.SchoolLic).HasColumnName("schoolLic").HasMaxLength(150);
        }

    }
}
