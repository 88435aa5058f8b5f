/*
 * Only stores the file path given to its constructor.
 */
using Alpha.Log;

namespace Alpha
{
    public class WordpressReader
    {
        private string filePath = null;
        public WordpressReader(string filePath)
        {
            this.filePath = filePath;
        }
    }
}
