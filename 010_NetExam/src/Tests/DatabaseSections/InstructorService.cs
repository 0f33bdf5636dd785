/*
 * Manages instructor accounts through an injected user database service and keeps track of the
 * logged-in instructor. A call to an InvalidateUser overload stores the matched instructor, or
 * null, in CurrentUser. The ticket queries, HasInstructorTickets and the current-user-type getter
 * all read CurrentUser, so they throw if no user is set. Both overloads fall back to an
 * Administrator record with the same nick when no instructor of the requested type matches.
 * InvalidateAdmin seeds a default administrator when none exists.
 */
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.Toolkit.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorleria.NetExam.Service
{
    public class InstructorService : IInstructorService
    {
        public const string ADMIN_LOGIN = "admin";
        private readonly IUserDbService _database;

        public InstructorService(IUserDbService database)
        {
            _database = database;
        }

        /// <summary>
        /// Builds a new list on every access, with localized labels for Teacher and Inspector;
        /// Administrator is not included.
        /// </summary>
        public List<string> UserTypes => new List<string>
        {
            Language.Instance.Get("UserType.Teacher", "Преподаватель"),//преподаватель 
            Language.Instance.Get("UserType.Inspector", "Экзаменатор"),//экзаменатор
        };

        private Instructor CurrentUser { get; set; }

        /// <summary>
        /// Casts the stored integer type and throws NullReferenceException if the last
        /// InvalidateUser call found nobody.
        /// </summary>
        private UserTypesEnum CurrentUserType => (UserTypesEnum)CurrentUser.UserType;

        public void AddInstructor(Instructor instructor)
        {
            // Skips an instructor whose Id already exists, so a duplicate add is ignored; nothing
            // is persisted until SaveChanges is called.
            if (!_database.SelectInstructors().Any(i => i.Id == instructor.Id))
            {
                _database.AddInstructor(instructor);
            }
        }

        public Instructor CreateInstructor()
        {
            return _database.CreateInstructor();
        }

        public Instructor GetCurrentUser()
        {
            return CurrentUser;
        }

        public UserTypesEnum GetCurrentUserType()
        {
            return CurrentUserType;
        }

        public IEnumerable<Instructor> GetInstructorsList()
        {
            // Excludes administrators and orders by nick; ToList materializes the result.
            return _database.SelectInstructors().Where(i => i.UserType != (int)UserTypesEnum.Administrator).OrderBy(u => u.Nick).ToList();
        }

        public IEnumerable<Instructor> GetInstructorsList(UserTypesEnum userType)
        {
            // Unlike the parameterless overload, this one applies no ordering.
            return _database.SelectInstructors().Where(i => i.UserType == (int)userType).ToList();
        }

        public IEnumerable<Ticket> GetInstructorTickets()
        {
            // Keeps only the current user's non-archived tickets, ordered by name.
            return _database.SelectTickets()
                .Where(t=> t.InstructorsId == CurrentUser.Id && t.IsArchive == false)
                .OrderBy(o => o.Name)
                .Wrap();
        }

        public IEnumerable<Ticket> GetInstructorTicketsNotEmpty()
        {
            // Collects ids of tickets with at least one non-archived question; for example,
            // questions pointing at tickets A, A and B yield {A, B}, so a ticket C with no live
            // questions is dropped below.
            var questions = new HashSet<Guid>(_database.SelectQuestions().Where(w=>w.IsArchive == false && w.TicketId != null).Select(t=>t.TicketId.Value));
            return _database.SelectTickets()
                .Where(t => t.InstructorsId == CurrentUser.Id && t.IsArchive == false && questions.Contains(t.Id))
                .OrderBy(o => o.Name)
                .Wrap();
        }

        public IList<string> GetUserTypes()
        {
            return UserTypes;
        }

        public bool HasInstructorTickets()
        {
            // Counts archived tickets too, unlike the list methods above.
            return _database.SelectTickets().Any(t=>t.InstructorsId == CurrentUser.Id);
        }

        public void InvalidateAdmin()
        {
            // Seeds only when no Administrator-type record exists, so repeated calls add at most
            // one.
            if (_database.SelectInstructors().FirstOrDefault(i => i.UserType == (int)UserTypesEnum.Administrator) == null)
            {
                Instructor adm = _database.CreateInstructor();
                adm.UserType = (int)UserTypesEnum.Administrator;
                adm.Id = Guid.NewGuid();
                adm.FirstName = Language.Instance.Get("UserType.Administrator", "Администратор");//администратор
                adm.Nick = ADMIN_LOGIN;
                // The default administrator's password equals its login.
                adm.Password = ADMIN_LOGIN;
                adm.Savepasw = 0;
                _database.AddInstructor(adm);
                // Persisted immediately, unlike AddInstructor.
                _database.SaveChanges();
            }
        }

        public bool InvalidateUser(string login, string password, UserTypesEnum userType)
        {
            // First looks for an exact match on nick, password and the requested type.
            var inst = _database.SelectInstructors().FirstOrDefault(i => i.Nick == login && i.Password == password && i.UserType == (int)userType);
            if (inst != null && inst.Password != password)
                inst = null;
            if (inst == null)
            {
                // возможно это администратор (администратор может быть и с паролем)
                inst = _database.SelectInstructors().FirstOrDefault(i => i.Nick == login && i.Password == password && i.UserType == (int)UserTypesEnum.Administrator);
            }

            // Overwritten even on failure, so a failed login clears the previous user.
            CurrentUser = inst;
            return inst != null;
        }

        public bool InvalidateUser(string login, UserTypesEnum userType)
        {
            // Matches on nick and type only, without a password, and uses the same Administrator
            // fallback.
            var inst = _database.SelectInstructors().FirstOrDefault(i => i.Nick == login && i.UserType == (int)userType);
            if (inst == null)
            {
                inst = _database.SelectInstructors().FirstOrDefault(i => i.Nick == login && i.UserType == (int)UserTypesEnum.Administrator);
            }
            CurrentUser = inst;
            return inst != null;
        }

        public bool IsAdmin(string userName)
        {
            // Compares the name with the fixed admin nick, not with any stored user type.
            return userName == ADMIN_LOGIN;
        }

        public void RemoveInstructor(Instructor instructor)
        {
            // Removes by Id; the removal is persisted only by SaveChanges.
            _database.RemoveInstructor(instructor.Id);
        }

        public void SaveChanges()
        {
            _database.SaveChanges();
        }
    }
}
