/*
 * Chooses and applies the app's culture. The culture name saved under the "Culture" setting wins
 * if it matches a supported culture; otherwise the preferred culture is used; otherwise the first
 * supported culture. Whatever is applied is written back when storage is present.
 */
namespace Prirarel.RalriVex.Core.Services {
    using Serilog;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Prirarel.RalriVex.Core.Cultures;


    public class CultureService: ICultureService {
        private readonly IStorageService storageService;

        #region Constructors 
        public CultureService(IStorageService storageService) {
            this.storageService = storageService;
        }
        #endregion

        #region Methods 
        public async Task Initialize(string preferredCulture = "en-AU") {
            await this.Initialize(new CultureInfo(preferredCulture));
        }
        public async Task Initialize(CultureInfo preferredCulture) {
            string culture = null;

            CultureInfo cultureInfo = null;
            if (this.storageService != null) {
                culture = await  this.storageService.RetrieveSettingAsync("Culture");
                // The name match ignores case; a null or unknown saved name yields null and falls
                // through to the next choice.
                cultureInfo = CultureResources.SupportedCultures.FirstOrDefault(c => c.Name.Equals(culture, System.StringComparison.OrdinalIgnoreCase));
            }
            if (cultureInfo == null && preferredCulture != null) {
                cultureInfo = CultureResources.SupportedCultures.FirstOrDefault(c => c.Equals(preferredCulture));
            }
            if (cultureInfo == null) {
                // Reached when neither the saved nor the preferred culture is supported; this
                // stays null if the supported list is empty.
                cultureInfo = CultureResources.SupportedCultures.FirstOrDefault();
            }
            this.ChangeCulture(cultureInfo);
        }
        public void ChangeCulture(CultureInfo cultureInfo) {
            if (cultureInfo == null) {
                Log.Warning("No Culture to be set");
                return;
            }
            CultureResources.ChangeCulture(cultureInfo);
            // Saved under the same "Culture" key that Initialize reads first.
            this.storageService?.SetSettings(setting: "Culture", value: cultureInfo.Name);
        }
        #endregion
    }
}
