using System;
using System.IO;
using UnityEngine;

namespace ProfilePersistence {
    /// <summary>
    /// Loads and saves the profile through a local file with a backup copy and through the platform
    /// cloud; local loading is synchronous while cloud text arrives later and is parsed on its own.
    /// </summary>
    public class ProfilePersistenceController {
        /// <summary>
        /// Static, so the playtime baseline is shared by every controller instance; each save adds
        /// only the seconds since the previous save, not since startup.
        /// </summary>
        private static float mLastSavedSessionLength = 0f;
        
        public enum LoadResult {
            Ok,
            UnableToConnect,
            FileMissing,
            FileCorrupted,
            UnableToSerialize,
        }
        
        private enum LocalProfileType {
            Normal,                         //File saved when player score is saving data
            Backup,                         //Backup file created to decrease a chance of losing player proress saving
        }

        private LocalLoader mLocalLoader;
        private CloudLoader mCloudLoader;
        private Encryptor mEncryptor;
        private ProfileSerializer mProfileSerializer;

        private Action<ProfileLoadRequest> OnCloudLoadComplete;

        public ProfilePersistenceController() {
            mLocalLoader = new LocalLoader();
            mCloudLoader = new CloudLoader();
            mEncryptor = new Encryptor();
            mProfileSerializer = new ProfileSerializer();
        }
        
        /// <summary>
        /// Initially, controller will attempt to perform profile load from local file system.
        /// That'll me happening SYNCHRONOUSLY.
        /// In case if there's no local file, or IO access failed - load request will be stored as failed.
        /// </summary>
        public void LoadProfile(out ProfileLoadRequest outLocalRequest) {
            // The request is always returned with status Completed or Failed; the backup is tried
            // only when the normal file did not load.
            ProfileLoadRequest _localLoadRequest = new ProfileLoadRequest(ProfileLoadRequest.Type.Local);

            PlayerProfile playerProfile;
            //Start localloader request
            LoadResult loadResult = GetLocalProfile(LocalProfileType.Normal, out playerProfile);

            if (loadResult != LoadResult.Ok) {
                PlayerProfile backupPlayerProfile;
                //Local load request failed,  let's attempt backup-profile now
                LoadResult backupLoadResult = GetLocalProfile(LocalProfileType.Backup, out backupPlayerProfile);

                if (backupLoadResult == LoadResult.Ok) {
                    _localLoadRequest.profile = backupPlayerProfile;
                    _localLoadRequest.isBackup = true;
                    _localLoadRequest.status = ProfileLoadRequest.Status.Completed;
                } else {
                    // The reason reported is the normal file's failure, not the backup's, so a
                    // missing backup still reads as whatever went wrong with the main file.
                    _localLoadRequest.status = ProfileLoadRequest.Status.Failed;
                    _localLoadRequest.failReason = loadResult;
                }
            } else {
                //Normal profile loaded, backup is not needed
                _localLoadRequest.profile = playerProfile;
                _localLoadRequest.status = ProfileLoadRequest.Status.Completed;
            }

            outLocalRequest = _localLoadRequest;
        }
        
        /// <summary>
        /// Call to simply convert a file string to player profile.
        /// Saving mechanics is not affected by this call.
        /// </summary>
        /// <param name="iFileText"></param>
        /// <returns></returns>
        public ProfileLoadRequest ParseCloudFile(string iFileText) {
            //Let's create cloud sava load request, while info is getting loaded
            ProfileLoadRequest _cloudLoadRequest = new ProfileLoadRequest(ProfileLoadRequest.Type.Cloud);

            // Null or empty cloud text counts as FileMissing rather than corruption, so the caller
            // keeps the local profile without treating this as an error.
            if (string.IsNullOrEmpty(iFileText)) {
                //Cloud save file is null suddenly, as the connection was successful? (snapshots are empty) That's ok, grab back local profile
                //Client is possibly not yet connected (did not signed into google play/game center)
                _cloudLoadRequest.status = ProfileLoadRequest.Status.Failed;
                _cloudLoadRequest.failReason = LoadResult.FileMissing;
                return _cloudLoadRequest;
            }

            string _fileSavedString;

            //Now, if cloud load was completed successfully, we need to check if that's an encrypted string or just the plain
            //formatted xml file (as local file does)
            if (CheckFileEncrypted(iFileText)) {
                // Text not starting with the XML declaration is taken as encrypted; a failed
                // decrypt stops here before deserialization is attempted.
                bool decryptResult = mEncryptor.Decrypt(iFileText, out _fileSavedString);

                if (!decryptResult) {
                    _cloudLoadRequest.status = ProfileLoadRequest.Status.Failed;
                    _cloudLoadRequest.failReason = LoadResult.FileCorrupted;
                    return _cloudLoadRequest;
                }
            } else {
                _fileSavedString = iFileText;
            }

            PlayerProfile deserializedProfile;

            //We're getting cloud save file, so let's load player profile
            bool desResult = mProfileSerializer.DeserializeProfile(_fileSavedString, out deserializedProfile);

            //Deserialization is clear, let's mark load request as completed, and also assign load data, possibly doing some validation checks 
            //prior to assignment
            if (desResult) {
                _cloudLoadRequest.status = ProfileLoadRequest.Status.Completed;
                _cloudLoadRequest.profile = deserializedProfile;
                return _cloudLoadRequest;
            }

            _cloudLoadRequest.status = ProfileLoadRequest.Status.Failed;
            _cloudLoadRequest.failReason = LoadResult.UnableToSerialize;
            return _cloudLoadRequest;
        }

