using AldeLin.Utils;
using System.Collections.Generic;
using System.IO;

namespace AldeLin.Offline
{
    /// <summary>
    /// Handles files stored for change log entries in the offline directory.
    /// </summary>
    public class OfflineFileHelper
    {
        public const string DIR_NAME = "Offline";

        private string _Dir;   //Directory where an image is found

        public OfflineFileHelper(IFileHelper fileHelper)
        {
            // The directory is created up front so later saves, lookups and deletes can assume it
            // exists.
            _Dir = fileHelper.GetOfflineDir();
            if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(_Dir))
            {
                MNPlatform.Inst.SystemFileHelper.CreateDirectory(_Dir);
            }
        }

        //Moves result file from tmp to data folder renaming to changeLogId.
        public void SaveFile(int changeLogId, string tempPath)
        {
            // Rooted paths are copied and relative ones moved; either way the target name is the
            // change log id plus the source extension, e.g. 42 and "photo.jpg" give "42.jpg".
            if (Path.IsPathRooted(tempPath))
            {
                // In case of a full file path we must copy the file instead of moving since it might be still in use.
                MNPlatform.Inst.SystemFileHelper.CopyFile(tempPath, CreateChangeLogImageFilePathWithExt(changeLogId, tempPath));
            }
            else
            {
                MNPlatform.Inst.SystemFileHelper.MoveFile(tempPath, CreateChangeLogImageFilePathWithExt(changeLogId, tempPath));
            }
        }

        //Deletes result file from data folder (e.g. when changeLog is deleted).
        public void DeleteFile(int changeLogId)
        {
            // DeleteFile returns quietly when no file is found, so calling it twice or for an id
            // without a file does nothing.
            string filePath = GetFilePath(changeLogId);

            if (filePath == null)
            {
                return;
            }

            MNPlatform.Inst.SystemFileHelper.DeleteFile(filePath);

            // Resized copies are looked up from the name of the main file, so this must run with
            // its path even though the main file is already deleted.
            foreach (string resizedFilePath in GetResizedFilePathes(filePath))
            {
                MNPlatform.Inst.SystemFileHelper.DeleteFile(resizedFilePath);
            }
        }

        /// <summary>
        /// NOTE: Only works with <see cref="SaveFile(int, string)"/> version.
        /// </summary>
        /// <param name="changeLogId"></param>
        /// <returns></returns>
        public string GetFilePath(int changeLogId)
        {
            return GetFilePath(changeLogId, false);
        }

        public string GetFilePath(int changeLogId, bool onlyReturn)
        {
            // The bare id is the file name without extension; a file without extension is
            // preferred to one with.
            string filePathPrefix = "" + changeLogId;
            string transitionalFilePath = MNPlatform.Inst.SystemFileHelper.CombinePath(_Dir, filePathPrefix);

            // With onlyReturn the path is built without touching the disk and may not exist.
            if (onlyReturn)
            {
                return transitionalFilePath;
            }

            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(transitionalFilePath))
            {
                return transitionalFilePath;
            }

            // Only the first match is used; if several "42.*" files exist, which one wins depends
            // on GetFiles order.
            List<string> files = new List<string>(MNPlatform.Inst.SystemFileHelper.GetFiles(_Dir, filePathPrefix + ".*"));
            foreach (string file in files)
            {
                // GetFiles results are combined with the directory again, which assumes they are
                // bare names rather than full paths.
                return MNPlatform.Inst.SystemFileHelper.CombinePath(_Dir, file);
            }

            return null;
        }

        /// <summary>
        /// Returns a full path to every resized variant of the file belonging to the change log.
        /// </summary>
        /// <param name="changeLogId"></param>
        /// <returns></returns>
        public List<string> GetResizedFilePathes(int changeLogId)
        {
            string filePath = GetFilePath(changeLogId, false);

            if (filePath == null)
            {
                // A missing main file gives an empty list, never null.
                return new List<string>();
            }

            return GetResizedFilePathes(filePath);
        }

        public List<string> GetResizedFilePathes(string oriFilePath)
        {
            ISystemFileHelper sfh = MNPlatform.Inst.SystemFileHelper;

            List<string> resizedPictureFileNames = new List<string>();

            string fileName_OnlyFileName = sfh.GetFileName(oriFilePath);
            string fileName_OnlyExtension = sfh.GetFileExtension(oriFilePath);
            // Resized copies are found by the "<name>_" prefix, e.g. "42.jpg" matches
            // "42_small.jpg" but also "42_1.jpg".
            string fileName_FileNameOnly = sfh.RemoveExtension(fileName_OnlyFileName, fileName_OnlyExtension);

            // The pattern also matches ids sharing the same prefix followed by an underscore,
            // never other ids like "420".
            List<string> pictureFileNames = MNPlatform.Inst.SystemFileHelper.GetFiles(_Dir, fileName_FileNameOnly + "_*");

            foreach (string resizedPictureFileName in pictureFileNames)
            {
                resizedPictureFileNames.Add(MNPlatform.Inst.SystemFileHelper.CombinePath(_Dir, resizedPictureFileName));
            }

            return resizedPictureFileNames;
        }

        //Private
        private string CreateChangeLogImageFilePathWithExt(int changeLogId, string originalName)
        {
            string path = MNPlatform.Inst.SystemFileHelper.CombinePath(_Dir, "" + changeLogId);
            string ext = MNPlatform.Inst.SystemFileHelper.GetFileExtension(originalName);
            // With no extension the path is the bare id, which matches the first lookup in
            // GetFilePath.
            if (ext.Length == 0)
            {
                return path;
            }

            return path + "." + ext;
        }

        private string CreateChangeLogImageFilePathOldWithoutExt(int changeLogId)
        {
            return string.Format("{0}\\{1}", _Dir, changeLogId);
        }

        public void DeleteAll()
        {
            // Removes files of every change log in the directory, not just one.
            MNPlatform.Inst.SystemFileHelper.DeleteAllFiles(_Dir);
        }

        public static string GetOldDirectoryPath()
        {
            return DIR_NAME;
        }

        public string GetDirectoryPath()
        {
            return _Dir;
        }
    }
}
