/*
 * Keeps one shared list of regional offers and chooses which one, if any, applies to the last
 * point of a track or route, then tells the UI through the MVVM Light messenger. Open has to run
 * first: it loads offers from a local custom JSON file and then from Azure Storage. Until IsOpen
 * is true, every lookup returns false or null and every publish does nothing. The TryPublishOffer
 * overloads call HasMatchingOffer and then GetMatchingOffer. Both filter the shared list by the
 * current UI culture's ISO code and by whether an offer's bounds intersect the location.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Managers
{
    public class RegionalOffersManager
    {
        #region Fields

        /// <summary>
        /// Created lazily by RegionalOffers and holds custom offers (IsCustom set) and storage
        /// offers together.
        /// </summary>
        private List<RegionalOffer> regionalOffers;
        /// <summary>
        /// Created lazily by Current; the private constructor leaves Current as the only way to get
        /// an instance.
        /// </summary>
        private static RegionalOffersManager current;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Set only at the end of a successful non-offline Open and cleared by Close; it gates
        /// every query and publish.
        /// </summary>
        public bool IsOpen { get; private set; }

        public List<RegionalOffer> RegionalOffers
        {
            get
            {
                if (regionalOffers == null)
                {
                    regionalOffers = new List<RegionalOffer>();
                }

                return regionalOffers;
            }
        }

        public static RegionalOffersManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new RegionalOffersManager();
                }

                return current;
            }
        }

        private Random Random { get; } = new Random();

        #endregion Properties

        #region Constructors

        private RegionalOffersManager()
        {
        }

        #endregion Constructors

        #region Methods

        public void Open()
        {
            Open(MainViewModel.Current.IsOfflineModeActive);
        }

        public void Open(bool isOfflineModeActive)
        {
            try
            {
                // In offline mode nothing is loaded and IsOpen stays false, so every later lookup
                // finds nothing.
                if (isOfflineModeActive)
                {
                    return;
                }

                // Once open, further Open calls do nothing; after Close, the next Open clears the
                // list and reloads it.
                if (!IsOpen)
                {
                    RegionalOffers.Clear();
                    var file = System.IO.Path.Combine(PathHelper.GetRegionsFolder(), "CustomRegions.json");
                    if (System.IO.File.Exists(file))
                    {
                        var offers = Newtonsoft.Json.JsonConvert.DeserializeObject<List<RegionalOffer>>(System.IO.File.ReadAllText(file));
                        if (offers != null && offers.Any())
                        {
                            // Offers without a Diameter are skipped because matching ignores them
                            // anyway; when two offers match each other through IsMatch, only the
                            // one with the smaller diameter is kept.
                            foreach (var offer in offers.Where(o => o.Diameter != null).OrderBy(o => o.Diameter))
                            {
                                if (!RegionalOffers.Any(o => o.IsMatch(offer)))
                                {
                                    // The flag lets SetCustomOffers find and replace these entries
                                    // later.
                                    offer.IsCustom = true;
                                    RegionalOffers.Add(offer);
                                }
                            }
                        }
                    }

                    // Get regional offers from Azure Storage
                    var items = AzureStorageHelper.GetRegionalOffers(false);
                    if (items != null && items.Any())
                    {
                        // Storage offers are added after the custom ones, so a storage offer that
                        // matches an existing custom offer is dropped and the custom one wins.
                        foreach (var offer in items.Where(o => o.Diameter != null).OrderBy(o => o.Diameter))
                        {
                            if (!RegionalOffers.Any(o => o.IsMatch(offer)))
                            {
                                RegionalOffers.Add(offer);
                            }
                        }
                    }

                    // Reached only when both loads ran without throwing; an exception leaves
                    // IsOpen false, so a later Open retries from scratch.
                    IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("RegionalOffersManager.Open failed: {0}", ex), "Error");
            }
        }

        public void Refresh()
        {
            try
            {
                if (IsOpen)
                {
                    // Unlike Open, the fetched result replaces the whole list, custom offers
                    // included, with no Diameter filter or IsMatch check; an empty or null result
                    // keeps the current list.
                    var offers = AzureStorageHelper.GetRegionalOffers(true);
                    if (offers != null && offers.Any())
                    {
                        RegionalOffers.Clear();
                        RegionalOffers.AddRange(offers);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("RegionalOffersManager.Refresh failed: {0}", ex), "Error");
            }
        }

        public void Close()
        {
            // Only the flag is reset; the loaded offers stay in memory until the next Open clears
            // them.
            if (IsOpen)
            {
                IsOpen = false;
            }
        }

        public bool HasMatchingOffer(CurrentTrackViewModel track)
        {
            // Needs at least two track points and tests only the last one.
            if (IsOpen && track != null && track.TrackPoints != null && track.TrackPoints.Count >= 2)
            {
                return HasMatchingOffer(track.TrackPoints.Last().GetLocation());
            }

            return false;
        }

        public bool HasMatchingOffer(RouteViewModel route)
        {
            if (IsOpen && route != null && route.RoutePoints != null && route.RoutePoints.Count >= 2)
            {
                // A null last point gives a null location, which the location overload treats as
                // no match.
                return HasMatchingOffer(route.RoutePoints.LastOrDefault()?.Location);
            }

            return false;
        }

        public bool HasMatchingOffer(Microsoft.Maps.MapControl.WPF.Location location)
        {
            if (IsOpen)
            {
                if (location == null || !location.IsValid())
                {
                    return false;
                }

                // Any stops at the first intersecting offer, so the ordering does not change the
                // result.
                return RegionalOffers
                    .Where(r => r.Diameter != null
                             && r.ISOCode == UiCulture.CurrentCulture.ISOCode)
                    .OrderBy(r => r.Diameter)
                    .Where(r => r.Bounds.Intersects(location.GetLocationRect()))
                    .Any();
            }
            return false;
        }

        public RegionalOffer GetMatchingOffer(CurrentTrackViewModel track)
        {
            if (IsOpen && track != null && track.TrackPoints != null && track.TrackPoints.Count >= 2)
            {
                return GetMatchingOffer(track.TrackPoints.Last().GetLocation());
            }

            return null;
        }

        public RegionalOffer GetMatchingOffer(RouteViewModel route)
        {
            if (IsOpen && route != null && route.RoutePoints != null && route.RoutePoints.Count >= 2)
            {
                return GetMatchingOffer(route.RoutePoints.Last().Location);
            }

            return null;
        }

        public RegionalOffer GetMatchingOffer(Microsoft.Maps.MapControl.WPF.Location location)
        {
            try
            {
                if (!IsOpen)
                {
                    return null;
                }

                if (location == null || !location.IsValid())
                {
                    return null;
                }

                var matchingOffers = RegionalOffers
                    .Where(r => r.Diameter != null
                             && r.ISOCode == UiCulture.CurrentCulture.ISOCode)
                    .OrderBy(r => r.Diameter)
                    .Where(r => r.Bounds.Intersects(location.GetLocationRect()))
                    .ToList();

                if (matchingOffers.Count == 1)
                {
                    return matchingOffers.First();
                }
                else if (matchingOffers.Any())
                {
                    // For example, matches with diameters 50, 50 and 300 give a first group of two
                    // 50s; one is picked at random, and since 50 < 200 it is returned. Matches of
                    // 250 and 400 give a first group holding only 250, which is not < 200, so the
                    // code falls through to an equal-chance pick among all matches.
                    var groupings = matchingOffers.GroupBy(r => r.Diameter);
                    if (groupings.Any())
                    {
                        // The upper bound of Random.Next is exclusive, so the index always falls
                        // inside the group.
                        var index = Random.Next(0, groupings.First().Count());

                        var offer1 = groupings.First().ElementAt(index);
                        if (offer1.Diameter < 200)
                        {
                            return offer1;
                        }
                    }

                    var index2 = Random.Next(0, matchingOffers.Count());
                    return matchingOffers.ElementAt(index2);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("RegionalOffersManager.GetMatchingOffer failed: {0}", ex), "Error");
            }
            // Null covers four cases: closed, invalid location, no match, or an exception.
            return null;
        }

        public void TryPublishOffer(CurrentTrackViewModel track)
        {
            try
            {
                if (!IsOpen)
                {
                    return;
                }

                if (HasMatchingOffer(track))
                {
                    // This runs the same filter a second time; if it returns null, no message is
                    // sent at all.
                    var offer = GetMatchingOffer(track);
                    if (offer != null)
                    {
                        // send it to the UI
                        Messenger.Default.Send(new MatchingRegionalOfferChangedMessage(offer));
                    }
                }
                else
                {
                    // Runs when the manager is open but the track has no matching offer, so the UI
                    // drops any offer shown before.
                    ClearOffer();
                }
            }
            catch (Exception ex)
            {
                Trace.Write(string.Format("RegionalOffersManager.TryPublishOffer failed: {0}", ex), "Error");
            }
        }

        public void TryPublishOffer(RouteViewModel route)
        {
            try
            {
                if (!IsOpen)
                {
                    return;
                }

                if (HasMatchingOffer(route))
                {
                    var offer = GetMatchingOffer(route);
                    if (offer != null)
                    {
                        // send it to the UI
                        Messenger.Default.Send(new MatchingRegionalOfferChangedMessage(offer));
                    }
                }
                else
                {
                    // Same as the track overload: an open manager with no match for the route
                    // clears the displayed offer.
                    ClearOffer();
                }
            }
            catch (Exception ex)
            {
                Trace.Write(string.Format("RegionalOffersManager.TryPublishOffer failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// A message built without an offer tells receivers that no offer applies.
        /// </summary>
        public void ClearOffer()
        {
            // send it to the UI
            Messenger.Default.Send(new MatchingRegionalOfferChangedMessage());
        }

        /// <summary>
        /// Does not check IsOpen and does not set IsCustom on the new offers, so a later call
        /// removes them only if the caller set that flag.
        /// </summary>
        public void SetCustomOffers(IEnumerable<RegionalOffer> customOffers)
        {
            foreach (var offer in RegionalOffers.Where(o => o.IsCustom).ToList())
            {
                RegionalOffers.Remove(offer);
            }

            RegionalOffers.AddRange(customOffers);
        }

        public void TryRemove(RegionalOffer offer)
        {
            // List.Remove takes out only the first entry equal to the offer.
            if (RegionalOffers.Any(o => o == offer))
            {
                RegionalOffers.Remove(offer);
            }
        }

        #endregion Methods
    }
}
