/*
 * Owns the ISaveState that other managers fill and read through the load and save events, and
 * stores it both as a local file per schema version and, when logged in, on the backend. Load
 * applies any new admin edits, reads the local file, then picks local or remote by timestamps,
 * one-shot override flags and optionally seconds played. It then fires the load-started, late-load
 * and load-finished events in that order. Save only marks a save as pending; Update starts DoSave
 * once the cooldown since the last save has passed, and DoSave stamps the state, lets listeners
 * write into it, refuses to overwrite a disk save with more seconds played, then writes locally
 * and remotely.
 */
using System;
using System.Text;
using System.Collections.Generic;

using UnityEngine;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using I2.Loc;
using IdleEngine.Models;

namespace IdleEngine.Modules {
    public class SaveManager : Singleton<SaveManager> {

        /// <summary>
        /// Bucket names passed to ValueOrDefault and SetValue; PlayerManager uses the same
        /// "general" string literally.
        /// </summary>
        public const string GeneralBucket = "general";
        public const string TeammateBucket = "teammate_data";
        public const string ItemLogBucket = "item_log";
        public const string LiveEventBucket = "live_events";

        public ISaveState SaveState { get; set; }

        public bool LoadingFinished { get; protected set; }
        public bool IsLoading { get; protected set; }
        public bool IsSaving { get; protected set; }
        public Action<ISaveState> OnSaveStateLoadStarted;
        public Action<ISaveState> OnSaveStateLoadLateLoad;
        public Action<ISaveState> OnSaveStateLoadFinished;
        public Action<ISaveState> OnSaveStateSaveStarted;
        public Action<ISaveState> OnSaveStateSaveFinished;
        private float lastSaveTime;
        private bool isNormalSavePending;
        private bool isImportantSavePending;
        /// <summary>
        /// Seconds since the last save before a pending save may run: with lastSaveTime 100, an
        /// important save runs once Time.time passes 103 and a normal one once it passes 110.
        /// </summary>
        private const float NORMAL_SAVE_COOLDOWN = 10.0f;
        private const float IMPORTANT_SAVE_COOLDOWN = 3.0f;

        /// <summary>
        /// DoSave has no yield other than yield break, so StartCoroutine runs it to completion in
        /// this frame; if it bails out early, the pending flags stay set and it is retried on the
        /// next frame.
        /// </summary>
        void Update() {
            if ((isImportantSavePending && Time.time > lastSaveTime + IMPORTANT_SAVE_COOLDOWN) ||
                (isNormalSavePending && Time.time > lastSaveTime + NORMAL_SAVE_COOLDOWN)) {
                StartCoroutine(DoSave(false));
            }
        }

        // Since one can change clocks to spoof time, accurate time comes from the server when the user logs in.
        public DateTime? AdminTime { get; protected set; }
        // the admin message is displayed to the user on next login, but is not saved
        public string AdminMessage { get; set; }
        // the admin grants item amounts on next login
        public Dictionary<string, double> AdminGrants { get; protected set; }

        /// <summary>
        /// Saving on pause opens the local file without async I/O so the write is not left pending
        /// when the app is suspended.
        /// </summary>
        void OnApplicationPause(bool isPaused) {
            if (isPaused) {
                StartCoroutine(DoSave(true));
            }
        }

