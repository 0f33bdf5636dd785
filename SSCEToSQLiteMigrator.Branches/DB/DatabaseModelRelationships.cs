using System.Data.Metadata.Edm;
using System.Data.Objects.DataClasses;
using NetExam.DB;

[assembly: EdmSchema]
[assembly: EdmRelationship("databaseModel", "FK_Tickets_TicketCategories", "TicketCategories", RelationshipMultiplicity.ZeroOrOne, typeof(TicketCategories), "Tickets", RelationshipMultiplicity.Many, typeof(Tickets), true)]
[assembly: EdmRelationship("databaseModel", "FK_Exam_Instructors", "Instructors", RelationshipMultiplicity.One, typeof(Instructors), "Exam", RelationshipMultiplicity.Many, typeof(Exam), true)]
[assembly: EdmRelationship("databaseModel", "FK_ExamStudents_Questions", "Questions", RelationshipMultiplicity.ZeroOrOne, typeof(Questions), "ExamStudents", RelationshipMultiplicity.Many, typeof(ExamStudents), true)]
[assembly: EdmRelationship("databaseModel", "FK_ExamStudents_ExamQuestion", "ExamQuestion", RelationshipMultiplicity.ZeroOrOne, typeof(ExamQuestion), "ExamStudents", RelationshipMultiplicity.Many, typeof(ExamStudents), true)]
[assembly: EdmRelationship("databaseModel", "FK_ExamStudents_Exam", "Exam", RelationshipMultiplicity.One, typeof(Exam), "ExamStudents", RelationshipMultiplicity.Many, typeof(ExamStudents), true)]
[assembly: EdmRelationship("databaseModel", "FK_ExamStudents_Students", "Students", RelationshipMultiplicity.One, typeof(Students), "ExamStudents", RelationshipMultiplicity.Many, typeof(ExamStudents), true)]
[assembly: EdmRelationship("databaseModel", "FK_ShadowAnswers_ExamQuestion", "ExamQuestion", RelationshipMultiplicity.One, typeof(ExamQuestion), "ShadowAnswers", RelationshipMultiplicity.Many, typeof(ShadowAnswers), true)]