        /// <summary>
        /// Attempt to save specified player profile.
        /// Saving performed via two pipelines (file/cloud) one after another.
        /// Cloud saving is skipped when only a local save is requested.
        /// </summary>
        public void SaveProfile(PlayerProfile iProfile, bool iOnlyLocal) {
            //UTC is the same as GMT actually :3. GMT+0
            iProfile.mModificationTimestamp = DateTimeOffset.UtcNow;

            //Update total playtime: calculate the session length, adjust player profile
            float currentSessionLength = TimeManager.realTimeSinceStartup;
            // Example: saves at 300 s and then 420 s since startup add 120 s, which is 2 minutes
            // of playtime, and move the baseline to 420.
            float currentSessionTime = currentSessionLength - mLastSavedSessionLength;
            mLastSavedSessionLength = currentSessionLength;
            // Playtime is stored in minutes, so the difference in seconds is divided by 60.
            iProfile.totalPlayTimeMinutes += currentSessionTime / 60;

            string profileString = mProfileSerializer.SerializeProfile(iProfile);

            // The serialized text is passed on as is, so saved files start with the XML
            // declaration and CheckFileEncrypted reads them back as plain text.
            string encryptedString = profileString;

            //Attempt to perform local file saving
            try {
                // A failure in local saving is only logged, so the cloud save below is still
                // attempted.
                mLocalLoader.Save(encryptedString);
            }
            catch (Exception e) {
                Debug.LogError("Unable to save local profile with exception message:\n" + e.Message);
            }
            
            // The cloud save needs a signed-in player and snapshots already loaded once; a
            // local-only request skips it.
            if (PlatformGameService.isPlayerConnected && PlatformGameService.firstTimeSnapShotsLoaded && !iOnlyLocal) {
                try {
                    PlatformGameService.TrySaveGame(encryptedString);
                }
                catch (Exception e) {
                    Debug.LogError("Unable to save cloud profile with exception message:\n" + e.Message);
                }
            }
        }

        private LoadResult GetLocalProfile(LocalProfileType iProfileType, out PlayerProfile outPlayerProfile) {
            outPlayerProfile = null;
            // Maps the profile kind to the loader's file kind; only Normal picks the main file and
            // anything else reads the backup.
            string localLoaderString = mLocalLoader.Load(iProfileType == LocalProfileType.Normal ? LocalLoader.LoadingType.Normal : LocalLoader.LoadingType.Backup);

            // A missing or empty file is reported as FileMissing, and the out profile stays null.
            if (string.IsNullOrEmpty(localLoaderString)) {
                //Nothing to load man, skipping this request, no file is an ok solution.
                return LoadResult.FileMissing;
            }

            string _fileSavedString;

            //We need to check if that's an encrypted string or just the plain
            //formatted xml file
            if (CheckFileEncrypted(localLoaderString)) {
                bool decryptResult = mEncryptor.Decrypt(localLoaderString, out _fileSavedString);

                if (!decryptResult) {
                    return LoadResult.FileCorrupted;
                }
            } else {
                _fileSavedString = localLoaderString;
            }

            PlayerProfile deserializedProfile;

            //We're getting local save file, so let's load player profile
            bool desResult = mProfileSerializer.DeserializeProfile(_fileSavedString, out deserializedProfile);

            //Deserialization is clear, let's assign loaded profile
            if (desResult) {
                outPlayerProfile = deserializedProfile;
                return LoadResult.Ok;
            }

            return LoadResult.UnableToSerialize;
        }

        /// <summary>
        /// Only the exact prefix "&lt;?xml" counts as plain; anything else, including leading
        /// whitespace or a byte order mark, is sent to the decryptor.
        /// </summary>
        private bool CheckFileEncrypted(string iFileString) {
            return !iFileString.StartsWith("<?xml");
        }
    }
}
