/*
 * Read-only contract for a described place or item: identity, category, text and contact details,
 * location, attachment, EXIF text and hashtags.
 */
using System;

namespace DorsaTia.Contracts;

public interface IInfoProvider
{
    string? GUID { get; }
    string? Category { get; }
    string? Type { get; }
    string Name { get; }
    string Description { get; }
    string Comment { get; }
    string Address { get; }
    string Phone { get; }
    string WebSite { get; }
    /// <summary>
    /// Coordinates and elevation are nullable, so a missing value need not be reported as zero.
    /// </summary>
    double? Latitude { get; }
    double? Longitude { get; }
    double? Elevation { get; }

    string Attachment { get; }
    string? ExifInfo { get; }
    string HashTags { get; }
}
