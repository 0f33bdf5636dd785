/*
 * Thin pass-through that reads the school record and persists changes through the injected user
 * database service.
 */
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Service;

public class SchoolService : ISchoolService
{
    private readonly IUserDbService _userDbService;

    public SchoolService(IUserDbService userDbService)
    {
        _userDbService = userDbService;
    }

    public School GetSchool()
    {
        return _userDbService.GetSchool();
    }

    /// <summary>
    /// Delegates persistence to the same database service that supplied the School object.
    /// </summary>
    public void SaveChanges()
    {
        _userDbService.SaveChanges();
    }
}
