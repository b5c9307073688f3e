using System.Collections.Generic;
using System.Globalization;
using HtmlAgilityPack;
using Newtonsoft.Json;
using DorsaTia.Managers;

#nullable enable

namespace DorsaTia.ViewModels
{
  public class AiWaypoint
  {
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the display name of the nearest road, mountain, lake or other natural feature
    /// </summary>
    /// <value>The display name.</value>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the latitude.
    /// </summary>
    /// <value>The latitude.</value>
    public double Lat { get; set; }

    /// <summary>
    /// Gets or sets the longitude.
    /// </summary>
    /// <value>The longitude.</value>
    public double Lon { get; set; }

    /// <summary>
    /// Gets or sets the address.
    /// </summary>
    /// <value>The address.</value>
    public string? Address { get; set; }
  }

  public class AIRouteViewModel : ViewModelBase
  {
    private string? _start;

    private string? _vias;

    private string? _end;

    private string? _result;

    public string? Start
    {
      get => this._start;
      set => this.SetProperty(ref this._start, value);
    }

    public string? Vias
    {
      get => this._vias;
      set => this.SetProperty(ref this._vias, value);
    }

    public string? End
    {
      get => this._end;
      set => this.SetProperty(ref this._end, value);
    }

    public string? Result
    {
      get => this._result;
      set => this.SetProperty(ref this._result, value);
    }

    /// <summary>
    /// The watermark counts as having no result.
    /// </summary>
    public bool HasResult
    {
      get
      {
        return !string.IsNullOrWhiteSpace(this.Result) && this.Result != Watermark;
      }
    }

    /// <summary>
    /// These code-fence markers are removed from the AI output so that only the HTML remains.
    /// "```html" must come before "```", or its "html" text would be left behind.
    /// </summary>
    [JsonIgnore]
    public List<string> Removals { get; private set; } = new()
    {
      "```html",
      "```"
    };

    public AIRouteViewModel(string? start, string? end, string? vias, string? result = null)
    {
      // save parameters
      this.Start = start?.Trim();
      this.End = end?.Trim();
      this.Vias = vias?.Trim();
      this.Result = result?.Trim();

      // remove keyword for html code
      if (!string.IsNullOrEmpty(this.Result))
      {
        foreach (var removeText in this.Removals)
        {
          this.Result = this.Result.Replace(removeText, string.Empty);
        }
      }
      // show watermark text if result is empty
      if (string.IsNullOrWhiteSpace(Result))
      {
        // An empty result is replaced by the watermark page, so Result is never empty after
        // construction.
        this.Result = Watermark;
      }
    }

    public List<AiWaypoint> GetWaypoints()
    {
      // Result is never empty after construction; a watermark result finds no table rows and
      // returns an empty list.
      if (string.IsNullOrWhiteSpace(this.Result))
        return new List<AiWaypoint>();

      var htmlDoc = new HtmlAgilityPack.HtmlDocument();
      htmlDoc.LoadHtml(this.Result);

      var waypoints = new List<AiWaypoint>();

      // look for: <table class="table table-striped">              
      var rows = htmlDoc.DocumentNode.SelectNodes("//table/tbody/tr");
      if (rows == null)
        return waypoints;

      // Ids run from 1 in the order rows are accepted, so skipped rows leave no gaps.
      var id = 1;
      foreach (var row in rows)
      {
        // <td></td> / Index
        // <td>Blieskastel</td> / Name
        // <td>49.2236</td> / Lat
        // <td>7.243</td> / Lon
        // <td>Ringweg, Blieskastel, SaarPfalz-Kreis, Saarland, 66440, Deutschland</td> / Address
        var cols = row.SelectNodes("td");
        // Rows with fewer than five cells, such as header rows, are skipped.
        if (cols is null || cols.Count < 5)
          continue;

        var nameRaw = cols[1].InnerText.Trim();
        var name = HtmlAgilityPack.HtmlEntity.DeEntitize(nameRaw);

        var latStr = cols[2].InnerText.Trim();
        var lonStr = cols[3].InnerText.Trim();
        // Coordinates are parsed with the invariant culture, so "49.2236" reads correctly in a
        // German locale. A row with either value unparsable is dropped.
        if (!double.TryParse(latStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double lat) ||
            !double.TryParse(lonStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
          continue;

        var addressRaw = cols[4].InnerText.Trim();
        var address = HtmlAgilityPack.HtmlEntity.DeEntitize(addressRaw);

        waypoints.Add(new AiWaypoint
        {
          Id = id++,
          Name = name,
          Lat = lat,
          Lon = lon,
          Address = address
        });
      }

      return waypoints;
    }

    /// <summary>
    /// Gets the watermark html page shown when the result is empty.
    /// No active route selected
    /// </summary>
    private static string Watermark = $"<html><body style='display:flex;justify-content:center;align-items:center;height:100vh;font-family:Arial;color:gray;font-size:32px;text-align:center;'>{Properties.Resources.Text_NoActiveRoute}</body></html>";

  }
}
