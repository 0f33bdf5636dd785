/*
 * Declares the data-access surface: Add and Create methods for entities, Remove methods keyed by
 * Guid, Select methods returning IQueryable, a generic reload, student archive steps and
 * SaveChanges. It inherits ISerializableDb and raises TicketCollectionChanged. Because LINQ defers
 * IQueryable execution, a query composed from a Select method runs only when it is enumerated.
 */
namespace Dorleria.NetExam.Service
{
    using Dorleria.NetExam.DB;
    using Dorleria.NetExam.DB.Entities;
    using System;
    using System.Linq;
    using System.Collections.Specialized;
    using global::NetExam.DataAccess.DB.Entities;

    /// <summary>
    /// Набор публичных методов для класса, в статическом свойстве которого мы будем хранить данные приложения.
    /// В приложении (его клиентской и серверной части) есть обработчики событий, 
    /// которые пытаются при возникновени ошибок какие-то данные сохранить в БД.
    /// </summary>
    public interface IUserDbService : ISerializableDb
    {
        event EventHandler<NotifyCollectionChangedEventArgs> TicketCollectionChanged;
        
        void AddAnswer(Answer answer);
        void AddExam(Exam exam);
        /// <summary>
        /// The archive add methods take the live ExamStudent and StudentToExam types.
        /// SelectExamStudentsArchive and SelectStudentToExamArchive, by contrast, return separate
        /// archive types.
        /// </summary>
        void AddExamArchive(ExamArchiveEntry examArchiveEntry);
        void AddExamStudent(ExamStudent examStudent);
        void AddExamStudentArchive(ExamStudent examStudent);
        void AddExamStudentGims(ExamStudentGims examStudentGims);
        void AddGroup(Group group, Instructor user = null);
        void AddInstructor(Instructor instructor);
        void AddInstructorToGroupLink(InstructorsToGroupsLink instructorToGroupLink);
        void AddStudent(Student student);
        void AddQuestion(Question question);
        void AddTicket(Ticket ticket);
        void AddStudentToExam(StudentToExam ticket);
        void AddStudentToExamArchive(StudentToExam ticket);

        Instructor CreateInstructor();

        Student CreateStudent();

        InstructorsToGroupsLink CreateInstructorsToGroupsLinks();

        Group CreateGroup();

        /// <summary>
        /// Despite its name, this returns the INetExamDbContext itself. Its type matches the
        /// optional context parameters accepted by the question, ticket and category services.
        /// </summary>
        INetExamDbContext GetEntity();

        School GetSchool();

        /// <summary>
        /// Accepts any reference type. IStudentService and ITicketService instead declare typed
        /// reloads for Student and Ticket.
        /// </summary>
        void ReloadEntity<T>(T entity) where T : class;
        /// <summary>
        /// Removal here takes a Guid key, unlike IStudentService, IInstructorService and
        /// ITicketService, whose remove methods take the entity.
        /// </summary>
        void RemoveAnswer(Guid answerId);
        void RemoveInstructor(Guid instructorId);
        void RemoveQuestion(Guid questionId);
        void RemoveStudent(Guid studentId);
        void RemoveExamStudent(Guid examStudentId);
        void RemoveStudentToExam(Guid studentToExamId);
        void RemoveTicket(Guid ticketId);

        /// <summary>
        /// Сохраняет БД
        /// </summary>
        void SaveChanges();

        /// <summary>
        /// Only answers, images, question categories, questions, ticket categories and tickets
        /// accept an optional context, which defaults to null.
        /// </summary>
        IQueryable<Answer> SelectAnswers(INetExamDbContext context = null);
        IQueryable<ExamArchiveEntry> SelectExamArchive();
        IQueryable<Exam> SelectExams();
        IQueryable<ExamStudent> SelectExamStudents();
        IQueryable<ExamStudentArchive> SelectExamStudentsArchive();
        IQueryable<ExamStudentGims> SelectExamStudentsGims();
        IQueryable<StudentToExam> SelectStudentToExams();
        IQueryable<StudentToExamArchive> SelectStudentToExamArchive();
        IQueryable<Group> SelectGroups();
        IQueryable<Image> SelectImages(INetExamDbContext context = null);
        IQueryable<Instructor> SelectInstructors();
        IQueryable<InstructorsToGroupsLink> SelectInstructorsToGroupsLinks();
        IQueryable<QuestionCategory> SelectQuestionCategories(INetExamDbContext context = null);
        IQueryable<Question> SelectQuestions(INetExamDbContext context = null);
        IQueryable<StudentCategory> SelectStudentCategories();
        IQueryable<Student> SelectStudents();
        IQueryable<TicketCategory> SelectTicketCategories(INetExamDbContext context = null);
        IQueryable<Ticket> SelectTickets(INetExamDbContext context = null);
        void Connect();
        string DBName { get; }
        TicketCategory GetTicketCategoryByTicketId(Guid ticketId);
        /// <summary>
        /// Both archive steps are keyed by student Guid, whereas IStudentService.ArchiveStudent
        /// takes the entity.
        /// </summary>
        void SqlArchiveStudentToExams(Guid studentId);
        void SqlArchiveExamStudents(Guid studentId);
    }
}
