/*
 * Checks AlphaConfiguration's round trip through alpha.config: values saved with CreateConfigFile
 * or ModifyConfigFile come back from GetConfigInstance, a file that fails to parse is read again
 * later, threads racing on first use all see the loaded values, and ObjectBuilder and ObjectProxy
 * build the types that AppSettings names. Each test runs inside a using block of WorkingFolder,
 * built with or without a config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alpha.DataBase;
using Alpha.Log;
using BlockMe.Model;
using Xunit;

namespace Alpha.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void CreatedConfigFileIsReadBack()
        {
            // Every field gets a value other than its default, so a field that is lost on writing
            // or reading fails an assertion; IsWeb is left unset and must read back false.
            AlphaConfiguration written = new AlphaConfiguration { ConnectionString = "Data Source=blog.db", DBProvider = "Alpha.DataBase.SQLiteProvider", DBProviderAssembly = "QuaraTra", UseCache = true };
            // The key holds angle brackets and the value a backtick and a pipe, all of which must
            // survive the file format unchanged.
            written.AppSettings["IRepository<BlockMe.Model.Post>"] = "Blog.PostRepository`1|Blog.dll";
            written.AppSettings["ILog"] = "Alpha.Log.FileLog";
            using (new WorkingFolder(written))
            {
                AlphaConfiguration read = AlphaConfiguration.GetConfigInstance();
                Assert.Equal("Data Source=blog.db", read.ConnectionString);
                Assert.Equal("Alpha.DataBase.SQLiteProvider", read.DBProvider);
                Assert.Equal("QuaraTra", read.DBProviderAssembly);
                Assert.True(read.UseCache);
                Assert.False(read.IsWeb);
                // Exactly the two entries added above, so reading adds no entries of its own.
                Assert.Equal(2, read.AppSettings.Count);
                Assert.Equal("Blog.PostRepository`1|Blog.dll", read.AppSettings["IRepository<BlockMe.Model.Post>"]);
                Assert.Equal("Alpha.Log.FileLog", read.AppSettings["ILog"]);
            }
        }

        [Fact]
        public void ModifiedConfigIsReadBackFromTheFile()
        {
            using (new WorkingFolder(new AlphaConfiguration { ConnectionString = "Data Source=old.db" }))
            {
                AlphaConfiguration config = AlphaConfiguration.GetConfigInstance();
                config.ConnectionString = "Data Source=new.db";
                config.AppSettings["Theme"] = "dark";
                AlphaConfiguration.ModifyConfigFile(AlphaConfiguration.ConfigFilePath, config);

                // Reload is used so that the values checked come from the file and not from the
                // instance changed above.
                AlphaConfiguration read = WorkingFolder.Reload();
                Assert.Equal("Data Source=new.db", read.ConnectionString);
                Assert.Equal("dark", read.AppSettings["Theme"]);
            }
        }

        [Fact]
        public void AFileThatFailsToLoadIsReadAgainOnTheNextCall()
        {
            using (new WorkingFolder())
            {
                // UseCache holds 'yes', which cannot be parsed as a boolean, so the load throws
                // FormatException.
                File.WriteAllText(AlphaConfiguration.ConfigFilePath, "<AlphaConfiguration><DataAccessProvidersConfig><ConnectionString>Data Source=a.db</ConnectionString>"
                    + "<DBProvider /><DBProviderAssembly /><UseCache>yes</UseCache></DataAccessProvidersConfig><AppSettings /></AlphaConfiguration>");
                Assert.Throws<FormatException>(() => AlphaConfiguration.GetConfigInstance());

                // This second read must see the new file, so the failed load must leave nothing
                // behind that hides it.
                AlphaConfiguration.CreateConfigFile(AlphaConfiguration.ConfigFilePath, new AlphaConfiguration { ConnectionString = "Data Source=b.db" });
                Assert.Equal("Data Source=b.db", AlphaConfiguration.GetConfigInstance().ConnectionString);
            }
        }

        [Fact]
        public void ThreadsOnFirstUseAllSeeTheLoadedSettings()
        {
            using (new WorkingFolder(new AlphaConfiguration { ConnectionString = "Data Source=blog.db" }))
            {
                for (int round = 0; round < 200; round++)
                {
                    // Forget is called every round so that the four reads race on a first load
                    // again, 200 times in all.
                    WorkingFolder.Forget();
                    // The barrier releases all four tasks together, and LongRunning gives each one
                    // its own thread, so the reads overlap instead of running one after another.
                    Barrier start = new Barrier(4);
                    Task<string>[] reads = Enumerable.Range(0, 4).Select(i => Task.Factory.StartNew(() =>
                    {
                        start.SignalAndWait();
                        return AlphaConfiguration.GetConfigInstance().ConnectionString;
                    }, TaskCreationOptions.LongRunning)).ToArray();
                    // A thread that saw a half-built instance would get a wrong connection string
                    // here.
                    Assert.All(reads, read => Assert.Equal("Data Source=blog.db", read.Result));
                }
            }
        }

        [Fact]
        public void ResolveBuildsTheMappedTypes()
        {
            AlphaConfiguration config = new AlphaConfiguration();
            // With DBProvider as the key, the abstract DBProvider maps to a concrete type that is
            // named without an assembly.
            config.AppSettings["DBProvider"] = "Alpha.DataBase.MySQLProvider";
            // The value has the form 'type|assembly file'; copying the library's own assembly to
            // Posts.dll gives the type a file of that name to load from.
            config.AppSettings["IList<BlockMe.Model.Post>"] = "Alpha.Generic.ThreadSafeList`1|Posts.dll";
            using (WorkingFolder folder = new WorkingFolder(config))
            {
                File.Copy(typeof(ObjectBuilder).Assembly.Location, Path.Combine(folder.Path, "Posts.dll"));

                Assert.IsType<MySQLProvider>(ObjectBuilder.Resolve<DBProvider>());
                IList<Post> posts = ObjectProxy<IList<Post>>.Instance;
                Assert.Equal("Alpha.Generic.ThreadSafeList`1", posts.GetType().GetGenericTypeDefinition().FullName);
                Assert.Equal(typeof(Post), posts.GetType().GetGenericArguments()[0]);
                // GetInstance must hand back the same object that Instance gave.
                Assert.Same(posts, ObjectProxy<IList<Post>>.GetInstance());
                // ILog has no entry in this config, so Resolve gives null rather than throwing.
                Assert.Null(ObjectBuilder.Resolve<ILog>());
            }
        }
    }
}
