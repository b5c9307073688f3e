using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DorsaTia.TdmFormat
{
    internal static class TdmXml
    {
        /// <summary>localName match means any prefix
        /// or none at all still reads.</summary>
        internal static XElement FindChild (XElement parent, string localName)
        {
            if (parent == null)
            {
                return null;
            }
            foreach (XElement e in parent.Elements ())
            {
                if (e.Name.LocalName == localName)
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>Matches only a child in the TDM namespace.</summary>
        internal static XElement FindTdmChild (XElement parent, string localName)
        {
            if (parent == null)
            {
                return null;
            }
            // Element matches namespace and local name exactly, so a same-named child in another
            // namespace is skipped.
            return parent.Element (TdmConstants.Ns + localName);
        }

        /// <summary>The first extension block an element carries.</summary>
        internal static XElement FindExtensions (XElement parent)
        {
            // Namespace-blind, so a GPX block under any prefix is found.
            return FindChild (parent, "extensions");
        }

        /// <summary>Every extension block an element carries, in document order.</summary>
        internal static System.Collections.Generic.List<XElement> AllExtensions (XElement parent)
        {
            var found = new List<XElement> ();
            if (parent == null)
            {
                return found;
            }
            foreach (XElement child in parent.Elements ())
            {
                if (child.Name.LocalName == "extensions")
                {
                    found.Add (child);
                }
            }
            return found;
        }

        /// <summary>Searched in every extension block the element carries, not just the first.</summary>
        internal static XElement FindInExtensions (XElement carrier, string localName)
        {
            if (carrier == null)
            {
                return null;
            }
            // Stops at the first block holding a TDM-namespace match; later blocks are not
            // consulted.
            foreach (XElement extensions in AllExtensions (carrier))
            {
                XElement found = FindTdmChild (extensions, localName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Like FindInExtensions but namespace-blind, collecting every match in every
        /// extension block, so a value another tool wrote still reads.</summary>
        internal static List<XElement> FindAnyInExtensions (XElement carrier, string localName)
        {
            List<XElement> found = new List<XElement> ();
            if (carrier == null)
            {
                return found;
            }
            foreach (XElement extensions in AllExtensions (carrier))
            {
                foreach (XElement child in extensions.Elements ())
                {
                    if (child.Name.LocalName == localName)
                    {
                        found.Add (child);
                    }
                }
            }
            return found;
        }

        /// <summary>Adds a new extension block in the carrier's namespace, before its first route
        /// point or track segment, or at the end when it has none.</summary>
        internal static XElement CreateExtensions (XElement parent)
        {
            // The new block takes the carrier's own namespace so it sits in the same vocabulary as
            // its siblings.
            XElement container = new XElement (parent.Name.Namespace + "extensions");
            XElement after = parent.Elements ().FirstOrDefault (
                e => e.Name.LocalName == "rtept" || e.Name.LocalName == "trkseg");
            if (after != null)
            {
                after.AddBeforeSelf (container);
            }
            else
            {
                parent.Add (container);
            }
            return container;
        }

        internal static string ReadValue (XElement parent, string localName)
        {
            XElement e = FindTdmChild (parent, localName);
            return e == null ? null : Clean (e.Value);
        }

        internal static string ReadAttribute (XElement element, string name)
        {
            if (element == null)
            {
                return null;
            }
            XAttribute a = element.Attribute (name);
            return a == null ? null : Clean (a.Value);
        }

        /// <summary>
        /// Null, empty and whitespace-only all collapse to null; any other value is returned
        /// trimmed.
        /// </summary>
        internal static string Clean (string value)
        {
            if (string.IsNullOrEmpty (value))
            {
                return null;
            }
            string t = value.Trim ();
            return t.Length == 0 ? null : t;
        }

        internal static void AddValue (XElement parent, string localName, string value)
        {
            // Null or empty values are skipped, so no empty TDM element is written;
            // whitespace-only values are still written.
            if (string.IsNullOrEmpty (value))
            {
                return;
            }
            parent.Add (new XElement (TdmConstants.Ns + localName, value));
        }

        /// <summary>Removes the TDM-namespace elements of that name from one extension block.</summary>
        internal static void RemoveOwn (XElement extensions, string localName)
        {
            if (extensions == null)
            {
                return;
            }
            // ToList first, because removing while enumerating the live sequence would end the
            // loop early.
            foreach (XElement e in extensions.Elements (TdmConstants.Ns + localName).ToList ())
            {
                e.Remove ();
            }
        }

        /// <summary>Removes the field from every extension block the carrier holds and adds the
        /// replacement to the block that held it first, else to the first or a new block.</summary>
        internal static void Replace (XElement carrier, string localName, XElement replacement)
        {
            if (carrier == null)
            {
                return;
            }
            XElement preferred = null;
            // Every block is stripped, so duplicates spread over several blocks end as at most one
            // element.
            foreach (XElement extensions in AllExtensions (carrier))
            {
                if (preferred == null && FindTdmChild (extensions, localName) != null)
                {
                    preferred = extensions;
                }
                RemoveOwn (extensions, localName);
            }
            // A null replacement makes this a pure delete, and no empty extensions block is
            // created.
            if (replacement == null)
            {
                return;
            }
            if (preferred == null)
            {
                preferred = FindExtensions (carrier);
            }
            // A new block is created only when the carrier has no extensions at all.
            if (preferred == null)
            {
                preferred = CreateExtensions (carrier);
            }
            preferred.Add (replacement);
        }
    }
}