        /// <summary>
        /// The IsLoading guard turns a second Load during a load into a no-op.
        /// </summary>
        public void Load() {
            if (IsLoading) {
                return;
            }
            IsLoading = true;
            LoadingFinished = false;

            if (UseCloudBackend()) {
                Dictionary<string, PlayFab.ClientModels.UserDataRecord> result = BackendManager.instance.playfabUserData;
                // Admin edits run before the local file is read, so an admin reset or restore
                // changes the file on disk first.
                if (result != null && result.ContainsKey("admin_edits")) {
                    LoadAdminEdits(result);
                }

                // Local seconds played and timestamp are captured now, because SaveState may be
                // replaced by the remote copy below.
                LoadLocalSave(true);
                double secondsPlayed = GetSecondsPlayedFromSave(SaveState);
                DateTime? saveStateTimestamp = SaveState.GetTimeStamp();

                // The remote copy starts as an empty copy of the same state type; with no backend
                // data its timestamp stays null and no remote is considered present.
                ISaveState remoteSave = SaveState.CreateEmptyCopy();
                if (result != null) {
                    remoteSave.ImportFromDict(result);
                }
                DateTime? remoteSaveTime = remoteSave.GetTimeStamp();
                double secondsPlayedRemote = GetSecondsPlayedFromSave(remoteSave);

                bool sameUser = false;
                bool hasRemote = remoteSaveTime != null;
                bool useSeconds = ConfigManager.instance.UseSecondsPlayedToPickSave;

                if (hasRemote && !sameUser) {
                    EditorLog.Log("Found remote save, loading...");

                    // localOverride is set by ClearSave and RestoreSave. The local save is
                    // restamped with backend time and rewritten, and the flag is deleted, so it
                    // applies to a single load.
                    if (PlayerPrefs.GetInt("localOverride") == 1) {
                        // Force local savegame data
                        EditorLog.Log("Savegame local override -- choosing local");
                        SaveState.SetTimeStamp(BackendManager.instance.GetTime(true, false, false));
                        SaveLocalSave(true);
                        PlayerPrefs.DeleteKey("localOverride");
                    } else if (PlayerPrefs.GetInt("remoteOverride") == 1) {
                        // Even when remote is forced, a local save with more seconds played wins
                        // if UseSecondsPlayedToPickSave is on.
                        if (useSeconds && secondsPlayed > secondsPlayedRemote) {
                            EditorLog.LogWarning("Savegame conflict -- remoteOverride true BUT secondPlayedLocal: " + secondsPlayed.ToString() + " > secondPlayedRemote: " + secondsPlayedRemote.ToString() + "! -- choosing local");
                            AnalyticsManager.instance.TagEvent("Load Save Issue", new Dictionary<string, object>() { { "Type", "Picking More SecondsPlayed A" } }, 0L);
                        } else {
                            EditorLog.Log("Savegame local override -- choosing remote");
                            SaveState = remoteSave;
                            SaveLocalSave(true);
                        }
                        PlayerPrefs.DeleteKey("remoteOverride");
                    } else {
                        // Local counts as newer only when it is at least 1 s ahead: local 12:00:05
                        // vs remote 12:00:00 keeps local, unless seconds played are compared and
                        // local has fewer (100 vs 200), in which case remote wins.
                        if (saveStateTimestamp != null && (saveStateTimestamp.Value.Subtract(remoteSaveTime.Value)).TotalSeconds >= 1) {
                            if (useSeconds && secondsPlayed < secondsPlayedRemote) {
                                EditorLog.LogWarning("Savegame conflict -- Local: " + saveStateTimestamp.Value.ToString("O") + " Remote: " + remoteSaveTime.Value.ToString("O") + " BUT secondPlayedLocal: " + secondsPlayed.ToString() + " < secondPlayedRemote: " + secondsPlayedRemote.ToString() + "! -- choosing remote");
                                SaveState = remoteSave;
                                AnalyticsManager.instance.TagEvent("Load Save Issue", new Dictionary<string, object>() { { "Type", "Picking More SecondsPlayed B" } }, 0L);
                            } else {
                                EditorLog.Log("Savegame conflict -- Local: " + saveStateTimestamp.Value.ToString("O") + " Remote: " + remoteSaveTime.Value.ToString("O") + " -- choosing local");
                            }
                        } else if (saveStateTimestamp != null && (remoteSaveTime.Value.Subtract(saveStateTimestamp.Value)).TotalSeconds >= 1) {
                            if (useSeconds && secondsPlayed > secondsPlayedRemote) {
                                EditorLog.LogWarning("Savegame conflict -- Local: " + saveStateTimestamp.Value.ToString("O") + " Remote: " + remoteSaveTime.Value.ToString("O") + " BUT secondPlayedLocal: " + secondsPlayed.ToString() + " > secondPlayedRemote: " + secondsPlayedRemote.ToString() + "! -- choosing local");
                                AnalyticsManager.instance.TagEvent("Load Save Issue", new Dictionary<string, object>() { { "Type", "Picking More SecondsPlayed C" } }, 0L);
                            } else {
                                EditorLog.Log("Savegame conflict -- Local: " + saveStateTimestamp.Value.ToString("O") + " Remote: " + remoteSaveTime.Value.ToString("O") + "  -- choosing remote");
                                SaveState = remoteSave;
                            }

                        } else if (saveStateTimestamp != null) {
                            EditorLog.Log("No savegame conflict. Loading from disk...");
                        } else {
                            EditorLog.Log("No savegame conflict. Loading from remote...");
                            SaveState = remoteSave;
                        }
                    }
                } else {
                    EditorLog.Log("No remote save, loading...");
                }

                // Grants are applied after loading finishes, so they add to the inventory just
                // read from the save rather than being overwritten by it.
                FinishLoading();

                if (AdminGrants != null) {
                    GrantAdminEdits();
                }

                // Reference comparison: true only when the remote copy was the one picked above.
                if (BackendManager.instance.launchedFromScratchOnDevice && SaveState == remoteSave) {
                    //recreate another experiment group since it loaded data that shouldn't have been there
                    BackendManager.instance.RedoExperimentGrouping();
                }
            } else {
                LoadLocalSave(true);
                FinishLoading();
            }
        }

