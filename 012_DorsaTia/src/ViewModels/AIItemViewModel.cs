/*
 * Holds one AI answer together with its locality, country or region, and category, and raises a
 * change notification for each value it sets. The constructor trims every text input except
 * Category. It then deletes each Removals entry from Result. Removals is marked JsonIgnore, so it
 * is not written to JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DorsaTia.ViewModels
{
    public class AIItemViewModel : ViewModelBase
    {
        private string locality;
        private string countryRegion;
        private string category;
        private string result;
        public string Locality
        {
            get => locality;
            set => SetProperty(ref locality, value);
        }
        public string CountryRegion
        {
            get => countryRegion;
            set => SetProperty(ref countryRegion, value);
        }
        public string Category
        {
            get => category;
            set => SetProperty(ref category, value);
        }
        public string Result
        {
            get => result;
            set => SetProperty(ref result, value);
        }

        /// <summary>
        /// Auto-property initializers run before the constructor body, so this list is already
        /// filled when the constructor loops over it.
        /// </summary>
        [JsonIgnore]
        public List<string> Removals { get; private set; } = new List<string>()
        {
            "?\n\n"
        };

        public AIItemViewModel(string locality, string countryRegion, string category, string result)
        {
            Locality = locality?.Trim();
            CountryRegion = countryRegion?.Trim();
            Category = category;
            // Trimming runs before the removals. For "Where?\n\n", Trim leaves "Where?", so only
            // "?\n\n" sequences inside the text are removed: "A?\n\nB" becomes "AB".
            Result = result?.Trim();

            if (!string.IsNullOrEmpty(Result))
                foreach (string item in Removals)
                {
                    Result = Result.Replace(item, "");
                }
        }
    }
}
