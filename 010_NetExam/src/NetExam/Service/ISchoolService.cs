/*
 * Declares reading the School entity and a separate SaveChanges call.
 */
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Service
{
    public interface ISchoolService
    {
        School GetSchool();
        void SaveChanges();
    }
}