        /// <summary>
        /// Listeners run in three waves, so late-load handlers can rely on what load-started
        /// handlers set up. LoadingFinished becomes true only after all of them, which also lets
        /// DoSave proceed.
        /// </summary>
        void FinishLoading() {
            if (OnSaveStateLoadStarted != null) {
                OnSaveStateLoadStarted(SaveState);
            }
            if (OnSaveStateLoadLateLoad != null) {
                OnSaveStateLoadLateLoad(SaveState);
            }
            if (OnSaveStateLoadFinished != null) {
                OnSaveStateLoadFinished(SaveState);
            }

            LoadingFinished = true;
            IsLoading = false;
        }

        void LoadAdminEdits(Dictionary<string, PlayFab.ClientModels.UserDataRecord> result) {
            EditorLog.Log("Found admin edits...");
            string adminEdits = result["admin_edits"].Value;
            object deserializedAdminEdit;
            if (PlayFab.Json.PlayFabSimpleJson.TryDeserializeObject(adminEdits, out deserializedAdminEdit)) {
                // Set whenever the JSON parses, even if the edit turns out to be one already
                // applied.
                BackendManager.instance.clearAdminEdits = true;

                DateTime lastEdit;
                IDictionary<string, object> edits = deserializedAdminEdit as IDictionary<string, object>;
                // MinValue as the default means the first edit ever seen counts as new.
                DateTime lastSeenEdit = DateTime.MinValue;

                string lastEditDateStr = PlayerPrefs.GetString("lastAdminEdits");
                if (!string.IsNullOrEmpty(lastEditDateStr) &&
                    DateTime.TryParse(lastEditDateStr, out lastEdit)) {
                    lastSeenEdit = lastEdit;
                }

                // AdminTime is set from "ts" whether or not the edit is new, and is exposed as the
                // server-side time.
                if (edits.TryGetValue("ts", out deserializedAdminEdit) &&
                    DateTime.TryParse((string)deserializedAdminEdit, out lastEdit)) {
                    AdminTime = lastEdit;
                }

                // Edits apply only once: with 10:00 stored as last seen and ts 11:00 they apply
                // and 11:00 is stored, so the next load with the same ts skips them.
                if (AdminTime != null && lastSeenEdit < AdminTime.Value) {
                    if (edits.TryGetValue("msg", out deserializedAdminEdit)) {
                        AdminMessage = (string)deserializedAdminEdit;
                    }

                    // Reset takes precedence; "restore" is only read when no true "reset" is
                    // present. Its value is used as the backup file extension.
                    if (edits.TryGetValue("reset", out deserializedAdminEdit) &&
                        Convert.ToBoolean(deserializedAdminEdit)) {

                        EditorLog.Log("Admin delete game...");

                        ClearSave(true);
                    } else if (edits.TryGetValue("restore", out deserializedAdminEdit)) {

                        EditorLog.Log("Admin restore game...");

                        RestoreSave(deserializedAdminEdit as string);
                    }
                    // Each grant value is converted to double; the grants are added to the
                    // inventory later, by GrantAdminEdits.
                    if (edits.TryGetValue("grants", out deserializedAdminEdit)) {
                        IDictionary<string, object> grants = deserializedAdminEdit as IDictionary<string, object>;
                        List<string> keys = new List<string>(grants.Keys);
                        AdminGrants = new Dictionary<string, double>();

                        for (int i = 0; i < keys.Count; ++i) {
                            string key = keys[i];
                            double value = Convert.ToDouble(grants[key]);
                            AdminGrants[key] = value;
                        }
                    }
                    // forget previous settings (even if there's nothing), and remember we saw this edit
                    PlayerPrefs.SetString("lastAdminEdits", AdminTime.Value.ToString());
                    // Flushed right away so a crash cannot reapply the same edit on the next
                    // launch.
                    PlayerPrefs.Save();
                }
            }
        }

