/*
 * Declares an empty class with no fields or methods.
 */
namespace Project.Source.PointClick.Test
{
    public class BaseTestNavmeshAgent
    {
    }
}
