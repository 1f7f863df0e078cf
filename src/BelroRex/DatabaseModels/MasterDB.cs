/*
 * Wraps a WinDatabase database file holding six typed tables and exposes them through per-type
 * add, delete and save calls. Instances come only from OpenOrCreateDB. It either creates the file
 * with all six tables or opens an existing one, then binds every Table property, and each AddItem
 * and DeleteItem overload relies on that having run. Changes stay in the tables until Save or
 * Dispose writes them. Dispose saves only dirty tables and then drops the database reference,
 * after which Save does nothing.
 */
using Logging;
using System;
using System.Collections.Generic;
using System.IO;
using WinDatabase;
using WinDatabase.Core;

namespace BelroRex.DatabaseModels
{
    internal class MasterDB : PropertyChangedCore, IDisposable
    {

        /// <summary>
        /// Null until OpenOrCreateDB sets it, and null again after Dispose; Save checks it before
        /// touching anything.
        /// </summary>
        private Database _database;
        internal Table<Account> TableAccount { get; private set; }
        internal Table<CourseBase> TableCourseBase { get; private set; }
        internal Table<Lesson> TableLesson { get; private set; }
        internal Table<Response> TableResponse { get; private set; }
        internal Table<Runtime> TableRuntime { get; private set; }
        internal Table<Downloads> TableDownloads { get; private set; }

        /// <summary>
        /// Private so callers must go through OpenOrCreateDB, which leaves every table property
        /// set.
        /// </summary>
        private MasterDB()
        {
        }

        /// <summary>
        /// Calls Save with its default, so only tables whose IsDirty flag is set are written;
        /// clearing the field makes a second Dispose do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {

            if (disposing)
            {
                if (_database != null)
                {
                    Save();
                    _database = null;
                }
            }

        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal static MasterDB OpenOrCreateDB(string dbName, string dbFolder)
        {
            MasterDB masterDB = new MasterDB();
            string pathDB = Path.Combine(dbFolder, dbName);
            // A new file gets all six tables and is saved at once, so the table layout exists on
            // disk before any rows are added.
            if (!Database.DoesDatabaseExists(pathDB))
            {
                masterDB._database = Database.CreateDatabase(pathDB);
                masterDB._database.CreateTable<Account>("");
                masterDB._database.CreateTable<CourseBase>("");
                masterDB._database.CreateTable<Lesson>("");
                masterDB._database.CreateTable<Response>("");
                masterDB._database.CreateTable<Runtime>("");
                masterDB._database.CreateTable<Downloads>("");
                masterDB._database.Save();
            }
            else
            {
                masterDB._database = Database.OpenDatabase(pathDB, true);
                // An existing file is only checked for the Downloads table, which is added and
                // saved if absent; the other five are taken as already present. The type is
                // resolved from its full name string.
                if (!masterDB._database.DoesTableExists(Type.GetType("BelroRex.DatabaseModels.Downloads"), ""))
                {
                    masterDB._database.CreateTable<Downloads>("");
                    masterDB._database.Save();
                }

            }
            // Both branches end here, binding each property to the database's table of that
            // element type.
            masterDB.TableAccount = masterDB._database.Table<Account>("");
            masterDB.TableCourseBase = masterDB._database.Table<CourseBase>("");
            masterDB.TableLesson = masterDB._database.Table<Lesson>("");
            masterDB.TableResponse = masterDB._database.Table<Response>("");
            masterDB.TableRuntime = masterDB._database.Table<Runtime>("");
            masterDB.TableDownloads = masterDB._database.Table<Downloads>("");
            return masterDB;
        }

        internal void AddItem(Account item)
        {
            TableAccount.AddItem(item);
        }
        internal void AddItem(CourseBase item)
        {
            TableCourseBase.AddItem(item);
        }
        internal void AddItem(Lesson item)
        {
            TableLesson.AddItem(item);
        }
        internal void AddItem(Response item)
        {
            TableResponse.AddItem(item);
        }
        internal void AddItem(Runtime item)
        {
            TableRuntime.AddItem(item);
        }
        internal void AddItem(Downloads item)
        {
            TableDownloads.AddItem(item);
        }

        /// <summary>
        /// Null items are ignored rather than passed to Remove; the same holds for every DeleteItem
        /// overload.
        /// </summary>
        internal void DeleteItem(Account item)
        {
            if (item != null)
            {
                TableAccount.Remove(item);
            }
        }
        internal void DeleteItem(CourseBase item)
        {
            if (item != null)
            {
                TableCourseBase.Remove(item);
            }
        }
        internal void DeleteItem(Lesson item)
        {
            if (item != null)
            {
                TableLesson.Remove(item);
            }
        }
        internal void DeleteItem(Response item)
        {
            if (item != null)
            {
                TableResponse.Remove(item);
            }
        }
        internal void DeleteItem(Runtime item)
        {
            if (item != null)
            {
                TableRuntime.Remove(item);
            }
        }
        internal void DeleteItem(Downloads item)
        {
            if (item != null)
            {
                TableDownloads.Remove(item);
            }
        }

        /// <summary>
        /// With all false, each table whose IsDirty flag is set saves itself. With all true, the
        /// per-table loop is skipped and the whole database is saved in one call.
        /// </summary>
        internal void Save(bool all = false)
        {
            if (_database != null)
            {
                try
                {
                    if (!all)
                    {
                        foreach (ITable table in _database.Tables)
                        {
                            if (table.IsDirty)
                            {
                                table.Save();
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // A failure in the per-table loop is logged and switches all on, so the save
                    // falls back to writing the whole database.
                    LogEvent.Log.Error("Saving Databases. Error: " + ex.Message);
                    all = true;
                }
                if (all)
                {
                    _database.Save();
                }
            }
        }


    }
}
