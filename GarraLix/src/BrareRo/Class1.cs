/*
 * Declares an empty public class whose sole constructor does nothing.
 */
namespace BrareRo
{
    public class Class1
    {
        public Class1()
        {
        }
    }
}
