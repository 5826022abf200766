/*
 * Entry point with an empty body; running it directly returns immediately.
 */
namespace Install
{
    class Program
    {
        static void Main()
        {
        }
    }
}
