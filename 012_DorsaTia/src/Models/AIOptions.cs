/*
 * Keeps one shared, static list of AI prompt templates. Open loads the list from AIOptions.json in
 * the user settings folder. If that file is missing, unreadable or empty, Open builds eight
 * built-in defaults and writes them back to the same path. Until Open or CreateDefaults has run,
 * every GetPrompt overload sees only the empty list that the Items getter creates on first use.
 * GetPrompt picks a template by route point role, by option type or for a point of interest.
 * FormatPrompt then fills the numbered placeholders {0} to {10} from its eleven arguments, in
 * order, and appends a newline.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Models
{
    public class AIOptions
    {
        private static List<AIOption>? items;

        /// <summary>
        /// The getter never returns null, even though the type is nullable. Setting null only makes
        /// the next read create a fresh empty list.
        /// </summary>
        public static List<AIOption>? Items
        {
            get
            {
                if (items == null)
                {
                    items = new List<AIOption>();
                }
                return items;
            }
            set
            {
                items = value;
            }
        }

        public static void Open()
        {
            // Clearing empties the list object that is current now. A caller still holding that
            // reference sees it empty, even when a loaded file later replaces Items with a new
            // list.
            if (Items.Any())
            {
                Items.Clear();
            }

            string optionsPath = Path.Combine(Helpers.PathHelper.GetUserSettingsFolder(), "AIOptions.json");

            if (File.Exists(optionsPath))
            {
                try
                {
                    var fileItems = JsonConvert.DeserializeObject<List<AIOption>>(File.ReadAllText(optionsPath));
                    // A file that holds "null" or "[]" counts as invalid. It goes to the catch
                    // below, so the defaults are loaded and the file on disk is overwritten with
                    // them.
                    if (fileItems == null || fileItems.Count == 0)
                    {
                        throw new InvalidDataException("AIOptions.json does not contain a single prompt.");
                    }
                    Items = fileItems;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"AIOptions.Open failed, defaults will be used: {ex.Message}", "Warning");
                    // CreateDefaults fills Items in memory before the write is attempted, so the
                    // defaults stay in effect even if writing the file fails.
                    string optionItems = CreateDefaults();
                    TryWriteOptionsFile(optionsPath, optionItems);
                }
            }
            else
            {
                string optionItems = CreateDefaults();
                TryWriteOptionsFile(optionsPath, optionItems);
            }
        }

        /// <summary>
        /// Writing AIOptions.json must not fail the whole app. Defaults are already loaded in memory.
        /// </summary>
        private static void TryWriteOptionsFile(string optionsPath, string json)
        {
            try
            {
                // File.WriteAllText does not create missing folders, so the settings folder is
                // created first when it does not exist yet.
                string? dir = Path.GetDirectoryName(optionsPath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                File.WriteAllText(optionsPath, json);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"AIOptions: '{optionsPath}' could not be written: {ex.Message}", "Warning");
            }
        }

        /// <summary>
        /// Replaces the whole list with eight templates, one for each option type, and returns them
        /// as indented JSON for Open to write. Each placeholder number refers to the argument order
        /// of FormatPrompt: for example, {4} is the target language and {9} is the distance from
        /// the start.
        /// </summary>
        public static string CreateDefaults()
        {
            Items.Clear();
            Items.Add(new AIOption() { OptionType = AIOption.AIOptionType.IsSummary, Prompt = "Describe the landscape and some sights of a trip from '{0}' to '{1}' in {4} language. Format the result in plain text. " });
            Items.Add(new AIOption() { OptionType = AIOption.AIOptionType.IsIntro, Prompt = "Create a 'before we go' information from the perspective of a '{3}' in {4} language. Format the result in plain text. " });
            Items.Add(new AIOption() { OptionType = AIOption.AIOptionType.IsOutro, Prompt = "Close with some nice words about the landscape of the end of the trip at address: '{1}' in {4} language. Format the result in plain text. " });
            Items.Add(new AIOption() { OptionType = AIOption.AIOptionType.IsStart, Prompt = "Describe the landscape and the sights along the following route in {4} language, with a maximum number of tokens = {5}, from the perspective of a {3}, using this list of stopps: Start at {0}, " });
            Items.Add(new AIOption() { OptionType = AIOption.AIOptionType.IsShaping, Prompt = "Via point at {0}, "});
            // This is the only default that sets HasPause. Its text uses the stop index {8}, the
            // distance {9} and the pause minutes {10}.
            Items.Add(new AIOption() { OptionType = AIOption.AIOptionType.IsVia, HasPause = true, Prompt = "Stop #{8}: after {9} km at {0}, Pause: {10} minutes, " });
            Items.Add(new AIOption() { OptionType = AIOption.AIOptionType.IsEnd, Prompt = "End of route at '{0}' after {9} km" });
            Items.Add(new AIOption() { OptionType = AIOption.AIOptionType.IsPOI, Prompt = "Stop #{8}: after {9} km at a point of interest named: '{6}' with address: '{0}', " });
            return JsonConvert.SerializeObject(Items, Formatting.Indented);
        }

        /// <summary>
        /// Returns null when there are no templates or no point. Throws if options is null, because
        /// RoutePointType is read without a check. When shaping is available, shaping points are
        /// dropped in ViaPoints and StartFinish modes, and StartFinish mode also drops every point
        /// that is not an edge. The remaining points get the first template matching their role,
        /// tried in the order first, last, via, then shaping. A point flagged both first and last
        /// therefore gets the IsStart template.
        /// </summary>
        public static string? GetPrompt(EditGpxRoutePointViewModel point, AIDescriptionOptionsViewModel options)
        {
            if (Items.IsNullOrEmpty())
            {
                return null;
            }
            if (point == null)
            {
                return null;
            }
            if (MainViewModel.Current.IsShapingAvailable == true)
            {
                if (point.IsShapingPoint == true)
                {
                    if (options.RoutePointType == AIDescriptionRoutePointTypeEnum.ViaPoints ||
                        options.RoutePointType == AIDescriptionRoutePointTypeEnum.StartFinish)
                    {
                        return null;
                    }
                }
            }
            if (options.RoutePointType == AIDescriptionRoutePointTypeEnum.StartFinish)
            {
                if (point.IsEdge != true)
                {
                    return null;
                }
            }
            if (point.IsFirst == true)
            {
                if (Items.Any(i => i.OptionType == AIOption.AIOptionType.IsStart))
                {
                    return Items.First(i => i.OptionType == AIOption.AIOptionType.IsStart).Prompt;
                }
            }
            if (point.IsLast == true)
            {
                if (Items.Any(i => i.OptionType == AIOption.AIOptionType.IsEnd))
                {
                    return Items.First(i => i.OptionType == AIOption.AIOptionType.IsEnd).Prompt;
                }
            }
            if (point.IsViaPoint == true)
            {
                if (Items.Any(i => i.OptionType == AIOption.AIOptionType.IsVia))
                {
                    return Items.First(i => i.OptionType == AIOption.AIOptionType.IsVia).Prompt;
                }
            }
            if (point.IsShapingPoint == true)
            {
                if (Items.Any(i => i.OptionType == AIOption.AIOptionType.IsShaping))
                {
                    return Items.First(i => i.OptionType == AIOption.AIOptionType.IsShaping).Prompt;
                }
            }
            // Summary, then Intro, then Outro are reached only for a shaping point when no
            // IsShaping template exists. Each is tried in turn before the general fallback below.
            if (point.IsShapingPoint == true)
            {
                if (Items.Any(i => i.OptionType == AIOption.AIOptionType.IsSummary))
                {
                    return Items.First(i => i.OptionType == AIOption.AIOptionType.IsSummary).Prompt;
                }
            }
            if (point.IsShapingPoint == true)
            {
                if (Items.Any(i => i.OptionType == AIOption.AIOptionType.IsIntro))
                {
                    return Items.First(i => i.OptionType == AIOption.AIOptionType.IsIntro).Prompt;
                }
            }
            if (point.IsShapingPoint == true)
            {
                if (Items.Any(i => i.OptionType == AIOption.AIOptionType.IsOutro))
                {
                    return Items.First(i => i.OptionType == AIOption.AIOptionType.IsOutro).Prompt;
                }
            }
            // Fallback for a point with no matching role or template, such as an ordinary point
            // that is neither first, last, via nor shaping. It gets the Via template, or null if
            // the list has none.
            if (Items.Any(i => i.OptionType == AIOption.AIOptionType.IsVia))
            {
                return Items.First(i => i.OptionType == AIOption.AIOptionType.IsVia).Prompt;
            }

            return null;
        }

        /// <summary>
        /// Returns the prompt of the first template with the given type, or null when the list is
        /// empty or no template has that type.
        /// </summary>
        public static string GetPrompt(AIOption.AIOptionType aIOptionType)
        {
            if (Items.IsNullOrEmpty())
            {
                return null;
            }

            var item = Items.FirstOrDefault(i => i.OptionType == aIOptionType);
            return item?.Prompt ?? null;
        }

        /// <summary>
        /// The point of interest is only checked for null; its contents do not affect which
        /// template is chosen. With no IsPOI template, FirstOrDefault yields null.
        /// </summary>
        public static string? GetPrompt(PoiViewModel poi)
        {
            if (poi == null)
            {
                return null;
            }

            var item = Items.FirstOrDefault(i => i.OptionType == AIOption.AIOptionType.IsPOI);
            return item?.Prompt ?? null;
        }

        /// <summary>
        /// The argument order fixes the placeholder numbers: address1 fills {0} and pauseInMinutes
        /// fills {10}. For example, "Stop #{8}: after {9} km at {0}, " with stop index "2",
        /// distance "34" and address "Main St" becomes "Stop #2: after 34 km at Main St, " followed
        /// by a newline.
        /// </summary>
        public static string FormatPrompt(string prompt, string address1, string address2, string nameOfRoad, string perspective, string targetLanguage, string maxTokens, string poiName, string poiDescription, string stopPointIndex, string distanceFromStart, string pauseInMinutes)
        {
            var parameters = new List<string>() { address1, address2, nameOfRoad, perspective, targetLanguage, maxTokens, poiName, poiDescription, stopPointIndex, distanceFromStart, pauseInMinutes };

            return FormatPrompt(prompt, parameters);
        }

        /// <summary>
        /// The counter i turns each list position into a placeholder such as "{3}", and every
        /// occurrence of it is replaced. "{1}" does not match inside "{10}", because the closing
        /// brace must follow the digit directly. Text inserted by an earlier pass that contains a
        /// later placeholder, such as "{9}", is replaced again by that later pass.
        /// </summary>
        private static string FormatPrompt(string prompt, List<string>? parameters)
        {
            string prompt1 = prompt;

            // With no parameters the prompt comes back unchanged and without the trailing newline.
            // The public overload always passes eleven values, so its result always ends with a
            // newline.
            if (parameters.IsNullOrEmpty())
            {
                return prompt1;
            }

            int i = 0;
            foreach (string s in parameters)
            {
                string parameter = @"{" + i++ + @"}";
                if (prompt1.Contains(parameter))
                {
                    prompt1 = prompt1.Replace(parameter, s);
                }
            }

            return prompt1 + Environment.NewLine;
        }
    }
}
