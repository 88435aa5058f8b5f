using System;
using System.IO;
using System.Reflection;
using Alpha.Log;
using Xunit;

// The tests change the process's working folder and AlphaConfiguration's shared instance, so they
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alpha.Tests
{
    /// <summary>
    /// A new temporary working folder for one test, with its own alpha.config when one is given.
    /// AlphaConfiguration keeps the first config it finds for the whole process, so its instance
    /// is cleared to make this folder's file the one read; the shared log is closed so that it
    /// reopens app.log here.
    /// </summary>
    sealed class WorkingFolder : IDisposable
    {
        readonly string previous = Environment.CurrentDirectory;
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public WorkingFolder(AlphaConfiguration config = null)
        {
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
            LogManager.GetLog().Close();
            if (config != null)
            {
                AlphaConfiguration.CreateConfigFile(AlphaConfiguration.ConfigFilePath, config);
            }
            Reload();
        }

        /// <summary>
        /// Reads alpha.config again, as a new process would.
        /// </summary>
        public static AlphaConfiguration Reload()
        {
            Forget();
            return AlphaConfiguration.GetConfigInstance();
        }

        /// <summary>
        /// Clears the shared instance, so the next GetConfigInstance is a first use.
        /// </summary>
        public static void Forget()
        {
            typeof(AlphaConfiguration).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Dispose()
        {
            LogManager.GetLog().Close();
            Environment.CurrentDirectory = previous;
            Directory.Delete(Path, true);
        }
    }
}
