/*
 * Holds a single integer count, Num, with a parameterless constructor.
 */
namespace QuavoTo
{
    public class UserLocalProductData
    {
        public int Num { get; set; }

        public UserLocalProductData()
        {
        }
    }
}
