/*
 * Maps the ExamQuestion entity to the ExamQuestion table. It sets the key, the column names, which
 * columns are required or optional, and the length limits. It also sets up two relationships: an
 * optional one to a ticket and a required one to an original question.
 */
using Dorleria.EF.Common;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
	using Entities;

	internal class ExamQuestionConfiguration : EntityTableConfirugation<ExamQuestion>, IDbSchemaProvider
	{
		#region Constructors

		/// <summary>
		/// Creates an instance of table configurator.
		/// </summary>
		/// <param name="schema">DB schema.</param>
		public ExamQuestionConfiguration(string schema = "") : base("ExamQuestion")
		{
			this.HasKey(x => x.Id);
			this.RegisterColumn(x => x.Id, "id").IsRequired();
			

			this.RegisterColumn(x => x.Text, "Text").IsRequired().HasMaxLength(1024);
			this.RegisterColumn(x => x.IsReadOnly, "IsReadOnly").IsRequired();
			this.RegisterColumn(x => x.CategoryId, "CategoryId").IsOptional();
			this.RegisterColumn(x => x.ImageId, "ImageId").IsOptional();
			this.RegisterColumn(x => x.Comments, "Comments").IsOptional().HasMaxLength(4000);
			
			// Property and column names differ here (TicketId maps to Ticket_id), so SQL written
			// by hand must use the column name.
			this.RegisterColumn(x => x.TicketId, "Ticket_id").IsOptional();
			this.RegisterColumn(x => x.OriginalNum, "OriginalNum").IsOptional();
			
			this.RegisterColumn(x => x.CreationTime, "CreationTime").IsRequired();
			this.RegisterColumn(x => x.OriginalQuestionId, "OriginalQuestionId").IsRequired();

			// Because the link is optional, a question may exist without a ticket, and TicketId
			// holds the foreign key.
			this.HasOptional(a => a.Ticket)
				.WithMany(b => b.ExamQuestions)
				.HasForeignKey(c => c.TicketId);

			this.HasRequired(a => a.OriginalQuestion)
				.WithMany(b => b.ExamQuestions)
				.HasForeignKey(c => c.OriginalQuestionId);
		}

		#endregion
	}
}
