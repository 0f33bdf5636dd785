/*
 * Plain data holder pairing a numeric user type id with its name.
 */
namespace NetExam.DB
{
    public class UserType
    {
        public int TypeId { get; set; }
        public string TypeName { get; set; }

        public UserType()
        {
        }
    }
}
