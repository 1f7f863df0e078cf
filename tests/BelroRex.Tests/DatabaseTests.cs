using System.Collections.Generic;
using System.IO;
using BelroRex.DatabaseModels;
using BelroRex.Utils;
using Xunit;

namespace BelroRex.Tests
{
    public class DatabaseTests
    {
        static string DatabaseFile(string folder)
        {
            // The app keeps its database under databases/SellaFen-DB in the data folder, with one
            // DB.<Table>.xml file per table beside it.
            return Path.Combine(folder, "databases", "SellaFen-DB", "DB");
        }

        [Fact]
        public void FirstStartCreatesTheDatabaseAndTheNextStartReadsItsAccount()
        {
            using (AppHost.Site(out string url, out _))
            {
                string folder = AppHost.NewFolder();
                var first = new AppHost(folder);
                Account account = first.Start(url).Account;
                Assert.Equal("localhost", account.Server);
                Assert.True(File.Exists(DatabaseFile(folder)));
                // Six tables: Account, CourseBase, Lesson, Response, Runtime and Downloads.
                Assert.Equal(6, Directory.GetFiles(Path.GetDirectoryName(DatabaseFile(folder)), "DB.*.xml").Length);
                // Going to the background stores the database, so the restart below reads the
                // account written here.
                first.OnUi(() => first.SellaFen.AppEnterBackground());

                MainView main = new AppHost(folder).Start(url);
                // The restart reads the account back from the file, so it is a different object.
                Assert.NotSame(account, main.Account);
                Assert.Equal(1, main.Mdb.TableAccount.Count);
                Assert.Equal("localhost", main.Account.Server);
            }
        }

        [Fact]
        public void DatabaseThatCannotBeOpenedIsDeletedAndTheAppEnds()
        {
            using (AppHost.Site(out string url, out _))
            {
                string folder = AppHost.NewFolder();
                Directory.CreateDirectory(Path.GetDirectoryName(DatabaseFile(folder)));
                File.WriteAllText(DatabaseFile(folder), "not a database");
                var host = new AppHost(folder);
                Assert.Equal(0, host.Execute(url));
                var dialog = host.Dialog("DatabaseErrorKey");
                // The database folder is already gone by the time the error dialog shows.
                Assert.False(Directory.Exists(Path.GetDirectoryName(DatabaseFile(folder))));
                dialog.Press(Lang.Text("Salir"));
                Assert.True(host.Exited.Wait(20000));
                Assert.Equal(0, host.ExitCode);

                // After the deletion, the next start builds a new database.
                new AppHost(folder).Start(url);
                Assert.True(File.Exists(DatabaseFile(folder)));
            }
        }

        [Fact]
        public void SaveWritesTheDirtyTablesOnlyUnlessAllAndNoDownloadCounts()
        {
            using (AppHost.Site(out string url, out _))
            {
                string folder = AppHost.NewFolder();
                MasterDB mdb = new AppHost(folder).Start(url).Mdb;
                // Save(true) writes every table. The Runtime file is then deleted, so Save(false)
                // can be seen to skip the tables that are not dirty.
                mdb.Save(true);
                string runtimeTable = DatabaseFile(folder) + ".Runtime.xml";
                File.Delete(runtimeTable);
                mdb.AddItem(new Downloads(3, "COURSE01", "L01", new List<DownloadFile> { new DownloadFile("a.js", "1", 200), new DownloadFile("b.js", "2", 404) }));

                mdb.Save(false);
                string downloads = File.ReadAllText(DatabaseFile(folder) + ".Downloads.xml");
                Assert.Contains("b.js", downloads);
                Assert.Contains("404", downloads);
                // Count is not written to the table file.
                Assert.DoesNotContain("Count", downloads);
                Assert.False(File.Exists(runtimeTable));

                mdb.Save(true);
                Assert.True(File.Exists(runtimeTable));
            }
        }

        [Fact]
        public void DatabaseMadeBeforeTheDownloadsTableGainsIt()
        {
            using (AppHost.Site(out string url, out _))
            {
                string folder = AppHost.NewFolder();
                // Builds a database with every table except Downloads.
                WinDatabase.Database old = WinDatabase.Database.CreateDatabase(DatabaseFile(folder));
                old.CreateTable<Account>("");
                old.CreateTable<CourseBase>("");
                old.CreateTable<Lesson>("");
                old.CreateTable<Response>("");
                old.CreateTable<Runtime>("");
                old.Save();

                MainView main = new AppHost(folder).Start(url);
                Assert.Equal(0, main.Mdb.TableDownloads.Count);
                Assert.Contains("BelroRex.DatabaseModels.Downloads", File.ReadAllText(DatabaseFile(folder)));
                Assert.True(WinDatabase.Database.OpenDatabase(DatabaseFile(folder), true).DoesTableExists(typeof(Downloads), ""));
            }
        }
    }
}
