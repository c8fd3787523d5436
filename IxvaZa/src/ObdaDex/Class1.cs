/*
 * Declares an empty public class with no fields or methods.
 */
namespace ObdaDex
{
    public class Class1
    {
    }
}