        /// <summary>
        /// Each granted amount is added through ChangeInventory, so negative values would remove
        /// items.
        /// </summary>
        void GrantAdminEdits() {
            EditorLog.Log("Granting admin items...");
            List<string> keys = new List<string>(AdminGrants.Keys);
            for (int i = 0; i < keys.Count; ++i) {
                string key = keys[i];
                InventoryManager.instance.ChangeInventory(key, AdminGrants[key], false);
            }
        }

        /// <summary>
        /// Only marks a save as pending; Update decides when to run it, using the 3 s cooldown for
        /// now and 10 s otherwise.
        /// </summary>
        public void Save(bool now = false) {
            if (now) {
                isImportantSavePending = true;
            } else {
                isNormalSavePending = true;
            }
        }

        IEnumerator DoSave(bool synchronous) {
            // No save before a load has finished or while one is already in flight; the pending
            // flags are kept so Update retries.
            if (SaveState == null || IsSaving || !LoadingFinished) {
                yield break;
            }
            isNormalSavePending = false;
            isImportantSavePending = false;
            IsSaving = true;
            // Timestamp, version, schema and scope are stamped before listeners run; the version
            // keeps the stored value when not logged in.
            SaveState.SetTimeStamp(BackendManager.instance.GetTime(true, false, false));
            SaveState.SetGameVersion(BackendManager.instance.loggedIn
                ? BackendManager.instance.GetVersion()
                : SaveState.GetGameVersion());
            SaveState.SetConfigSchemaVersion("5");
            SaveState.SetScope("production");

            // Listeners such as PlayerManager.SaveToSaveState copy their live values into the
            // state here.
            if (OnSaveStateSaveStarted != null) {
                OnSaveStateSaveStarted(SaveState);
            }

            // Seconds played on disk is read back to avoid replacing a longer-played save with a
            // shorter one.
            double saveStateSecondsPlayed = GetSecondsPlayedFromSave(SaveState);
            double diskSecondsPlayed = 0;

            string saveStateData = string.Empty;
            string filename = LocalSaveFileLocation(true, string.Empty);
            // OpenOrCreate creates an empty file if none exists; its length is then 0 and reading
            // is skipped.
            FileStream file = new FileStream(filename, FileMode.OpenOrCreate);
            if (file.Length > 0) {
                try {
                    saveStateData = ReadSaveString(file);
                }
                catch(SerializationException e) {
                    Debug.LogError("SerializationException loading local save in DoSave: " + e);
                    AnalyticsManager.instance.TagEvent("Load Save Issue", new Dictionary<string, object>() { { "Type", "SerializationException in LoadLocalSave" } }, 0L);
                }
            }
            file.Close();

            if (saveStateData.Length > 0) {
                ISaveState saveStateFromDisk = SaveState.CreateEmptyCopy();
                saveStateFromDisk.ImportFromString(saveStateData);
                diskSecondsPlayed = GetSecondsPlayedFromSave(saveStateFromDisk);
            }

            // With 5000 s played on disk and 4800 s in memory nothing is written, but the
            // save-finished event still fires and IsSaving is cleared.
            if (saveStateSecondsPlayed < diskSecondsPlayed) {
                Debug.LogError("Save on disk has more seconds played than then save about to be written. Not saving!");
                AnalyticsManager.instance.TagEvent("Load Save Issue", new Dictionary<string, object>() { { "Type", "Picking More SecondsPlayed D" } }, 0L);
                if (OnSaveStateSaveFinished != null) {
                    OnSaveStateSaveFinished(SaveState);
                }

                IsSaving = false;

            } else {
                // The local file is written first; the remote copy follows only when logged in.
                SaveLocalSave(synchronous);

                if (UseCloudBackend()) {
                    Dictionary<string, string> exportedData = SaveState.ExportToDict();

                    EditorLog.Log("Saving remote....");
                    // IsSaving stays true until the backend callback runs, so any further DoSave
                    // bails out in the meantime.
                    BackendManager.instance.SaveRemote(exportedData, (bool result) => {
                        if (OnSaveStateSaveFinished != null) {
                            OnSaveStateSaveFinished(SaveState);
                        }
                        IsSaving = false;
                    });

                }
                else {
                    if (OnSaveStateSaveFinished != null) {
                        OnSaveStateSaveFinished(SaveState);
                    }
                    IsSaving = false;
                }
            }

            // Recorded even when the save was refused, so the cooldown restarts either way.
            lastSaveTime = Time.time;
        }

