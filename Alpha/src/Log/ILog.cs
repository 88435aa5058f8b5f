/*
 * Contract for a line-based log that can be opened, written and closed.
 */
namespace Alpha.Log
{
    public interface ILog
    {
        void Open();
        void Close();
        bool IsOpen { get; }
        void Log(string line);
    }
}
