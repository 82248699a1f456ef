/*
 * Forwards a message to debug output, which release builds of this code omit.
 */
namespace brirelio.Next
{
    public static class DebugHelper
    {
        public static void WriteLine(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }
    }
}
