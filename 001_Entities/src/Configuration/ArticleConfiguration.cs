/*
 * Maps TheoryArticle onto the TheoryArticle table. Id is the key, Title and Text are required,
 * FlowDoc has no length limit, and each article links to at most one chapter.
 */
using Dorleria.EF.Common;
using NetExam.Theory.Entities;

namespace NetExam.Theory.Configuration
{
    internal class ArticleConfiguration : EntityTableConfirugation<TheoryArticle>
    {
        public ArticleConfiguration(string schema = "") : base("TheoryArticle")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "Id").IsRequired();
            RegisterColumn(x => x.ChapterId, "ChapterId");
            RegisterColumn(x => x.Title, "Title").HasMaxLength(500).IsRequired();
            RegisterColumn(x => x.Text, "Text").HasMaxLength(4000).IsMaxLength().IsRequired();
            RegisterColumn(x => x.OriginalNum, "OriginalNum");
            RegisterColumn(x => x.FlowDoc, "FlowDoc").IsMaxLength();
            // ChapterId is nullable, so an article may exist without a chapter. From the chapter
            // side, its articles are reached through the Articles collection.
            HasOptional(a => a.Chapter).WithMany(b => b.Articles).HasForeignKey(c => c.ChapterId);
        }
    }
}