        /// <summary>
        /// Each pass deletes the newest existing schema file, since LocalSaveFileLocation(true)
        /// returns it; once none exists it returns a path that does not exist and the loop ends.
        /// </summary>
        public void ClearSave(bool setOverride = true) {
            if (setOverride) {
                PlayerPrefs.SetInt("localOverride", 1);
            }
            string filename = LocalSaveFileLocation(true, string.Empty);
            while (File.Exists(filename)) {
                File.Delete(filename);
                filename = LocalSaveFileLocation(true, string.Empty);
            }
        }

        public void RestoreSave(string extension) {
            // If no backup with this extension exists for any schema, the lookup falls back to the
            // current save path without the extension.
            string backupFilename = LocalSaveFileLocation(true, "." + extension);
            if (File.Exists(backupFilename)) {
                string filename = LocalSaveFileLocation(false, string.Empty);
                // That fallback path equals the live save path, so this check stops a missing
                // backup from being restored onto itself.
                if (backupFilename.Equals(filename)) {
                    return;
                }
                // The backup takes the place of the current save file and the old contents are
                // kept beside it with a ".bak" suffix.
                File.Replace(backupFilename, filename, filename + ".bak");
                PlayerPrefs.SetInt("localOverride", 1);
                LoadLocalSave(false);

                SaveState.SetGameVersion(BackendManager.instance.GetVersion());
                SaveLocalSave(true);
            }
        }

        /// <summary>
        /// Reads "seconds_played" from the "rec" dictionary in the general bucket; a missing
        /// dictionary or key gives 0.
        /// </summary>
        static double GetSecondsPlayedFromSave(ISaveState saveState) {
            double digitalSecondsPlayedField = 0.0;
            Dictionary<string, double> recordData = saveState.ValueOrDefault<Dictionary<string, double>>("rec", null, GeneralBucket);
            if (recordData != null) {
                recordData.TryGetValue("seconds_played", out digitalSecondsPlayedField);
            }
            return digitalSecondsPlayedField;
        }
        bool UseCloudBackend() {
            return BackendManager.instance.loggedIn;
        }

        /// <summary>
        /// With checkOlderSchemas, schemas are tried from the current one down to 1 and the first
        /// existing file wins: current 3 with only V1 on disk returns SaveGame_V1.data. If none
        /// exists, the recursion returns the current schema's path without the extension.
        /// </summary>
        string LocalSaveFileLocation(bool checkOlderSchemas = false, string extension = "") {
            int currentSchema = SaveState.SchemaVersion();
            int oldestSchema = checkOlderSchemas ? 1 : currentSchema;
            for (int schema = currentSchema; schema >= oldestSchema; --schema) {
                string saveFileName = "SaveGame_V" + schema + ".data" + extension;
                string path = Application.persistentDataPath + "/" + saveFileName;
                if (!checkOlderSchemas || File.Exists(path)) {
                    return path;
                }
            }
            return LocalSaveFileLocation(false, string.Empty);
        }

