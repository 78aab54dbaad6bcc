using System;
using System.IO;
using UnityEngine;

namespace ProfilePersistence
{
    /// <summary>
    /// Reads and writes the profile text in the persistent data folder. Every save first turns the
    /// previous file into the backup, so one bad write can be recovered from the backup; after the
    /// backup was read in place of a damaged file, the next save keeps that backup.
    /// </summary>
    public class LocalLoader
    {
        private const string ProfileFileName = "profile.xml";
        private const string BackupFileName = "profile_backup.xml";
        private bool mBackupRead;

        public enum LoadingType
        {
            Normal,
            Backup,
        }

        /// <summary>
        /// Returns the file text, or null when the file is missing or cannot be read.
        /// </summary>
        public string Load(LoadingType iLoadingType)
        {
            string lPath = GetFilePath(iLoadingType == LoadingType.Normal ? ProfileFileName : BackupFileName);
            mBackupRead |= iLoadingType == LoadingType.Backup;
            if (!File.Exists(lPath))
            {
                return null;
            }

            try
            {
                return File.ReadAllText(lPath);
            }
            catch (Exception e)
            {
                Debug.LogError("LocalLoader: Unable to read " + lPath + " with exception message:\n" + e.Message);
                return null;
            }
        }

        public void Save(string iFileText)
        {
            string lPath = GetFilePath(ProfileFileName);
            Directory.CreateDirectory(Application.persistentDataPath);

            if (File.Exists(lPath) && !mBackupRead)
            {
                File.Copy(lPath, GetFilePath(BackupFileName), true);
            }
            mBackupRead = false;

            File.WriteAllText(lPath, iFileText);
        }

        private static string GetFilePath(string iFileName)
        {
            return Path.Combine(Application.persistentDataPath, iFileName);
        }
    }
}
