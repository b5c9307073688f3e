/*
 * Imports contacts from vCard files and .msg contact files as POI entities, saves each one to the
 * database and can also show it in the POI list and on the map. ReadVCardAsync unfolds wrapped
 * lines, deserializes every card and hands each card to GetPOIFromVCardAsync; ReadMsgFileAsync
 * reads a single contact and hands it to GetPOIFromMsgFile. Both builders fill in name,
 * description, phone, website and address, falling back on custom fields or alternate properties
 * when the main ones are empty. Coordinates come from the card's GEO value or from geocoding the
 * address and then doing a reverse lookup, and the builder returns null when no usable location
 * results. The readers then apply the optional name-plus-address duplicate check, add and save,
 * and trace any failure rather than rethrow it.
 */
using BingMapsRESTToolkit;
using GeoJSON.Net.Geometry;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Routing;
using DorsaTia.ViewModels;
using vCardLib.Models;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Contains helper function for use of contacts.
    /// </summary>
    public class ContactsHelper
    {
        /// <summary>
        /// No exception leaves this method: a missing file, a parse error or a file with only blank
        /// lines all end in a trace message. Cancellation through ProgressInfoManager stops the
        /// import, but contacts imported before it stay saved.
        /// </summary>
        public static async Task ReadVCardAsync(string filename, MainViewModel mainViewModel, bool addToPOIListAndMap = false)
        {
            try
            {
                // The exception thrown here is caught by the outer handler below and only traced,
                // so to the caller a missing file behaves like a silent no-op.
                if (!File.Exists(filename))
                {
                    throw new FileNotFoundException(filename);
                }

                List<string> l = File.ReadAllLines(filename, Encoding.UTF8).ToList();

                if (l.IsNullOrEmpty())
                {
                    return;
                }

                // Blank and whitespace-only lines are dropped before unfolding; if none remain,
                // First below throws and the outer catch logs it.
                l = l.Where(text => text != null && text.Trim().Length > 0).ToList();

                List<string> lines = new List<string>();

                // lineBeforeHandling accumulates the current logical line and is flushed into
                // lines only when a line without a leading space begins.
                string lineBeforeHandling = l.First();

                // Handle wrapped lines in .vcb file
                // https://www.codeproject.com/Articles/20643/VCard-NET-Library?df=90&&fid=1239314551&fr=26

                // Therefore, any line that is wrapped is imported into the software as TWO lines, with the second line starting with a SPACE.  This is defined under the VCard Spec.

                foreach (string line in l.SkipFirst())
                {
                    // A leading space marks a folded continuation: "NOTE:Call" followed by " me
                    // later" becomes "NOTE:Callme later", because Trim drops the folding space
                    // along with all other leading and trailing whitespace.
                    if (line.StartsWith(" "))
                    {
                        lineBeforeHandling += line.Trim();
                        continue;
                    }

                    lines.Add(lineBeforeHandling);

                    lineBeforeHandling = line;
                }

                // Add last one
                lines.Add(lineBeforeHandling);

                // The unfolded lines are rejoined with the platform newline, so the deserializer
                // sees one line per property.
                List<vCard> vCards = vCardLib.Deserialization.vCardDeserializer.FromContent(string.Join(Environment.NewLine, lines)).ToList();

                if (!vCards.IsNullOrEmpty())
                {
                    int count = vCards.Count();
                    int progress = 0;

                    foreach (vCard vcard in vCards)
                    {
                        try
                        {
                            // Progress is reported only for files with more than one card, and the
                            // value shown is read before incrementing, so a 3-card file reports
                            // 0/3, 1/3 and 2/3.
                            if (count > 1)
                            {
                                Managers.ProgressInfoManager.Current.ReportProgress(string.Format("{0}... {1}/{2}", Properties.Resources.Progress_ReadingContacts, progress, count), progress, count, nameof(ReadVCardAsync));
                                progress++;

                                // Cancellation returns from the whole method, not just this card;
                                // cards before it stay saved because each one is committed
                                // individually.
                                if (Managers.ProgressInfoManager.Current.IsCancellationRequested)
                                {
                                    return;
                                }
                            }

                            POI poi = await GetPOIFromVCardAsync(vcard, mainViewModel.DB);

                            // A null POI means the card could not be placed on the map; it is
                            // skipped without a log entry.
                            if (poi != null)
                            {
                                if (MainViewModel.IsSkipDuplicatePOIsEnabled)
                                {
                                    // With duplicate skipping on, a card whose Name and Address
                                    // both equal those of a stored POI is ignored; the Address
                                    // compared is the one after any geocoding replacement.
                                    if (mainViewModel.DB.POIs.Any(p => p.Name == poi.Name && p.Address == poi.Address))
                                    {
                                        continue;
                                    }
                                }

                                mainViewModel.DB.POIs.Add(poi);
                                // Saving per card means a later failure or cancellation does not
                                // undo earlier imports.
                                mainViewModel.DB.SaveChanges();

                                if (addToPOIListAndMap)
                                {
                                    // The view-model list is checked separately, so a POI already
                                    // shown is not added to the list or map twice, even though its
                                    // database insert went ahead.
                                    if (!mainViewModel.POIs.Any(p => p.Name == poi.Name && p.Address == poi.Address))
                                    {
                                        PoiViewModel poiViewModel = new PoiViewModel(poi);
                                        mainViewModel.POIs.Add(poiViewModel);
                                        mainViewModel.Map.TryAddPOI(poiViewModel);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one card is traced together with the file name, and the
                            // loop continues with the next card.
                            Trace.WriteLine(string.Format("Importing vCard failed: Filename: {0} Error: {1}", filename, ex), "Error");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ContactsHelper.ReadVCard failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Builds a POI from one card, or returns null in any of these cases: there is neither GEO
        /// nor a non-empty address, geocoding finds nothing, the geocoded location is invalid, or
        /// geocoding throws. The entity comes from DbSet.Create and is not added to the set here;
        /// the caller adds and saves it.
        /// </summary>
        private static async Task<POI> GetPOIFromVCardAsync(vCard vCard, GpxDataModel db)
        {
            POI poi = db.POIs.Create();
            poi.GUID = Guid.NewGuid().ToString();

            poi.Name = vCard.FormattedName;
            // Description starts as the formatted name, and the title is appended after it: "Ann
            // Lee" with the custom title "CTO;Sales" gives "Ann Lee, CTO, Sales".
            poi.Description = vCard.FormattedName;

            string title = vCard.Title;

            if (string.IsNullOrEmpty(title))
            {
                // The custom-field lookup runs only when the card's own Title is null or empty.
                title = TryGetTitleFromCustomFields(vCard.CustomFields);
            }

            if (!string.IsNullOrEmpty(title))
            {
                if (string.IsNullOrEmpty(poi.Description))
                {
                    poi.Description = title;
                }
                else
                {
                    poi.Description += ", " + title;
                }
            }

            if (!string.IsNullOrEmpty(poi.Description))
            {
                // Semicolons are removed afterwards, so a direct Title of "CTO;Sales" ends up as
                // "Ann Lee, CTOSales".
                poi.Description = poi.Description.Replace(";", string.Empty);
            }

            poi.Comment = vCard.Note;
            poi.Phone = GetPhoneNumbersCSV(vCard.PhoneNumbers);
            poi.WebSite = vCard.Url;

            if (string.IsNullOrEmpty(poi.WebSite))
            {
                // The website is chosen in this order: the card's URL, then the first URL custom
                // field, then the e-mail text below.
                List<string> urls = TryGetURLsFromCustomFields(vCard.CustomFields);

                if (urls != null && urls.Any())
                {
                    poi.WebSite = urls.First();
                }
            }

            // The e-mail text fills WebSite when no URL was found; otherwise it goes into Comment,
            // but only when the card's note left Comment empty.
            if (string.IsNullOrEmpty(poi.WebSite))
            {
                poi.WebSite = TryGetEmailAddress(vCard.CustomFields);
            }
            else if (string.IsNullOrEmpty(poi.Comment))
            {
                poi.Comment = TryGetEmailAddress(vCard.CustomFields);
            }

            // GetAddressesCSV returns null only when the card has no structured addresses, which
            // is the one case where the fallback below runs.
            poi.Address = GetAddressesCSV(vCard.Addresses);

            // e.g. board phone call has TYPE=main in .vcf file so that we don't have adress info available here.
            if (poi.Address == null)
            {
                List<string> allAddresses = TryGetAddressesFromCustomFields(vCard.CustomFields);

                if (allAddresses != null && allAddresses.Any())
                {
                    if (allAddresses.Count == 1)
                    {
                        poi.Address = allAddresses.First();
                    }
                    else
                    {
                        // Each address is suffixed with " | " and the results are then joined by
                        // ", ", so entries A and B become "A | , B | ".
                        poi.Address = string.Join(", ", allAddresses.Select(a => a + " | ").ToArray());
                    }
                }
            }

            // Coordinates from GEO are used directly, with no geocoding, reverse lookup or
            // validity check.
            if (vCard.Geo.HasValue)
            {
                poi.Latitude = (double)vCard.Geo.Value.Latitude;
                poi.Longitude = (double)vCard.Geo.Value.Longitude;
            }
            else if (!string.IsNullOrEmpty(poi.Address))
            {
                try
                {
                    WayPointResolver wayPointResolver = new WayPointResolver();

                    // Only the first geocoder match is used.
                    List<BingMapsRESTToolkit.Location> geocoderPoints = await wayPointResolver.GetWayPointsAsync(poi.Address, 4);

                    if (geocoderPoints != null && geocoderPoints.Any())
                    {
                        poi.Latitude = geocoderPoints.First().GetLocation().Latitude;
                        poi.Longitude = geocoderPoints.First().GetLocation().Longitude;

                        // Give poi.Address the exact geocoded name we get back..
                        string address = await wayPointResolver.TryFindLocationAddressAsync((double)poi.Latitude, (double)poi.Longitude);

                        // When the reverse lookup returns null, the address as written on the card
                        // is kept.
                        if (address != null)
                        {
                            poi.Address = address;
                        }

                        // A geocoded location that fails IsValid discards the whole POI.
                        if (!poi.GetLocation().IsValid())
                        {

                            return null;
                        }
                    }
                    else
                    {

                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("ContactsHelper.GetPOIFromVCardAsync failed: {0}", ex), "Error");
                    return null;
                }
            }
            else
            {

                // Without GEO and without any address, the card cannot be placed and is skipped.
                return null;
            }

            // Type and category use the configured default names, falling back to the Text_Contact
            // resource when a setting is null or empty.
            if (string.IsNullOrEmpty(Properties.Settings.Default.ContactDefaultPOITypeName))
            {
                poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(Properties.Resources.Text_Contact, false);
            }
            else
            {
                poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(Properties.Settings.Default.ContactDefaultPOITypeName, false);
            }

            if (string.IsNullOrEmpty(Properties.Settings.Default.ContactDefaultPOICategoryName))
            {
                poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(Properties.Resources.Text_Contact, false);
            }
            else
            {
                poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(Properties.Settings.Default.ContactDefaultPOICategoryName, false);
            }

            return poi;
        }

        private static string TryGetEmailAddress(List<KeyValuePair<string, string>> customFields)
        {
            string result = null;
            List<string> emailAdresses = TryGetEMailAdressesFromCustomFields(customFields);

            if (emailAdresses != null && emailAdresses.Any())
            {
                result = string.Join(", ", emailAdresses.Select(a => a + " ").ToArray()).Trim();
            }

            return result;
        }

        private static string TryGetTitleFromCustomFields(List<KeyValuePair<string, string>> customFields)
        {
            if (customFields == null || !customFields.Any())
            {
                return null;
            }

            foreach (KeyValuePair<string, string> pair in customFields)
            {
                // Contains is a case-sensitive substring test, so a key such as "X-TITLE" also
                // matches; the first matching field with at least one non-empty part wins, and its
                // parts are joined by ", ".
                if (pair.Key.Contains("TITLE"))
                {
                    string[] values = pair.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    if (values != null && values.Any())
                    {
                        return string.Join(", ", values.Select(p => p).ToArray());
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gathers e-mail addresses stored in URL-keyed custom fields: the parts are joined, an
        /// "http//" or "https//" prefix is stripped, and a value is kept only if
        /// IsValidEmailAddress accepts it. The result is null when there are no custom fields, and
        /// otherwise a list that may be empty.
        /// </summary>
        private static List<string> TryGetEMailAdressesFromCustomFields(List<KeyValuePair<string, string>> customFields)
        {
            if (customFields == null || !customFields.Any())
            {
                return null;
            }

            List<string> result = new List<string>();

            foreach (KeyValuePair<string, string> pair in customFields)
            {
                if (pair.Key.Contains("URL"))
                {
                    string[] values = pair.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    if (values != null && values.Any())
                    {
                        string address = string.Join(", ", values.Select(p => p).ToArray());

                        if (address != null)
                        {
                            if (address.StartsWith("http//", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Replace removes every occurrence of the text, not only the
                                // leading one.
                                address = address.Replace("http//", string.Empty);

                            }
                            else if (address.StartsWith("https//", StringComparison.InvariantCultureIgnoreCase))
                            {
                                address = address.Replace("https//", string.Empty);
                            }
                        }

                        if (address != null && address.IsValidEmailAddress())
                        {
                            result.Add(address);
                        }
                    }
                }
            }

            return result;
        }

        private static List<string> TryGetURLsFromCustomFields(List<KeyValuePair<string, string>> customFields)
        {
            if (customFields == null || !customFields.Any())
            {
                return null;
            }

            List<string> result = new List<string>();

            foreach (KeyValuePair<string, string> pair in customFields)
            {
                if (pair.Key.Contains("URL"))
                {
                    string[] values = pair.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    if (values != null && values.Any())
                    {
                        string address = string.Join(", ", values.Select(p => p).ToArray());

                        if (address != null)
                        {
                            if (address.StartsWith("http//", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (address.Replace("http//", string.Empty).IsValidEmailAddress())
                                {
                                    continue;
                                }

                                // Like the stripping above, this Replace rewrites every "http//"
                                // in the value, not just the prefix.
                                address = address.Replace("http//", "http://");

                            }
                            else if (address.StartsWith("https//", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (address.Replace("https//", string.Empty).IsValidEmailAddress())
                                {
                                    continue;
                                }

                                address = address.Replace("https//", "https://");
                            }
                        }

                        result.Add(address);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when there are no custom fields; otherwise it returns one joined string per
        /// ADR-keyed field, so the value ";;Main St 1;Town;;12345" becomes "Main St 1, Town,
        /// 12345".
        /// </summary>
        private static List<string> TryGetAddressesFromCustomFields(List<KeyValuePair<string, string>> customFields)
        {
            if (customFields == null || !customFields.Any())
            {
                return null;
            }

            List<string> result = new List<string>();

            foreach (KeyValuePair<string, string> pair in customFields)
            {
                if (pair.Key.Contains("ADR"))
                {
                    string[] values = pair.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    if (values != null && values.Any())
                    {
                        result.Add(string.Join(", ", values.Select(p => p).ToArray()));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only StreetAddress is used from each entry; two entries give "Main St 1, Side Rd 2", and
        /// a null StreetAddress joins as an empty part.
        /// </summary>
        private static string GetAddressesCSV(List<vCardLib.Models.Address> addresses)
        {
            if (addresses == null || !addresses.Any())
            {
                return null;
            }

            if (addresses.Count() == 1)
            {
                return addresses.First().StreetAddress;

            }

            return string.Join(", ", addresses.Select(n => n.StreetAddress).ToArray());
        }

        /// <summary>
        /// Numbers of every type are joined by ", " in card order; with no numbers the result is
        /// null, and a single number is returned as it is.
        /// </summary>
        private static string GetPhoneNumbersCSV(List<TelephoneNumber> numbers)
        {
            if (numbers == null || !numbers.Any())
            {
                return null;
            }

            if (numbers.Count() == 1)
            {
                return numbers.First().Value;
            }

            return string.Join(", ", numbers.Select(n => n.Value).ToArray());
        }

        /// <summary>
        /// Imports the contact in one .msg file as at most one POI. A file without a contact does
        /// nothing, and a duplicate (same Name and Address in the database, when skipping is
        /// enabled) ends the method before saving. Every exception, including the missing-file one,
        /// is traced and swallowed.
        /// </summary>
        public static async Task ReadMsgFileAsync(string filename, MainViewModel mainViewModel, bool addToPOIListAndMap = false)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    throw new FileNotFoundException(filename);
                }

                // The using block disposes the message only after the POI has been built and
                // saved.
                using (MsgReader.Outlook.Storage.Message msg = new MsgReader.Outlook.Storage.Message(filename, FileAccess.Read))
                {
                    if (msg != null && msg.Contact != null)
                    {
                        POI poi = await GetPOIFromMsgFile(msg.Contact, mainViewModel.DB);

                        if (poi != null)
                        {
                            if (MainViewModel.IsSkipDuplicatePOIsEnabled)
                            {
                                if (mainViewModel.DB.POIs.Any(p => p.Name == poi.Name && p.Address == poi.Address))
                                {
                                    return;
                                }
                            }

                            mainViewModel.DB.POIs.Add(poi);
                            mainViewModel.DB.SaveChanges();

                            if (addToPOIListAndMap)
                            {
                                if (!mainViewModel.POIs.Any(p => p.Name == poi.Name && p.Address == poi.Address))
                                {
                                    PoiViewModel poiViewModel = new PoiViewModel(poi);
                                    mainViewModel.POIs.Add(poiViewModel);
                                    mainViewModel.Map.TryAddPOI(poiViewModel);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ContactsHelper.ReadMsgFile failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// There are no stored coordinates to read here, so a non-empty address is required and is
        /// always geocoded. The method returns null when the address is empty, when geocoding finds
        /// nothing, when the location is invalid, or when geocoding throws.
        /// </summary>
        private static async Task<POI> GetPOIFromMsgFile(MsgReader.Outlook.Storage.Contact contact, GpxDataModel db)
        {
            POI poi = db.POIs.Create();
            poi.GUID = Guid.NewGuid().ToString();

            poi.Name = contact.DisplayName;
            poi.Description = contact.Company;
            // Phone falls back from the primary number to the cellular number and then to the
            // business number, stopping at the first non-empty one.
            poi.Phone = contact.PrimaryTelephoneNumber;

            if (string.IsNullOrEmpty(poi.Phone))
            {
                poi.Phone = contact.CellularTelephoneNumber;
            }

            if (string.IsNullOrEmpty(poi.Phone))
            {
                poi.Phone = contact.BusinessTelephoneNumber;
            }

            // When only one of the two values is present, Trim removes the joining space: an empty
            // department and the function "Sales" give "Sales".
            poi.Comment = (contact.Department + " " + contact.Function).Trim();

            // WebSite takes the first non-empty value among the three e-mail addresses, the Html
            // property and the business home page.
            poi.WebSite = contact.Email1EmailAddress;

            if (string.IsNullOrEmpty(poi.WebSite))
            {
                poi.WebSite = contact.Email2EmailAddress;
            }

            if (string.IsNullOrEmpty(poi.WebSite))
            {
                poi.WebSite = contact.Email3EmailAddress;
            }

            if (string.IsNullOrEmpty(poi.WebSite))
            {
                poi.WebSite = contact.Html;
            }

            if (string.IsNullOrEmpty(poi.WebSite))
            {
                poi.WebSite = contact.BusinessHomePage;
            }

            // The parts are joined by single spaces, and empty parts leave double spaces inside:
            // street "Main 1", an empty postal code and city "Town" give "Main 1  Town". The
            // business address is tried first, then the home address, then the other address.
            poi.Address = (contact.BusinessAddressStreet + " " + contact.BusinessAddressPostalCode + " " + contact.BusinessAddressCity + " " + contact.BusinessAddressState + " " + contact.BusinessAddressCountry).Trim();

            if (string.IsNullOrEmpty(poi.Address))
            {
                poi.Address = (contact.HomeAddressStreet + " " + contact.HomeAddressPostalCode + " " + contact.HomeAddressCity + " " + contact.HomeAddressState + " " + contact.HomeAddressCountry).Trim();
            }

            if (string.IsNullOrEmpty(poi.Address))
            {
                poi.Address = (contact.OtherAddressStreet + " " + contact.OtherAddressPostalCode + " " + contact.OtherAddressCity + " " + contact.OtherAddressState + " " + contact.OtherAddressCountry).Trim();
            }

            // Without any address text the contact cannot be geocoded and is skipped.
            if (string.IsNullOrEmpty(poi.Address))
            {
                return null;

            }

            try
            {
                WayPointResolver wayPointResolver = new WayPointResolver();

                // As on the vCard path, only the first match is used, and a non-null
                // reverse-lookup result then replaces the address.
                List<BingMapsRESTToolkit.Location> geocoderPoints = await wayPointResolver.GetWayPointsAsync(poi.Address, 4);

                if (geocoderPoints != null && geocoderPoints.Any())
                {
                    poi.Latitude = geocoderPoints.First().GetLocation().Latitude;
                    poi.Longitude = geocoderPoints.First().GetLocation().Longitude;

                    // Give poi.Address the exact geocoded name we get back...
                    string address = await wayPointResolver.TryFindLocationAddressAsync((double)poi.Latitude, (double)poi.Longitude);

                    if (address != null)
                    {
                        poi.Address = address;
                    }

                    if (!poi.GetLocation().IsValid())
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ContactsHelper.GetPOIFromMsgFile failed: {0}", ex), "Error");
                return null;
            }

            // Type and category defaults are resolved the same way as for vCards.
            if (string.IsNullOrEmpty(Properties.Settings.Default.ContactDefaultPOITypeName))
            {
                poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(Properties.Resources.Text_Contact, false);
            }
            else
            {
                poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(Properties.Settings.Default.ContactDefaultPOITypeName, false);
            }

            if (string.IsNullOrEmpty(Properties.Settings.Default.ContactDefaultPOICategoryName))
            {
                poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(Properties.Resources.Text_Contact, false);
            }
            else
            {
                poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(Properties.Settings.Default.ContactDefaultPOICategoryName, false);
            }

            return poi;
        }
    }
}
