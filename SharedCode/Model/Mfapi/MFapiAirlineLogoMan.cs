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
    /// <summary>
    /// Airline logo cache. It always uses the PNG logos from the "airlines/png" container path, and
    /// uses the default logo when the airline has none.
    /// </summary>
    public sealed class MFapiAirlineLogoMan : AzureImageMan {

        public static MFapiAirlineLogoMan SharedInstance {
            get {
                return Nested.sharedInstance;
            }
        }

        class Nested
        {
            static internal readonly MFapiAirlineLogoMan sharedInstance = new MFapiAirlineLogoMan();
        }

        /// <summary>
        /// Makes the lazy one-time setup of _pngData and the fetch run one request at a time.
        /// </summary>
        SemaphoreSlim airlineSemaphoreSlim = new SemaphoreSlim(1, 1);

        private const string DEFAULT_AIRLINE_SVG = "defaultAirline.svg";
        private const string DEFAULT_AIRLINE_PNG = "defaultAirline.png";

        Dictionary<string, object> _pngData;

        /// <summary>
        /// Must run only once per instance. A second call would throw on the duplicate
        /// "airlineLogosPNG" key in _storageDictionaries.
        /// </summary>
        private async Task SetupPngDataAsync() {

            _pngData = new Dictionary<string, object>();
            _pngData.Add(AZURE_CONTAINER, "airlines");
            _pngData.Add(AZURE_FOLDER_PATH, "png");
            _pngData.Add(LOCAL_FOLDER_NAME, "airlineLogosPNG");
            _pngData.Add(JSON_FILE_NAME, "airlineLogos.json");

            Dictionary<string, long> imagesLastUpdated = await LoadJsonDataAsync((string)_pngData[LOCAL_FOLDER_NAME], (string)_pngData[JSON_FILE_NAME]);
            if (imagesLastUpdated != null) {
                _pngData[IMAGES_LAST_UPDATED] = imagesLastUpdated;
                _storageDictionaries.Add("airlineLogosPNG", _pngData);
            }
        }

        public async Task<Image> GetDefaultImageAsync() {
            return await GetImageForAirlineAsync(null, null);
        }

        public async Task<Image> GetDefaultImageAsync(Action<Image> eventHandler) {
            return await GetImageForAirlineAsync(null, eventHandler);
        }

        public void GetDefaultImageSource(Action<ImageSource> eventHandler) {
            // ignore the returned task as we are calling
            // this method so we do not have to await it here.
#pragma warning disable 4014
            GetImageSourceForAirlineAsync(null, eventHandler);
#pragma warning restore 4014
        }

        public async Task<Image> GetImageForAirlineAsync(Airline airline) {
            return await GetImageForAirlineAsync(airline, null);
        }

        public void GetImageForAirline(Airline airline, Action<Image> eventHandler) {
            // ignore the returned task as we are calling
            // this method so we do not have to await it here.
#pragma warning disable 4014
            GetImageForAirlineAsync(airline, eventHandler);
#pragma warning restore 4014
        }

        /// <summary>
        /// The handler always receives the result, null included, after the source lookup finishes.
        /// </summary>
        async Task<Image> GetImageForAirlineAsync(Airline airline, Action<Image> eventHandler) {
            var source = await GetImageSourceForAirlineAsync(airline, null);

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

        public void GetImageSourceForAirline(Airline airline, Action<ImageSource> eventHandler) {
            // ignore the returned task as we are calling
            // this method so we do not have to await it here.
#pragma warning disable 4014
            GetImageSourceForAirlineAsync(airline, eventHandler);
#pragma warning restore 4014
        }

        /// <summary>
        /// A null airline or a blank LogoPng falls back to the bundled default file name, which is
        /// itself fetched from the same remote folder.
        /// </summary>
        public async Task<ImageSource> GetImageSourceForAirlineAsync(Airline airline, Action<ImageSource> eventHandler) {

            await airlineSemaphoreSlim.WaitAsync();

            ImageSource wrappedImage = null;

            try {
                string fileName;

                // Use png since it is smaller and it seems .Net on at least iOS has bugs handling the airline logo svg"s
                if (airline != null && !string.IsNullOrWhiteSpace(airline.LogoPng)) {
                    fileName = airline.LogoPng;
                } else {
                    fileName = DEFAULT_AIRLINE_PNG;
                }

                // Setup is checked inside the semaphore, so concurrent first calls cannot both run
                // it.
                if (_pngData == null) {
                    await SetupPngDataAsync();
                }

                wrappedImage = await GetImageSourceAsync(fileName, eventHandler, _pngData);

            } finally {

                airlineSemaphoreSlim.Release();
            }

            return wrappedImage;
        }
    };
}
