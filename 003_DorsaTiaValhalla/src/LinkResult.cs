namespace DorsaTia.Valhalla;

/// <summary>Outcome of linking/copying a downloaded tile package into place.</summary>
public enum LinkResult {
  /// <summary>The downloaded file was linked to the region path.</summary>
  HardLink,
  /// <summary>The file was copied.</summary>
  Copied,
  /// <summary>The destination was already present.</summary>
  AlreadyPresent,
  /// <summary>Same as <see cref="HardLink"/>.</summary>
  HardLinked = HardLink,
}
