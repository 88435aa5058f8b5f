/*
 * Stores blog posts through the library's data layer: Main makes sure an alpha.config exists, then
 * PostRepository creates the Post table, inserts one row per command-line argument and reads every
 * row back for printing. PostRepository reaches the database only through the Provider it inherits
 * from RepositoryBase, so which database is used follows from the config that Main finds or
 * writes. Main checks for the config before it touches the repository.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Alpha;
using Alpha.DataBase;
using Alpha.Persistence;
using BlockMe.Model;

namespace Example
{
    /// <summary>
    /// Keeps posts in the table Post of the database that alpha.config names.
    /// </summary>
    public class PostRepository : RepositoryBase<Post>
    {
        public void CreateTable()
        {
            // Because of 'if not exists' every run can call this, so a later run keeps earlier
            // posts and the autoincrement key goes on numbering them 1, 2, 3 across runs.
            Provider.ExecuteNonQuery("create table if not exists Post (PostID integer primary key autoincrement, Title text not null)");
        }

        public override void Add(Post item)
        {
            // Provider is read once so that the parameter and the insert come from the same
            // provider object.
            DBProvider provider = Provider;
            DbParameter[] parameters = { provider.BuildParameter("Title", item.Title) };
            // The new row's key is written back into the post, so the log line below and the
            // caller both see the stored ID.
            item.PostID = provider.ExecuteAndReturnID("insert into Post (Title) values (@Title)", parameters);
            Logger.Log("Added post " + item.PostID + ": " + item.Title);
        }

        public override List<Post> GetList()
        {
            List<Post> posts = new List<Post>();
            foreach (DataRow row in Provider.ExecuteDataTable("select PostID, Title from Post order by PostID").Rows)
            {
                // Convert.ToUInt32 accepts whichever integer type the provider returns for PostID,
                // where a plain unboxing cast would need the exact type.
                posts.Add(new Post { PostID = Convert.ToUInt32(row["PostID"]), Title = (string)row["Title"] });
            }
            return posts;
        }
    }

    /// <summary>
    /// The library's example: adds one post for each title given, then prints every stored post.
    /// Without an alpha.config in the working folder it writes one that names the SQLite provider.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Only a missing file is written; an existing alpha.config, such as one a test put in
            // place, is used as it is.
            if (!File.Exists(AlphaConfiguration.ConfigFilePath))
            {
                AlphaConfiguration config = new AlphaConfiguration();
                config.ConnectionString = "Data Source=blog.db";
                config.DBProvider = "Alpha.DataBase.SQLiteProvider";
                config.DBProviderAssembly = AlphaConfiguration.DefualtProviderAssembly;
                AlphaConfiguration.CreateConfigFile(AlphaConfiguration.ConfigFilePath, config);
            }

            PostRepository posts = new PostRepository();
            posts.CreateTable();
            foreach (string title in args)
            {
                posts.Add(new Post { Title = title });
            }
            foreach (Post post in posts.GetList())
            {
                Console.WriteLine(post.PostID + ": " + post.Title);
            }
        }
    }
}
