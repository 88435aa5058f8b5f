/*
 * Returns one shared FileLog on "app.log", created once when the class initialises.
 */
namespace Alpha.Log
{
    public class LogManager
    {
        private static readonly ILog instance = new FileLog("app.log");
        public static ILog GetLog()
        {
            return instance;
        }
    }
}
