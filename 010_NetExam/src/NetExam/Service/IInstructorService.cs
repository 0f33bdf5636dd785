/*
 * Declares operations on instructor accounts: add, create and remove instructors, read the current
 * user and its type, and list instructors, either all of them or filtered by user type. It also
 * lists instructor tickets, names user types, and offers two InvalidateUser overloads that return
 * a bool. SaveChanges is declared separately from the add and remove methods.
 */
namespace Dorleria.NetExam.Service
{
    using Dorleria.NetExam.DB.Entities;
    using System.Collections.Generic;

    public interface IInstructorService
    {
        void AddInstructor(Instructor instructor);

        Instructor CreateInstructor();

        Instructor GetCurrentUser();

        UserTypesEnum GetCurrentUserType();

        IEnumerable<Instructor> GetInstructorsList();

        IEnumerable<Instructor> GetInstructorsList(UserTypesEnum userType);

        IEnumerable<Ticket> GetInstructorTickets();

        IEnumerable<Ticket> GetInstructorTicketsNotEmpty();

        IList<string> GetUserTypes();

        bool HasInstructorTickets();

        void InvalidateAdmin();

        /// <summary>
        /// This overload takes a password and the active user type. A call with only a login and a
        /// type binds to the shorter overload below.
        /// </summary>
        bool InvalidateUser(string login, string password, UserTypesEnum activeUserType);

        bool InvalidateUser(string login, UserTypesEnum userType);

        bool IsAdmin(string userName);

        void RemoveInstructor(Instructor instructor);

        void SaveChanges();
    }
}
