/*
 * Translates text between two UI cultures through the DeepL client, falling back to the
 * untranslated text whenever translation is not needed or fails. A single client is created lazily
 * on first use of Translator and reused for every later call.
 */
using System;
using System.Threading.Tasks;
using DeepL.Model;
using DorsaTia.Models;

namespace DorsaTia.Helpers
{
    internal class TranslatorHelper
    {
        private static DeepL.Translator translator;

        public static DeepL.Translator Translator
        {
            get
            {
                if (translator == null)
                {
                    translator = new DeepL.Translator("YOUR_DEEPL_AUTH_KEY");
                }
                return translator;
            }
        }

        /// <summary>
        /// Returns null for null or empty text. Otherwise it returns the input unchanged when
        /// either culture is missing, when the cultures or their DeepL codes match, when DeepL
        /// gives no result, or when an exception is caught and logged.
        /// </summary>
        internal static async Task<string> TranslateTextAsync(string text, string cultureSource, string cultureTarget)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                {
                    return null;
                }

                if (string.IsNullOrEmpty(cultureSource) || string.IsNullOrEmpty(cultureTarget))
                {
                    return text;
                }

                if (cultureSource != cultureTarget)
                {
                    string cultureDeepSource = UiCulture.GetDeeplCultureSource(cultureSource);
                    string cultureDeepTarget = UiCulture.GetDeeplCultureTarget(cultureTarget);
                    if (cultureDeepSource != cultureDeepTarget)
                    {
                        TextResult result = await Translator.TranslateTextAsync(text, cultureDeepSource, cultureDeepTarget);
                        if (result != null)
                        {
                            return result.Text;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"TranslatorHelper.Translate failed: {ex}", "Warning");
            }
            return text;
        }
    }
}
