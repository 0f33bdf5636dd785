/*
 * Maps integer student category numbers to names, and returns the StudentCategory entity for a
 * single number.
 */
using System.Collections.Generic;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Service
{
    public interface IStudentCategoryService
    {
        IDictionary<int, string> GetStudentCategories();
        string GetStudentCategoryName(int category);
        StudentCategory GetStudentCategory(int studentCategoryNum);
    }
}
