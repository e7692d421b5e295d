/*
 * Keeps a local cache of remote images and downloads them again from a blob-store URL once they
 * are missing or older than a staleness window. Subclasses describe each image set with a
 * dictionary that holds a container, a remote folder path, a local folder, an index file name and
 * a map of file name to last-download time, loaded through LoadJsonDataAsync. GetImageSourceAsync
 * ensures the local folder exists, serves the local file and calls GetImageDataFromAzureAsync when
 * the file is absent or stale. A download writes the file, stamps the map and schedules an index
 * save. One semaphore serializes lookups and index reads and writes, and on app sleep the map of
 * every set registered in _storageDictionaries is written back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PCLStorage;
using SQLite;
using SharedCode.Utilities;
using System.Collections;
using Xamarin.Forms;
using SharedCode.Model.UserData;


namespace SharedCode.Model.Mfapi {
    public abstract class AzureImageMan {
        /// <summary>
        /// Root of every download URI, taken from the IMAGESTORE_BASE_URL environment variable when
        /// set, else the built-in default.
        /// </summary>
        static readonly string BASE_URL = System.Environment.GetEnvironmentVariable("IMAGESTORE_BASE_URL") ?? "https://imagestore.example";

        /// <summary>
        /// Keys into each set's storage dictionary, shared by the base methods and the subclasses
        /// that fill them.
        /// </summary>
        protected const string LOCAL_FOLDER_NAME = "folderName";
        protected const string AZURE_CONTAINER = "azureContainer";
        protected const string AZURE_FOLDER_PATH = "azureFolderPath";
        protected const string JSON_FILE_NAME = "jsonFileName";
        /// <summary>
        /// The value under this key is a Dictionary&lt;string, long&gt; mapping a file name to the
        /// Epoch.EpochForNow value at its last successful download.
        /// </summary>
        protected const string IMAGES_LAST_UPDATED = "imagesLastUpdated";

        /// <summary>
        /// Has a single slot, taken by GetImageSourceAsync, LoadJsonDataAsync and the
        /// three-argument SaveJsonDataAsync. None of them can await another while holding it,
        /// because the inner wait would never be granted.
        /// </summary>
        SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Keyed by set name. Only sets added here have their index saved by OnSleep.
        /// </summary>
        protected IDictionary<string, IDictionary<string, object>> _storageDictionaries = new Dictionary<string, IDictionary<string, object>>();

        /// <summary>
        /// 7,884,000 seconds is 91.25 days of 86,400 seconds, a quarter of 365 days.
        /// </summary>
        private int _validTimeSecs = 7884000; // a quarter of a year

        protected AzureImageMan() {
            // On sleep save our json data
            Action<object> action = (_) => {
                OnSleep();
            };
            // Registers the sleep action together with this instance.
            AppLifeCycleEventMan.SetActionForOnSleep(this, action);
        }

        /// <summary>
        /// The handler is called after the semaphore is released and is always called, even with
        /// null, also when the download fails. A null storageData returns null without calling it.
        /// </summary>
        protected async Task<ImageSource> GetImageSourceAsync(string fileName, Action<ImageSource> eventHandler, Dictionary<string, object> storageData) {

            if (storageData == null) {
                return null;
            }

            await semaphoreSlim.WaitAsync();

            ImageSource wrappedImage = null;

            try {
                string localFileName = fileName;
                // Casts and indexing are inside the try, so a missing key or a wrong value type is
                // swallowed by the catch and gives a null result.
                string folderName = (string)storageData[LOCAL_FOLDER_NAME];

                // A missing local folder is created here, so after the first lookup the folder
                // always exists for later reads and index saves.
                bool folderExists = await PCLHelper.IsFolderExistAsync(folderName);
                bool fileExists = false;
                IFolder folder = null;

                if (!folderExists)
                {
                    folder = await PCLHelper.CreateFolder(folderName);
                } 
                else
                {
                    folder = await FileSystem.Current.LocalStorage.GetFolderAsync(folderName);
                }

                if (folder != null) {
                    fileExists = await PCLHelper.IsFileExistAsync(localFileName, folder);
                }

                // Local path used both to read the cached copy and as the target that the download
                // overwrites.
                string localFilePath = string.Format("{0}/{1}", folder.Path, localFileName);

                if (fileExists) {

                    bool updateFile = true;

                    // check if we need to update it
                    string fileKey = fileName;
                    // This is the same map object held in storageData, so the stamp written after
                    // a download is seen here on the next lookup without reloading the index.
                    var imagesLastUpdated = (Dictionary<string, long>)storageData[IMAGES_LAST_UPDATED];
                    if (imagesLastUpdated.ContainsKey(fileKey)) {
                        long lastUpdated = imagesLastUpdated[fileKey];

                        // Refresh is skipped only when a stamp exists and is recent. For example,
                        // a stamp 100,000 below now is kept, while a stamp 8,000,000 below now
                        // exceeds 7,884,000 and is fetched again. A file on disk without a stamp
                        // is always fetched again.
                        if (Epoch.EpochForNow() - lastUpdated < _validTimeSecs) {
                            updateFile = false;
                        }
                    }

                    // A refresh writes the same path, so the file is shown whether its download
                    // succeeds or fails: a failure leaves the older local copy.
                    wrappedImage = ImageSource.FromFile(localFilePath);
                    if (updateFile) {
                        // The returned bytes are not needed, because on success the file at
                        // localFilePath has already been overwritten.
                        await GetImageDataFromAzureAsync((string)storageData[AZURE_FOLDER_PATH], fileName, localFilePath, storageData);
                    }
                } else {
                    // No local copy exists, so an image is returned only if this download returns
                    // data.
                    byte[] azureData = await GetImageDataFromAzureAsync((string)storageData[AZURE_FOLDER_PATH], fileName, localFilePath, storageData);

                    if (azureData != null) {
                        wrappedImage = ImageSource.FromFile(localFilePath);
                    }
                }
            } catch (Exception) {
                // A failed download leaves the image it found so far, if any.
            } finally {
                semaphoreSlim.Release();
            }

            if (eventHandler != null) {
                eventHandler(wrappedImage);
            }

            return wrappedImage;
        }

        /// <summary>
        /// Builds the remote URI from BASE_URL, the set's container, an optional folder path and
        /// the file name, downloads it and on non-empty data writes it to localFilePath. It returns
        /// null without any network call when the container is missing or blank.
        /// </summary>
        protected async Task<byte[]> GetImageDataFromAzureAsync(string azureFolderpath, string azureFilename, string localFilePath, IDictionary<string, object> storageDictionary) {

            // Get azure Container
            string azureContainer = null;

            if (storageDictionary.ContainsKey(AZURE_CONTAINER)) {
                azureContainer = (string)storageDictionary[AZURE_CONTAINER];
            }

            byte[] data = null;

            // An empty or blank container means the set has no remote source, so nothing is
            // fetched.
            if (!string.IsNullOrWhiteSpace(azureContainer)) {

                string uriString = null;

                if (!string.IsNullOrWhiteSpace(azureFolderpath)) {
                    // For example, container "equipment", folder "image/small" and file "a.jpg"
                    // give BASE_URL/equipment/image/small/a.jpg. A slash inside the folder path
                    // simply adds URI segments.
                    uriString = string.Format("{0}/{1}/{2}/{3}", BASE_URL, azureContainer, azureFolderpath, azureFilename);
                } else {
                    uriString = string.Format("{0}/{1}/{2}", BASE_URL, azureContainer, azureFilename);
                }

                Uri theUri = new Uri(uriString);

                using (WebClient webClient = new WebClient())
                {
                    // Network errors are thrown from here and caught by GetImageSourceAsync.
                    data = await webClient.DownloadDataTaskAsync(theUri);
                }

                // Null or zero-length data writes nothing and stamps nothing, so the older local
                // copy and its time stay as they were.
                if (data != null && data.Length > 0) {

                    // Overwrites any existing file at this path.
                    File.WriteAllBytes(localFilePath, data);

                    // Update special info. That way if we have a failure down the road querying the service we will already have the images that were there last.
                    if (storageDictionary != null) {
                        Dictionary<string, long> imagesLastUpdated = null;
                        if (storageDictionary.ContainsKey(IMAGES_LAST_UPDATED)) {
                            imagesLastUpdated = (Dictionary<string, long>)storageDictionary[IMAGES_LAST_UPDATED];
                            // The stamp is written into the shared map only when the set has one.
                            // Otherwise the download still succeeds but is not recorded.
                            SetLastUpdatedForFilename(azureFilename, Epoch.EpochForNow(), imagesLastUpdated);
                        }

                        string folderName = null;
                        string jsonFileName = null;
                        if (storageDictionary.ContainsKey(LOCAL_FOLDER_NAME)) {
                            folderName = (string)storageDictionary[LOCAL_FOLDER_NAME];
                        } 
                        if( storageDictionary.ContainsKey(JSON_FILE_NAME)) {
                            jsonFileName = (string)storageDictionary[JSON_FILE_NAME];
                        }

                        if (!string.IsNullOrWhiteSpace(folderName) && !string.IsNullOrWhiteSpace(jsonFileName) && imagesLastUpdated != null) {
                            // Not awaited. When reached from GetImageSourceAsync, the semaphore is
                            // still held, so this save waits at its WaitAsync and writes the index
                            // only after GetImageSourceAsync releases it. Awaiting it here would
                            // never complete.
                            SaveJsonDataAsync(folderName, jsonFileName, imagesLastUpdated);
                        }
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Inserts or overwrites the time for one file name. A null map is left alone.
        /// </summary>
        void SetLastUpdatedForFilename(string filename, long lastUpdated, Dictionary<string, long> imagesLastUpdated) {

            if (imagesLastUpdated != null) {
                if (imagesLastUpdated.ContainsKey(filename)) {
                    imagesLastUpdated[filename] = lastUpdated;
                } else {
                    imagesLastUpdated.Add(filename, lastUpdated);
                }
            }
        }

        /// <summary>
        /// Always returns a dictionary. A missing, empty or corrupt index file gives an empty map,
        /// so callers can index it without a null check.
        /// </summary>
        protected async Task<Dictionary<string, long>> LoadJsonDataAsync(string folderName, string jsonFileName) {
            // Shares the semaphore with lookups and saves, so an index read cannot interleave with
            // an index write for the same folder. It also creates the folder when it is absent.
            await semaphoreSlim.WaitAsync();

            Dictionary<string, long> imagesLastUpdated = null;

            try {
                bool folderExists = await PCLHelper.IsFolderExistAsync(folderName);
                IFolder folder = null;

                if (!folderExists)
                {
                    folder = await PCLHelper.CreateFolder(folderName);
                }
                else
                {
                    folder = await FileSystem.Current.LocalStorage.GetFolderAsync(folderName);
                }

                if (folder != null) {
                    bool fileExists = await PCLHelper.IsFileExistAsync(jsonFileName, folder);
                    string text = null;
                    if (fileExists) {
                        text = await PCLHelper.ReadAllTextAsync(jsonFileName, folder);
                        try {
                            // An empty file deserializes to nothing, so it ends up as an empty map
                            // in the finally block below.
                            imagesLastUpdated = !string.IsNullOrEmpty(text) ? JsonConvert.DeserializeObject<Dictionary<string, long>>(text) : null;
                        } catch (JsonException) {
                            // A corrupt index gives an empty map too.
                        }
                    }
                }
            } finally {

                // Filling the empty map in finally means even the no-folder and corrupt-file paths
                // return a usable map.
                if (imagesLastUpdated == null) {
                    imagesLastUpdated = new Dictionary<string, long>();
                }

                semaphoreSlim.Release();
            }

            return imagesLastUpdated;
        }

        /// <summary>
        /// Serializes the whole map and replaces the index file's text. It creates the folder first
        /// when it is absent.
        /// </summary>
        protected async Task SaveJsonDataAsync(string folderName, string jsonFileName, Dictionary<string, long> imagesLastUpdated) {
            await semaphoreSlim.WaitAsync();

            try {
                IFolder folder = null;
                bool folderExists = await PCLHelper.IsFolderExistAsync(folderName);

                if (!folderExists)
                {
                    folder = await PCLHelper.CreateFolder(folderName);
                }
                else
                {
                    folder = await FileSystem.Current.LocalStorage.GetFolderAsync(folderName);
                }

                if (folder != null) {
                    var serializedData = JsonConvert.SerializeObject(imagesLastUpdated);
                    if (!string.IsNullOrWhiteSpace(serializedData)) {
                        await PCLHelper.WriteTextAllAsync(jsonFileName, serializedData, folder);
                    }
                }
            } finally {
                semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Runs on app sleep through the action registered in the constructor.
        /// </summary>
        private void OnSleep() {
            SaveJsonDataAsync();
        }

        /// <summary>
        /// For every registered set, starts a save of its map without awaiting it. The saves then
        /// run one at a time on the semaphore after this method returns. Sets lacking a folder
        /// name, an index name or a map are skipped.
        /// </summary>
        protected void SaveJsonDataAsync() {

            foreach (string filePath in _storageDictionaries.Keys) {
                IDictionary<string, object> storageDictionary = _storageDictionaries[filePath];
                string localFolderName = null;
                string jsonFileName = null;
                Dictionary<string, long> imagesLastUpdated = null;
                if (storageDictionary.ContainsKey(LOCAL_FOLDER_NAME)) {
                    localFolderName = (string)storageDictionary[LOCAL_FOLDER_NAME];
                }
                if (storageDictionary.ContainsKey(JSON_FILE_NAME)) {
                    jsonFileName = (string)storageDictionary[JSON_FILE_NAME];
                }
                if(storageDictionary.ContainsKey(IMAGES_LAST_UPDATED)) {
                    imagesLastUpdated = (Dictionary<string, long>)storageDictionary[IMAGES_LAST_UPDATED];
                }

                if(!string.IsNullOrWhiteSpace(localFolderName) && !string.IsNullOrWhiteSpace(jsonFileName) && imagesLastUpdated != null) {
                    SaveJsonDataAsync(localFolderName, jsonFileName, imagesLastUpdated);
                }
            }
        }
    };
}
