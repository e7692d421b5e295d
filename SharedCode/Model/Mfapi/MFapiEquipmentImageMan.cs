/*
 * Provides one shared instance that serves small equipment images through the base class's
 * local-cache-and-download logic. The first lookup, run under equipSemaphoreSlim, sets up and
 * registers two image sets, a drawing set and a small-image set, each with its index loaded from
 * local storage, so both are saved on app sleep. A lookup picks the equipment's ImageJpeg name, or
 * a default file name when the equipment or that name is missing, and passes it with the
 * small-image set to GetImageSourceAsync. The Image variants wrap the resulting source in a
 * Xamarin.Forms Image and pass it to an optional handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using SharedCode.Utilities;
using Xamarin.Forms;
using SharedCode.Model.UserData;
using SharedCode.Model.SQLite;


namespace SharedCode.Model.Mfapi {
    public sealed class MFapiEquipmentImageMan : AzureImageMan {

        /// <summary>
        /// Single process-wide instance, held by the nested class's static field.
        /// </summary>
        public static MFapiEquipmentImageMan SharedInstance {
            get {
                return Nested.sharedInstance;
            }
        }

        class Nested
        {
            static internal readonly MFapiEquipmentImageMan sharedInstance = new MFapiEquipmentImageMan();
        }

        /// <summary>
        /// Serializes lookups so that the setup below runs only once even when the first two
        /// requests overlap. A second setup would throw on the duplicate _storageDictionaries keys.
        /// </summary>
        SemaphoreSlim equipSemaphoreSlim = new SemaphoreSlim(1, 1);

        private const string DEFAULT_EQUIPMENT_DRAWING_JPG = "defaultEquipmentDrawing.jpg";
        /// <summary>
        /// Requested like any other file name, so the default image is also downloaded and cached
        /// through the small-image set.
        /// </summary>
        private const string DEFAULT_EQUIPMENT_IMAGE_SML_JPG = "defaultEquipmentImageSml.jpg";

        Dictionary<string, object> _drawingData;
        Dictionary<string, object> _imageSmlData;

        /// <summary>
        /// Sets up both the drawing and the small-image sets together. Running it twice would throw
        /// on duplicate _storageDictionaries keys, so it is run only while _imageSmlData is null.
        /// </summary>
        private async Task SetupImageAndDrawingDataAsync() {

            {
                // Remote files come from BASE_URL/equipment/drawing/ and are cached in the local
                // folder equipmentDrawing. The index file equipmentDrawing.json is kept in the
                // same local folder.
                _drawingData = new Dictionary<string, object>();
                _drawingData.Add(AZURE_CONTAINER, "equipment");
                _drawingData.Add(AZURE_FOLDER_PATH, "drawing");
                _drawingData.Add(LOCAL_FOLDER_NAME, "equipmentDrawing");
                _drawingData.Add(JSON_FILE_NAME, "equipmentDrawing.json");

                // Each LoadJsonDataAsync call takes and releases the base semaphore on its own, so
                // the two loads run one after the other.
                Dictionary<string, long> imagesLastUpdated = await LoadJsonDataAsync((string)_drawingData[LOCAL_FOLDER_NAME], (string)_drawingData[JSON_FILE_NAME]);
                if (imagesLastUpdated != null) {
                    _drawingData[IMAGES_LAST_UPDATED] = imagesLastUpdated;
                    _storageDictionaries.Add("equipmentDrawing", _drawingData);
                }
            }

            {
                _imageSmlData = new Dictionary<string, object>();
                _imageSmlData.Add(AZURE_CONTAINER, "equipment");
                _imageSmlData.Add(AZURE_FOLDER_PATH, "image/small");
                _imageSmlData.Add(LOCAL_FOLDER_NAME, "equipmentImageSml");
                _imageSmlData.Add(JSON_FILE_NAME, "equipmentImageSml.json");

                Dictionary<string, long> imagesLastUpdated = await LoadJsonDataAsync((string)_imageSmlData[LOCAL_FOLDER_NAME], (string)_imageSmlData[JSON_FILE_NAME]);
                if (imagesLastUpdated != null) {
                    _imageSmlData[IMAGES_LAST_UPDATED] = imagesLastUpdated;
                    _storageDictionaries.Add("equipmentImageSml", _imageSmlData);
				}
            }
        }

        public async Task<Image> GetSmlImageForEquipmentAsync(Equipment equipment) {
			
			// Passes no handler, so the caller gets the result only from the returned task.
			return await GetSmlImageForEquipmentAsync(equipment, null);
        }

        /// <summary>
        /// Starts the lookup and returns at once. The handler receives the Image, or null, when it
        /// completes.
        /// </summary>
        public void GetSmlImageForEquipment(Equipment equipment, Action<Image> eventHandler) {
            // ignore the returned task as we are calling
            // this method so we do not have to await it here.
#pragma warning disable 4014
            GetSmlImageForEquipmentAsync(equipment, eventHandler);
#pragma warning restore 4014
        }

        /// <summary>
        /// Passes a null handler to the source lookup so that the caller's handler fires only once,
        /// here, with the Image rather than the ImageSource.
        /// </summary>
        async Task<Image> GetSmlImageForEquipmentAsync(Equipment equipment, Action<Image> eventHandler) {
            var source = await GetImageSourceForEquipmentSmlImageAsync(equipment, null);

            Image image = null;
            if (source != null) {
                image = new Image { Source = source };
            }
            if (eventHandler != null) {
                eventHandler(image);
            }

            // we have to return an image to satisfy linkthrough from SFImage
            return image;
        }

        public void GetImageSourceForEquipmentSmlImage(Equipment equipment, Action<ImageSource> eventHandler) {
            // ignore the returned task as we are calling
            // this method so we do not have to await it here.
#pragma warning disable 4014
            GetImageSourceForEquipmentSmlImageAsync(equipment, eventHandler);
#pragma warning restore 4014
        }

        /// <summary>
        /// Both eventHandler and the wrapped source reach GetImageSourceAsync, which calls the
        /// handler with null on failure.
        /// </summary>
        private async Task<ImageSource> GetImageSourceForEquipmentSmlImageAsync(Equipment equipment, Action<ImageSource> eventHandler) {

            await equipSemaphoreSlim.WaitAsync();

            ImageSource wrappedImage = null;

            try
            {
                string fileName;

                if (equipment != null && !string.IsNullOrWhiteSpace(equipment.ImageJpeg)) {
                    fileName = equipment.ImageJpeg;
                } else {
                    fileName = DEFAULT_EQUIPMENT_IMAGE_SML_JPG;
                }

                // Checked while holding equipSemaphoreSlim, so only the first lookup runs the
                // setup.
                if (_imageSmlData == null) {
                    await SetupImageAndDrawingDataAsync();
                }

                wrappedImage = await GetImageSourceAsync(fileName, eventHandler, _imageSmlData);

            } finally {

                equipSemaphoreSlim.Release();
            }

            return wrappedImage;
        }
    };
}
