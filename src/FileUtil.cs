/*
 * Maps database records to file paths under the Unity data folder and downloads any files that are
 * missing locally. Root, set by Init, anchors most paths. Per-member folders are named after the
 * member's email, and group folders after the site or team name that the account's identity
 * selects. Path helpers create their folders on demand, and the download routines resolve paths
 * before fetching. Downloads run through ObservableWWW and report back through callbacks, and a
 * file is written only after its bytes arrive. Factory creates new files in the same layout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using MoxiEnum;
using System;
using KinmasMaster.Models;
using System.Text.RegularExpressions;
using UniRx;

public class FileUtil
{
    private const string DirectoryMotionData = "MotionData";
    private const string DirectoryVideo = "Video";
    private const string DirectoryReport = "Report";
    private const string DirectoryExercise = "Exercise";
    private const string DirectoryTemp = "Temp";
    private const string DirectoryAngleData = "AngleData";
    /// <summary>
    /// Base folder for member, group, report and temp paths. It stays null until Init runs, and
    /// string concatenation treats null as empty, so any path built before Init starts at "/".
    /// </summary>
    private static string Root;

    public static void Init()
    {
        Root = Application.dataPath;
    }

    /// <summary>
    /// Returns &lt;group dir&gt;/Exercise and creates it if needed. Site exercise files and
    /// description media sit below it, in one folder per exercise.
    /// </summary>
    private static string GetExerciseDir()
    {
        var root = GetGroupDir() + "/" + DirectoryExercise;
        if (!Directory.Exists(root))
        {
            Directory.CreateDirectory(root);
        }
        return root;
    }

    private static string GetMemberDir()
    {
        // Gets the member record by the stored member ID and uses its email as the folder name,
        // while GetReportFolder reads the email from the account info directly.
        var memberName = DBHelper.Instance.memberInfoDao.Get(KinmasPrefs.GetMemberID()).email;
        var root = Root + "/" + memberName;
        if (!Directory.Exists(root))
        {
            Directory.CreateDirectory(root);
        }
        return root;
    }

    private static string GetSelectedUserDir(string selectUserId)
    {
        Debug.Log("GetSelectedUserDir : " + selectUserId);
        // Same layout as GetMemberDir but for any member ID, so files belonging to another user
        // land in that user's email folder.
        var member = DBHelper.Instance.memberInfoDao.Get(selectUserId);
        Debug.Log("GetSelectedUserDir : " + member);
        var root = Root + "/" + member.email;
        if (!Directory.Exists(root))
        {
            Directory.CreateDirectory(root);
        }
        return root;
    }

    private static string GetGroupDir()
    {
        var root = Root + "/";
        // Site roles use the site name and user or team-manager roles use the team name. Any other
        // identity value leaves root as Root plus "/", so the group folder is then the data folder
        // itself.
        switch ((MemberIdentity)KinmasPrefs.GetAccountInfo().member_identity)
        {
            case MemberIdentity.DALNETRO:
            case MemberIdentity.SiteManager:
                {
                    var siteName = DBHelper.Instance.siteInfoDao.Get(KinmasPrefs.GetAccountInfo().site_id).site_name;
                    root += siteName;
                }
                break;
            case MemberIdentity.User:
            case MemberIdentity.TeamManager:
                {
                    var teamName = DBHelper.Instance.teamInfoDao.Get(KinmasPrefs.GetAccountInfo().team_id).team_name;
                    root += teamName;
                }
                break;
        }

        if (!Directory.Exists(root))
        {
            Directory.CreateDirectory(root);
        }
        return root;
    }

    private static string NormalizeFileName(string fileName, MoxiDeviceType type)
    {
        // Example: fileName "squat" gives "squat_<account name>-<MM-dd-yyyy_HH_mm_ss local
        // time>_<device type name>.txt". The timestamp has one-second resolution.
        fileName = string.Format("{0}_{1}-{2}_{3}.txt", fileName, GetAccountName(), DateTime.Now.ToString("MM-dd-yyyy_HH_mm_ss"), type);
        return fileName;
    }

    private static string GetAccountName()
    {
        var info = KinmasPrefs.GetAccountInfo();
        // Site roles give the site member's name, team managers the team's name and users the team
        // member's name. Other identities return an empty string, which leaves "<name>_-<time>" in
        // NormalizeFileName.
        switch ((MemberIdentity)info.member_identity)
        {
            case MemberIdentity.DALNETRO:
            case MemberIdentity.SiteManager:
                return DBHelper.Instance.siteMemberInfoDao.Get(info.site_id, KinmasPrefs.GetMemberID()).name;
            case MemberIdentity.TeamManager:
                return DBHelper.Instance.teamInfoDao.Get(info.team_id).team_name;
            case MemberIdentity.User:
                return DBHelper.Instance.teamMemberInfoDao.Get(info.team_id, KinmasPrefs.GetMemberID()).name;
        }
        return "";
    }

    public static string GetReportFolder()
    {
        // Built from the account info's email rather than GetMemberDir, giving
        // Root/<email>/Report.
        var reportDir = string.Format("{0}/{1}/{2}", Root, KinmasPrefs.GetAccountInfo().email, DirectoryReport);
        if (!Directory.Exists(reportDir))
        {
            Directory.CreateDirectory(reportDir);
        }

        return reportDir;
    }

    public static string GetAngleDataDir()
    {
        var root = GetMemberDir() + "/" + DirectoryAngleData;
        if (!Directory.Exists(root))
        {
            Directory.CreateDirectory(root);
        }

        return root;
    }

    #region Member Record

    public static string[] GetFilePath(member_record_file rf)
    {
        // Resolves each detail row of the record, looked up by member_id and record_file_id, to
        // its local path. Rows with an unknown data_type come back as empty strings.
        var dbData = DBHelper.Instance.memberRecordFileDetailDao.GetByRecordId(rf.member_id, rf.record_file_id);
        var list = new List<string>();
        foreach (var item in dbData)
        {
            list.Add(GetFilePath(item));
        }
        return list.ToArray();
    }

    public static string GetFilePath(member_record_file_detail rfd)
    {
        string dataTypeDirectory;
        // data_type picks the subfolder. Any value other than MotionData or Video returns an empty
        // string before any folder is touched.
        switch (rfd.data_type)
        {
            case (short)RecordFileDataType.MotionData:
                dataTypeDirectory = DirectoryMotionData;
                break;
            case (short)RecordFileDataType.Video:
                dataTypeDirectory = DirectoryVideo;
                break;
            default:
                return "";
        }

        var dir = string.Format("{0}/{1}", GetSelectedUserDir(rfd.member_id), dataTypeDirectory);

        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // Only the last segment of file_name is kept, so a stored remote path still maps to a flat
        // local file.
        return Path.Combine(dir, GetLocalFileName(rfd.file_name));
    }

    #endregion

    #region Site Exercise

    public static string[] GetFilePath(site_exercise_info info)
    {
        var dbData = DBHelper.Instance.siteExerciseInfoDetailDao.GetByExerciseId(info.site_id, info.site_exercise_id);
        var list = new List<string>();
        foreach (var item in dbData)
        {
            list.Add(GetFilePath(item));
        }
        return list.ToArray();
    }

    public static string GetFilePath(site_exercise_info_detail seid)
    {
        string dataTypeDirectory;
        switch (seid.data_type)
        {
            case (short)RecordFileDataType.MotionData:
                dataTypeDirectory = DirectoryMotionData;
                break;
            case (short)RecordFileDataType.Video:
                dataTypeDirectory = DirectoryVideo;
                break;
            default:
                return "";
        }

        // The folder name comes from the exercise row fetched by site_id and site_exercise_id, so
        // a changed exercise_name points these paths at a different folder.
        var exerciseName = DBHelper.Instance.siteExerciseInfoDao.Get(seid.site_id, seid.site_exercise_id).exercise_name;
        var dir = string.Format("{0}/{1}/{2}", GetExerciseDir(), exerciseName, dataTypeDirectory);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        return Path.Combine(dir, GetLocalFileName(seid.file_name));
    }

    private static string GetLocalFileName(string fileName)
    {
        // Splits on both separators, e.g. "a/b\\c.txt" gives "b\\c.txt" after the first split and
        // "c.txt" after the second. A null fileName throws NullReferenceException.
        return fileName.Split('/').Last().Split('\\').Last();
    }

    private static string GetDescriptionMediaPath(site_exercise_info info)
    {
        // Uses exercise_name from the passed object without a database lookup, and stores the
        // media under that exercise's Video folder.
        var exerciseName = info.exercise_name;
        var dir = string.Format("{0}/{1}/{2}", GetExerciseDir(), exerciseName, DirectoryVideo);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        var path = info.description_media.Split('/').Last().Split('\\').Last();
        return Path.Combine(dir, path);
    }

    #endregion

    /// <summary>
    /// Returns the local copy's length in bytes, or 0 when no file exists or the data_type is
    /// unknown. Resolving the path creates the data-type folder as a side effect.
    /// </summary>
    public static long GetFileSize(member_record_file_detail rfd)
    {
        var path = GetFilePath(rfd);
        if (File.Exists(GetFilePath(rfd)))
        {
            var info = new FileInfo(path);
            return info.Length;
        }

        return 0;
    }

    /// <summary>
    /// Same as the record overload, for site exercise details: the length in bytes, or 0.
    /// </summary>
    public static long GetFileSize(int motion_id, site_exercise_info_detail seid)
    {
        var path = GetFilePath(seid);
        if (File.Exists(GetFilePath(seid)))
        {
            var info = new FileInfo(path);
            return info.Length;
        }
        return 0;
    }

    /// <summary>
    /// Deletes each local file of a record. Missing files are logged and skipped instead of
    /// throwing.
    /// </summary>
    public static void DeleteFile(member_record_file rf)
    {
        var paths = GetFilePath(rf);
        foreach (var path in paths)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
                Debug.Log("Delete file success, path : " + path);
            }
            else
            {
                Debug.Log("Delete file is not exists, path : " + path);
            }
        }
    }

    public static void DeleteFile(site_exercise_info_detail seid)
    {
        var path = GetFilePath(seid);
        if (File.Exists(path))
        {
            File.Delete(path);
            Debug.Log("Delete file success, path : " + path);
        }
        else
        {
            Debug.Log("Delete file is not exists, path : " + path);
        }
    }

    public static void CheckDeviceUpdateFileAndDownload(device_version dv, Action<bool> onCheckComplete)
    {
        // Calls back with true at once when the stored local path still exists. Otherwise it
        // downloads file_path with spaces escaped as %20, and only the error branch reports false.
        if (CheckFileExist(dv.file_local_path))
        {
            onCheckComplete(true);
            return;
        }

        ObservableWWW.GetAndGetBytes(dv.file_path.Replace(" ", "%20"))
        .Subscribe
        (
            data =>
            {
                // The tmp folder under persistentDataPath is emptied of earlier entries before the
                // new download is written.
                string directory = Application.persistentDataPath + "/tmp";
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                else
                {
                    string[] filePaths = Directory.GetFileSystemEntries(directory);
                    foreach (string filePath in filePaths)
                    {
                        File.Delete(filePath);
                    }
                }

                string fileName = dv.file_path.Split('/').Last();
                // The local file name is CyptoUtil.SHA256 of the URL's last segment.
                string path = Path.Combine(directory, CyptoUtil.SHA256(fileName));
                FileStream fs = File.Create(path);
                fs.Write(data, 0, data.Length);
                fs.Flush();
                fs.Close();
                dv.file_local_path = path;
                // Saving the new local path to the database lets the next call skip the download
                // through CheckFileExist.
                DBHelper.Instance.deviceVersionDao.Update(dv);
                onCheckComplete(true);

            },
            error =>
            {
                onCheckComplete(false);
            }
        );
    }

    /// <summary>
    /// Returns true when every detail path already exists, and in that case the callback is never
    /// invoked. Otherwise it returns false and the callback later receives the download outcome.
    /// </summary>
    public static bool CheckFileAndDownload(member_record_file rf, Action<bool> onCheckComplete)
    {
        var downloadQueue = new Queue<member_record_file_detail>();
        var dbData = DBHelper.Instance.memberRecordFileDetailDao.GetByRecordId(rf.member_id, rf.record_file_id);
        dbData.ForEach(rfd =>
            {
                var checkPath = GetFilePath(rfd);
                Debug.Log(File.Exists(checkPath) + " " + checkPath);
                if (!File.Exists(checkPath))
                {
                    downloadQueue.Enqueue(rfd);
                }
            }
        );

        if (downloadQueue.Count > 0)
        {
            DownloadFile(downloadQueue, onCheckComplete, 0);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Downloads queued files one at a time. Each success starts the next through recursion from
    /// the subscribe callback, and onCheckComplete(true) fires once the queue is empty.
    /// </summary>
    private static void DownloadFile(Queue<member_record_file_detail> downloadQueue, Action<bool> onCheckComplete, int retryCount)
    {
        if (downloadQueue.Count > 0)
        {
            var rfd = downloadQueue.Dequeue();
            var localPath = GetFilePath(rfd);
            Debug.Log("Start download " + rfd.file_name);
            // Spaces are escaped only while retryCount is 0. Once any download in the batch fails,
            // this file and all later ones use the raw file_path.
            string downloadUrl = retryCount == 0 ? rfd.file_path.Replace(" ", "%20") : rfd.file_path;
            Debug.Log("Download URL : " + downloadUrl);
            ObservableWWW.GetAndGetBytes(downloadUrl)
            .Subscribe
            (
                data =>
                {
                    FileStream fs = File.Create(localPath);
                    fs.Write(data, 0, data.Length);
                    fs.Flush();
                    fs.Close();
                    Debug.Log(rfd.file_name + " done!");
                    DownloadFile(downloadQueue, onCheckComplete, retryCount);
                },
                error =>
                {
                    Debug.Log(error.ToString());
                    Debug.Log(rfd.file_name + " fail! Url : " + rfd.file_path);
                    // retryCount is shared by the whole batch and never reset. Counts 0, 1 and 2
                    // pass the check and become 1, 2 and 3, re-queuing the file. At 3 the check
                    // fails, and the fourth failure ends the batch with false.
                    if (retryCount++ < 3)
                    {
                        // Re-queued at the back, so the other pending files download before this
                        // one is retried.
                        downloadQueue.Enqueue(rfd);
                        DownloadFile(downloadQueue, onCheckComplete, retryCount);
                    }
                    else
                    {
                        if (onCheckComplete != null)
                        {
                            onCheckComplete(false);
                        }
                    }
                }
            );
        }
        else
        {
            onCheckComplete(true);
        }
    }

    /// <summary>
    /// Same contract as the record overload: true with no callback when all files exist, false with
    /// a later callback otherwise.
    /// </summary>
    public static bool CheckFileAndDownload(site_exercise_info info, Action<bool> onCheckComplete)
    {
        var downloadQueue = new Queue<site_exercise_info_detail>();
        var dbData = DBHelper.Instance.siteExerciseInfoDetailDao.GetByExerciseId(info.site_id, info.site_exercise_id);
        dbData.ForEach(ed =>
            {
                if (!File.Exists(GetFilePath(ed)))
                {
                    downloadQueue.Enqueue(ed);
                }
            }
        );

        if (downloadQueue.Count > 0)
        {
            DownloadFile(downloadQueue, onCheckComplete, 0);
            return false;
        }
        return true;
    }

    private static void DownloadFile(Queue<site_exercise_info_detail> downloadQueue, Action<bool> onCheckComplete, int retryCount)
    {
        if (downloadQueue.Count > 0)
        {
            var ed = downloadQueue.Dequeue();
            var localPath = GetFilePath(ed);
            Debug.Log("Start download " + ed.file_name);
            // Unlike the record version, the URL is used as stored, with no space escaping.
            ObservableWWW.GetAndGetBytes(ed.file_path)
            .Subscribe
            (
                data =>
                {
                    FileStream fs = File.Create(localPath);
                    fs.Write(data, 0, data.Length);
                    fs.Flush();
                    fs.Close();
                    Debug.Log(ed.file_name + " done!");
                    DownloadFile(downloadQueue, onCheckComplete, retryCount);
                },
                error =>
                {
                    Debug.Log(error.ToString());
                    Debug.Log(ed.file_name + " fail! Url : " + ed.file_path);
                    // Same batch-wide retry budget: three re-queues, then false.
                    if (retryCount++ < 3)
                    {
                        downloadQueue.Enqueue(ed);
                        DownloadFile(downloadQueue, onCheckComplete, retryCount);
                    }
                    else
                    {
                        onCheckComplete(false);
                    }
                }
            );
        }
        else
        {
            onCheckComplete(true);
        }
    }

    public static bool CheckFileExist(string path)
    {
        // Null and empty paths count as missing, so an unset file_local_path triggers a download.
        return path != null && path != "" && File.Exists(path);
    }

    public static void GetLogo(string downloadPath, Action<Texture2D> onComplete)
    {
        // Loads logo.png from the group folder when it is present. Otherwise it downloads
        // downloadPath, caches the bytes there and builds the texture from them. A failed download
        // yields null.
        var logoPath = GetGroupDir() + "/logo.png";
        if (CheckFileExist(GetGroupDir() + "/logo.png"))
        {
            var data = File.ReadAllBytes(logoPath);
            // The 1024x1024 size is only a starting value, because LoadImage resizes the texture
            // to the decoded image.
            var texture = new Texture2D(1024, 1024, TextureFormat.ARGB32, false);
            texture.LoadImage(data);
            texture.Apply();
            onComplete(texture);
            return;
        }


        ObservableWWW.GetAndGetBytes(downloadPath)
        .Subscribe
        (
            data =>
            {
                File.WriteAllBytes(logoPath, data);
                var texture = new Texture2D(1024, 1024, TextureFormat.ARGB32, false);
                texture.LoadImage(data);
                texture.Apply();
                onComplete(texture);
            },
            error =>
            {
                onComplete(null);
            }
        );
    }

    public static void CheckDescriptionMediaAndDownload(site_exercise_info info, Action<bool, string> onCheckComplete)
    {
        // Reports (true, path) for a cached copy or a finished download, and (false, "") on a
        // download error.
        var localPath = GetDescriptionMediaPath(info);
        if (CheckFileExist(localPath))
        {
            onCheckComplete(true, localPath);
            return;
        }

        ObservableWWW.GetAndGetBytes(info.description_media)
        .CatchIgnore((Exception e) =>
        {
            onCheckComplete(false, "");
        })
        .Subscribe
        (
            data =>
            {
                File.WriteAllBytes(localPath, data);
                onCheckComplete(true, localPath);
            });
    }

    public static string CharacterValidation(string str)
    {
        return Regex.Replace(str, @"[^\w\.@-]", "");
    }

    /// <summary>
    /// Creates new files in the same folder layout and returns open streams that the caller must
    /// close. File.Create truncates any existing file of the same name.
    /// </summary>
    public class Factory
    {
        public static FileStream CreateFile(MoxiDeviceType type, string fileName)
        {
            var motionDataDir = string.Format("{0}/{1}", GetMemberDir(), DirectoryMotionData);
            if (!Directory.Exists(motionDataDir))
            {
                Directory.CreateDirectory(motionDataDir);
            }
            var filePath = string.Format("{0}/{1}", motionDataDir, NormalizeFileName(fileName, type));
            return File.Create(filePath);
        }

        /// <summary>
        /// Same as CreateFile but under the selected user's MotionData folder, while the file name
        /// still carries the logged-in account's name.
        /// </summary>
        public static FileStream CreateEvaluationFile(MoxiDeviceType type, string fileName, string selectUserId)
        {
            var motionDataDir = string.Format("{0}/{1}", GetSelectedUserDir(selectUserId), DirectoryMotionData);
            if (!Directory.Exists(motionDataDir))
            {
                Directory.CreateDirectory(motionDataDir);
            }
            var filePath = string.Format("{0}/{1}", motionDataDir, NormalizeFileName(fileName, type));
            return File.Create(filePath);
        }

        public static FileStream CreateExerciseFile(MoxiDeviceType type, string exName)
        {
            // The file goes under <group>/Exercise/<exName>/MotionData, and exName also starts the
            // file name.
            var motionDataDir = string.Format("{0}/{1}/{2}", GetExerciseDir(), exName, DirectoryMotionData);
            if (!Directory.Exists(motionDataDir))
            {
                Directory.CreateDirectory(motionDataDir);
            }
            var filePath = string.Format("{0}/{1}", motionDataDir, NormalizeFileName(exName, type));
            return File.Create(filePath);
        }

        public static FileStream CreateSetupFile()
        {
            // Each call deletes the files, but not the subfolders, in Root/Temp and then creates a
            // GUID-named .exe file, so files from earlier calls are removed.
            var dir = string.Format("{0}/{1}", FileUtil.Root, DirectoryTemp);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            else
            {
                string[] filePaths = Directory.GetFiles(dir);
                foreach (string oldFilePath in filePaths)
                {
                    File.Delete(oldFilePath);
                }
            }
            var filePath = string.Format("{0}/{1}.exe", dir, KinmasUtil.CreateGUID());
            return File.Create(filePath);
        }

        public static StreamWriter CreateAngleDataFile(string fileName)
        {
            // fileName is used as given, with no timestamp or account suffix. An existing file is
            // overwritten.
            return File.CreateText(Path.Combine(GetAngleDataDir(), fileName));
        }
    }
}
