/*
 * Downloads single content files for named subgroups and keeps a lock-protected list of cancelled
 * groups and subgroups that suppresses later downloads. DownloadFile checks that list, downloads,
 * sets the entry's Status (-1 cancelled, 200 done, 490 failed) and, on success, records the path
 * and version in the matching CourseBase of MainView's course-base table. Cancel adds names to the
 * list, IsCanceledGroup queries it and CancelResetGroup removes names by prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Logging.LogEvent;

namespace BelroRex
{
    class BackDownloader : IDisposable
    {
        /// <summary>
        /// Holds whole subgroup names or group prefixes; every access locks on the list itself.
        /// </summary>
        List<string> CancelSubGroups;
        internal BackDownloader()
        {
            CancelSubGroups = new List<string>();
        }
        //----------------------------------------------------------------
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        //--------------------------------------------------------------------
        internal void DownloadFile(DatabaseModels.DownloadFile dfile, string subgroup)
        { // SubGroup = Prioridad002-Course004-Demo006-COURSECODE01K00201
            // This stays the outcome unless the download succeeds; an exception from the download
            // also leaves 490.
            int status = 490;
            string file = dfile.File;
            try
            {
                // An empty path returns before Status is assigned, so the entry keeps its previous
                // Status.
                if( string.IsNullOrEmpty(file))
                    return;
                try
                {
                    // The group is the text before the first hyphen; a subgroup without a hyphen
                    // makes Substring throw, and the empty catch treats that as not cancelled, so
                    // the download goes ahead.
                    string group = subgroup.Substring(0, subgroup.IndexOf("-"));
                    lock (CancelSubGroups)
                    {
                        for (int k = 0; k < CancelSubGroups.Count; k++)
                        {
                            // A match on either the whole subgroup or just its group marks the
                            // file -1 and skips the download.
                            if (CancelSubGroups[k] == group || CancelSubGroups[k] == subgroup)
                            {
                                dfile.Status = -1;
                                return;
                            }
                        }
                    }
                }
                catch { }
                if (ContentDownloader.Download(file))
                    status = 200;
            }
            catch (Exception ex)
            {
                Log.Error("BackDownloadFile " + subgroup + " - " + file + " - " + ex.Message);
            }
            dfile.Status = status;
            // Only successful downloads are recorded; the .js override below sets 200 without
            // creating a content-file record.
            if (status == 200)
                AddOrUpdateContentFile(dfile.File, dfile.Version);
            else if (dfile.File.EndsWith(".js") && dfile.File.Contains("/vocon")) // Si no existiera el fichero de script VOCODE no marca error, se generará en tiempo de ejecucion
                dfile.Status = 200;
        }

        //--------------------------------------------------------------------
        internal bool IsCanceledGroup(string subgroup)
        { // SubGroup = Prioridad002-Course004-Demo006-COURSECODE01K00201
            if (string.IsNullOrEmpty(subgroup))
                return false;
            // Unlike DownloadFile, a subgroup without a hyphen throws here to the caller.
            string group = subgroup.Substring(0, subgroup.IndexOf("-"));
            lock (CancelSubGroups)
            {
                for (int k = 0; k < CancelSubGroups.Count; k++)
                {
                    if (CancelSubGroups[k] == group || CancelSubGroups[k] == subgroup)
                        return true;
                }
            }
            return false;
        }

        //--------------------------------------------------------------------
        internal void CancelResetGroup(string group)
        {
            lock (CancelSubGroups)
            {
                for (int k = 0; k < CancelSubGroups.Count; k++)
                {
                    // This is a prefix match, so resetting "Prioridad00" also removes
                    // "Prioridad002" and all its subgroups; k-- rechecks the slot that the next
                    // item shifted into.
                    if (CancelSubGroups[k].StartsWith(group)) 
                    {
                        CancelSubGroups.RemoveAt(k);
                        k--;
                    }
                }
            }
        }

        //--------------------------------------------------------------------
        internal void Cancel(string subGroup)
        {
            if (string.IsNullOrEmpty(subGroup))
                return;
            lock (CancelSubGroups)
            {
                // Duplicates are ignored, so a single reset clears a name however often it was
                // cancelled.
                if (!CancelSubGroups.Contains(subGroup))
                    CancelSubGroups.Add(subGroup);
            }
        }

        //--------------------------------------------------------------------
        // Un fichero que haya iniciado se guarda siempre
        private void AddOrUpdateContentFile(string file, string crc, bool save = false)
        {
            try
            {
                string courseBaseCode = "dexwaycloud";
                // This runs for every path, so a path shorter than the prefix throws and is only
                // logged.
                string fileName = file.Substring("dexwaycloud/".Length);
                if (!file.StartsWith("dexwaycloud/"))
                {
                    // Other paths take the eight characters at index 5 as the code and keep the
                    // text from index 14, so "abcd/COURSE01/lesson/a.js" gives "COURSE01" and
                    // "lesson/a.js".
                    courseBaseCode = file.Substring(5, 8); // 8 = CourseBase.Code.Length
                    fileName = file.Substring(14); // 8 + 1 + courseVersionCode.Length(4) + / 
                }
                var tblCourseBase = MainView._this.Mdb.TableCourseBase;
                DatabaseModels.CourseBase courseBase = null;
                try
                {
                    if (tblCourseBase.Count > 0)
                        courseBase = tblCourseBase.Where(s => s.Code == courseBaseCode).Single();
                }
                catch { }
                if (courseBase == null)
                {
                    courseBase = new DatabaseModels.CourseBase();
                    courseBase.Code = courseBaseCode;
                    tblCourseBase.AddItem(courseBase);
                }
                DatabaseModels.ContentFile contentFile = FindContentFileByFileName(fileName, courseBase.ContentFiles);
                if (contentFile == null)
                {
                    contentFile = new DatabaseModels.ContentFile();
                    contentFile.Path = fileName;
                    // The download's version string is what gets stored as Crc.
                    contentFile.Crc = crc;
                    courseBase.ContentFiles.Add(contentFile);
                }
                else
                    contentFile.Crc = crc;
                // DownloadFile never passes save, so its updates go through Updated rather than
                // Save.
                if (save) tblCourseBase.Save(); else tblCourseBase.Updated();
            }
            catch (Exception ex)
            {
                Log.Error("Saving (back) ContentFile error: " + ex.Message);
            }
        }
        //--------------------------------------------------------------------
        private DatabaseModels.ContentFile FindContentFileByFileName(string fileName, List<DatabaseModels.ContentFile> contentFiles)
        {
            try
            {
                // The path comparison is exact and case-sensitive; a null list or any exception
                // returns null.
                foreach (var contentFile in contentFiles)
                {
                    if (fileName.Equals(contentFile.Path))
                        return contentFile;
                }
            }
            catch { }
            return null;
        }

    }
}
