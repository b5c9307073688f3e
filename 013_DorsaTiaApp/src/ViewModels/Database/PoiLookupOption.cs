/*
 * Holds one read-only POI lookup entry with an optional id, a display name, and an icon path
 * resolved once from the thumbnail name.
 */
using DorsaTia.App.Helpers;

namespace DorsaTia.App.ViewModels.Database
{
	public sealed class PoiLookupOption
	{
		public PoiLookupOption(int? id, string name, string thumbnailName)
		{
			Id = id;
			Name = name;
			IconPath = PoiIcons.ResolveIconPath(thumbnailName);
		}

		public int? Id { get; }

		public string Name { get; }

		public string IconPath { get; }

		/// <summary>
		/// Controls that show items through ToString display the name.
		/// </summary>
		public override string ToString() => Name;
	}
}
