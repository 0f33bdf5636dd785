using System;
using System.Collections.Generic;

namespace RalveVex.SharedDTO
{
	// Missing from the first commit: a test an instructor made ("Мои тесты"), kept in usertickets.db
	// (GimsUserTicket adds the subsection list); the fields are those UserTicketDbService and the view models use.
	public class UserTicket
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public Guid UserId { get; set; }
		public DateTime CreationDate { get; set; }
		public DateTime ModificationDate { get; set; }
		public Guid SubsectionId { get; set; }
		public Guid? TopicId { get; set; }
		public List<Guid> QuestionIdList { get; set; } = new List<Guid>();
	}
}
