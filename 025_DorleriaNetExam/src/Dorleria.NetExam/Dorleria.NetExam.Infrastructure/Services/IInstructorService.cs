/*
 * Adds instructor account operations to IService: an existence check, login by credentials and
 * user type, and admin creation and detection.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Services
{
    public interface IInstructorService : IService<Instructor>
    {
        bool UserExists(string p, Guid guid);

        Instructor TryLogin(string login, string password, UserTypesEnum userType);

        void AddAdmin(string login, string password);

        bool AdminExists();
    }
}
