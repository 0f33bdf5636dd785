/*
 * Lists product editions; only Dopog is defined.
 */
namespace NetExam
{
    public enum ProductEdition
    {
        Dopog,       
    }
}
