using System;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Turns HTML (as the AI service returns it) into plain text.
    /// </summary>
    public static class HtmlHelper
    {
        /// <summary>
        /// The text of the document without tags, scripts and styles; block elements and line
        /// breaks become line breaks, entities are decoded. Null or empty input gives an empty text.
        /// </summary>
        public static string GetPlainText(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }

            try
            {
                var document = new HtmlDocument();
                document.LoadHtml(html);

                foreach (var node in document.DocumentNode.SelectNodes("//script|//style") ?? new HtmlNodeCollection(null))
                {
                    node.Remove();
                }

                foreach (var node in document.DocumentNode.SelectNodes("//br|//p|//div|//li|//h1|//h2|//h3|//h4|//h5|//h6|//tr") ?? new HtmlNodeCollection(null))
                {
                    node.ParentNode.InsertBefore(document.CreateTextNode(Environment.NewLine), node);
                }

                string text = WebUtility.HtmlDecode(document.DocumentNode.InnerText);

                // Runs of blank lines and trailing spaces left by the markup are collapsed.
                text = Regex.Replace(text, @"[ \t]+(\r?\n)", "$1");
                text = Regex.Replace(text, @"(\r?\n){3,}", Environment.NewLine + Environment.NewLine);

                return text.Trim();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"HtmlHelper.GetPlainText failed: {ex}", "Error");
            }

            return html;
        }
    }
}
