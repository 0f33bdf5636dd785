/*
 * Maps QuestionCategory to the QuestionCategories table with Id as the key, a required Name of at
 * most 1024 characters and a required Ordinal.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class QuestionCategoryConfiguration : EntityTableConfirugation<QuestionCategory>
    {
        public QuestionCategoryConfiguration(string schema = "")
            : base("QuestionCategories")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            RegisterColumn(x => x.Name, "name").IsRequired().HasMaxLength(1024);
            RegisterColumn(x => x.Ordinal, "ordinal").IsRequired();
        }
    }
}
