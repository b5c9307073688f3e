/*
 * Loads the point-of-interest category tree from the Azure Maps search service and keeps it as an
 * id-to-name dictionary in one lazily created shared instance. Open runs GetPOICategoryList, which
 * clears the dictionary, fetches and parses the JSON through GetAsync, then adds each category.
 * Close empties the dictionary so the next Open reloads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace DorsaTia.AzureMaps.Api
{
  public class POICategoriesResponse
  {
    public List<PoiCategory> poiCategories { get; set; }
  }

  public class PoiCategory
  {
    public int id { get; set; }
    public string name { get; set; }
    public List<int> childCategoryIds { get; set; }
    public List<string> synonyms { get; set; }
  }

  public class POICategoryManagerAzure
  {
    /// <summary>
    /// Created on first access, so it is never null, even before Open.
    /// </summary>
    public Dictionary<int, string> Categories
    {
      get
      {
        if (categories == null)
        {
          categories = new Dictionary<int, string>();
        }
        return categories;
      }
    }

    public bool IsOpen { get; private set; }

    public static POICategoryManagerAzure Current
    {
      get
      {
        if (current == null)
        {
          current = new POICategoryManagerAzure();
        }
        return current;
      }
    }

    private POICategoryManagerAzure()
    {
    }

    /// <summary>
    /// An id with no entry, or any id before a load, returns null rather than throwing.
    /// </summary>
    public string TryFindCategoryNameById(int id)
    {
      if (Categories?.Any(c => c.Key == id) == true)
      {
        return Categories.FirstOrDefault(c => c.Key == id).Value;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Any load failure is logged here and not passed on, so callers must check IsOpen to know
    /// whether the load worked.
    /// </summary>
    public async Task Open(string key, string languageIsoCode)
    {
      try
      {
        if (!IsOpen)
        {
          await GetPOICategoryList(key, languageIsoCode);

          // Set only after the load task completes; a load that logged its own error rethrows it,
          // so the manager stays closed and a later call retries.
          IsOpen = true;
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine($"AzureMaps.Api.POICategoryManager.Open failed: {ex}", "Error");
      }
    }

    public void Close()
    {
      try
      {
        if (IsOpen)
        {
          Categories.Clear();
          IsOpen = false;
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine($"AzureMaps.Api.POICategoryManager.Close failed: {ex}", "Error");
      }
    }

    private async Task GetPOICategoryList(string key, string languageIsoCode)
    {
      try
      {
        // Clearing first keeps a retry after a failed partial load from hitting duplicate keys in
        // Add.
        Categories.Clear();

        var response = await GetAsync(new Uri($"https://atlas.microsoft.com/search/poi/category/tree/json?api-version=1.0&language={languageIsoCode}&subscription-key={key}"));
        
        if (response != null)
        {
          // A repeated id makes Add throw, which is logged and rethrown; a null response leaves
          // the dictionary empty while Open still marks the manager open.
          foreach (var p in response.poiCategories)
          {
            Categories.Add(p.id, p.name);
          }
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine($"AzureMaps.Api.POICategoryManager.GetPOICategoryList failed: {ex}", "Error");
        throw;
      }
    }

    private static async Task<POICategoriesResponse> GetAsync(Uri uri)
    {
      try
      {
        var client = new HttpClient();

        // Result blocks for the HTTP response before the body is read as a stream for
        // DataContractJsonSerializer.
        using (var stream = await client.GetAsync(uri).Result.Content.ReadAsStreamAsync())
        {
          return new DataContractJsonSerializer(typeof(POICategoriesResponse)).ReadObject(stream) as POICategoriesResponse;
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine($"AzureMaps.Api.POICategoryManager.GetIncidentsAsync failed: {ex}", "Error");
        throw;
      }
    }

    private Dictionary<int, string> categories;
    private static POICategoryManagerAzure current;
  }
}