        /// <summary>
        /// Reads the newest existing schema file. It then optionally rejects a save that is past
        /// its version's expiration time or newer than the running game version.
        /// </summary>
        void LoadLocalSave(bool checkExpiration = true) {
            string dataString = string.Empty;
            string filename = LocalSaveFileLocation(true, string.Empty);
            FileStream file = new FileStream(filename, FileMode.OpenOrCreate);
            if (file.Length > 0) {
                try {
                    dataString = ReadSaveString(file);
                } catch(SerializationException e) {
                    Debug.LogError("SerializationException in LoadLocalSave: " + e);
                    AnalyticsManager.instance.TagEvent("Load Save Issue", new Dictionary<string, object>() { { "Type", "SerializationException in LoadLocalSave" } }, 0L);
                }
            }
            file.Close();

            // An empty or unreadable file leaves SaveState as it was.
            if (dataString.Length > 0) {
                SaveState.ImportFromString(dataString);
            }

            DateTime? loadedTimeStamp = SaveState.GetTimeStamp();
            string loadedVersion = SaveState.GetGameVersion();

            if (checkExpiration) {
                string gameVersion = BackendManager.instance.GetVersion();

                if (!gameVersion.StartsWith("2017")) {
                    gameVersion = "R" + gameVersion;
                }

                // The && binds tighter than ||, so a save is rejected either when its timestamp is
                // past the expiration or when its version string compares greater than the game's.
                if (loadedTimeStamp != null && loadedTimeStamp.Value > ConfigManager.instance.GetVersionExpiration(loadedVersion) || loadedVersion.CompareTo(gameVersion) > 0) {
                    SaveState = SaveState.CreateEmptyCopy();
                    if (File.Exists(filename) && !File.Exists(filename + ".expired")) {
                        // The rejected file is kept under ".expired" unless such a file already
                        // exists, in which case it stays in place.
                        File.Move(filename, filename + ".expired");
                    }
                    AdminMessage = LocalizationManager.GetTermTranslation("Admin/Cheat/ExpiredSaveGame");
                    AchievementManager.instance.UpdateRecord("version_cheat", 1);
                    PlayerPrefs.SetInt("version_cheat", 1);
                    AnalyticsManager.instance.TagEvent("Version Cheat", new Dictionary<string, object>() { { "Version", loadedVersion } }, 0L);
                }
            }

            // A state without a timestamp has never been saved, so it is tagged with the running
            // game version.
            if (SaveState.GetTimeStamp() == null) {
                SaveState.SetGameVersion(BackendManager.instance.GetVersion());
            }
        }

        // Reads the single string record that BinaryFormatter writes for the save data.
        static string ReadSaveString(Stream stream) {
            // Checks a leading 0 byte, skips two ids, requires the values 1 and 0 and then a
            // record byte of 6. After one more id it reads a length-prefixed UTF-8 string. Short
            // or malformed input becomes a SerializationException, which both callers catch.
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            try {
                if (reader.ReadByte() != 0) {
                    throw new SerializationException("Unexpected save file header.");
                }
                reader.ReadInt32(); // root id
                reader.ReadInt32(); // header id
                if (reader.ReadInt32() != 1 || reader.ReadInt32() != 0) {
                    throw new SerializationException("Unsupported save file format version.");
                }
                if (reader.ReadByte() != 6) {
                    throw new SerializationException("Save file does not contain a string.");
                }
                reader.ReadInt32(); // object id
                return reader.ReadString();
            } catch (EndOfStreamException e) {
                throw new SerializationException("Save file is truncated.", e);
            } catch (FormatException e) {
                throw new SerializationException("Save file string is malformed.", e);
            }
        }

        /// <summary>
        /// Always writes to the current schema's path, so a save loaded from an older schema file
        /// is written forward under the current version.
        /// </summary>
        void SaveLocalSave(bool synchronous) {
            string dataString = SaveState.ExportToString();
            using (FileStream file = new FileStream(LocalSaveFileLocation(false, string.Empty), FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, 4096, !synchronous)) {
                Serializer.BinaryFormatter.Serialize(file, dataString);
            }
        }
    }
}
