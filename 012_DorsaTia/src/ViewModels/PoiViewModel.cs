/*
 * Wraps one point of interest for the map UI. It is built from a database POI, a GPX waypoint, a
 * KML placemark, a search result or a raw location, and its fields raise change notifications. It
 * also builds a map Pushpin whose template depends on the global display type, the POI's icon and
 * its type string. The Type and Category strings are kept paired with POIType and POICategory
 * objects looked up through the type and category managers, and either side fills the other
 * lazily. Commands and image actions send Messenger messages or write to the database and
 * attachment files. Static methods store lists or single POIs as encoded JSON files and restore
 * them, rebuilding their pushpins.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using SharpKml.Dom;
using Point = System.Windows.Point;
using Location = Microsoft.Maps.MapControl.WPF.Location;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;
using DataModel = DorsaTia.DataModel;

namespace DorsaTia.ViewModels
{
	/// <summary>
	/// Describes a view model for a POI.
	/// </summary>
	public class PoiViewModel : ViewModelBase, IInfoProvider
	{
		#region Fields

		/// <summary>
		/// Window searched for the pushpin ControlTemplates; it is read through Parent, which falls
		/// back to the main window.
		/// </summary>
		private Window parent;
		/// <summary>
		/// The window constructor is the only place here that sets this, and it sets it to false.
		/// </summary>
		private bool hasParent;
		private bool isVisible;
		private bool isPreviewItem;
		[JsonIgnore]
		private Pushpin pushpin;
		private Location location;
		private double? elevation;
		private BitmapImage thumbnail;
		private string attachment;
		private double? proximity;
		private string name;
		private string description;
		private string comment;
		private string address;
		private string phone;
		private string webSite;
		/// <summary>
		/// Name strings mirrored by poiType and poiCategory below; each getter fills its value from
		/// the other side when its own is empty.
		/// </summary>
		private string type;
		private string category;
		private DataModel.POIType poiType;
		private DataModel.POICategory poiCategory;
		private string exif;
		private string hashTags;
		private bool isPowerSearchFallbackItem;

		#endregion

		#region IInfoProvider implementation

		/// <summary>
		/// These explicit members expose the same data to IInfoProvider consumers; Latitude and
		/// Longitude come out null while no Location is set.
		/// </summary>
		string IInfoProvider.GUID => GUID;

		string IInfoProvider.Type => Type;

		string IInfoProvider.Category => Category;

		string IInfoProvider.Name => Name;

		string IInfoProvider.Description => Description;

		string IInfoProvider.Address => Address;

		string IInfoProvider.Phone => Phone;

		string IInfoProvider.WebSite => WebSite;

		double? IInfoProvider.Latitude => Location?.Latitude;

		double? IInfoProvider.Longitude => Location?.Longitude;

		double? IInfoProvider.Elevation => this.Elevation;

		string IInfoProvider.Attachment => Attachment;

		string IInfoProvider.ExifInfo => Exif;

		string IInfoProvider.HashTags => HashTags;

		#endregion
		/// <summary>
		/// The first read with no parent takes MainViewModel.GetMainWindow() and caches it, so
		/// later reads return that window without asking again.
		/// </summary>
		internal Window Parent
		{
			get
			{
				if (null == parent)
				{
					parent = MainViewModel.GetMainWindow();
				}

				return this.parent;
			}
			set
			{
				parent = value;
			}
		}

		#region Additional properties

		[JsonIgnore]
		internal SnappedPoint SnappedPoint { get; set; }

		[JsonIgnore]
		public bool IsQuickRoutingPOI { get; set; }

		/// <summary>
		/// Empty when no SnappedPoint is attached, which makes HasRoadName false.
		/// </summary>
		[JsonIgnore]
		internal string RoadName
		{
			get
			{
				if (null != this.SnappedPoint)
				{
					return this.SnappedPoint.Name;
				}

				return string.Empty;
			}
		}

		internal bool HasRoadName => !string.IsNullOrEmpty(this.RoadName);

		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the PoiViewModel class.
		/// </summary>
		public PoiViewModel()
		{
			// Gives a fresh identity. JSON deserialization also goes through this constructor and
			// then overwrites GUID with the archived value.
			this.GUID = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Initializes a new instance of the PoiViewModel class.
		/// </summary>
		public PoiViewModel(DataModel.POI poi, bool isVisible)
			: this(poi)
		{
			// Chains to the POI constructor, which sets IsVisible to true, and then overrides that
			// with the caller's value.
			this.IsVisible = isVisible;
		}

		/// <summary>
		/// Initializes a new instance of the PoiViewModel class.
		/// </summary>
		public PoiViewModel(DataModel.POI poi)
		{
			this.GUID = poi.GUID;
			this.Name = poi.Name;
			this.Description = poi.Description;
			this.Phone = poi.Phone;
			this.Address = poi.Address;
			this.WebSite = poi.WebSite;
			this.Attachment = poi.Attachment;
			this.Comment = poi.Comment;
			this.Exif = poi.ExifInfo;
			this.HashTags = poi.HashTags;
			this.IsVisible = true;
			// Type and Category go through their setters, which look the objects up again by name
			// in the managers and record them as the managers' last selected entries.
			this.Type = poi.POIType?.Name;
			this.Category = poi.POICategory?.Name;
			// A POI missing either coordinate keeps a null Location, so Intersects and Matches
			// return false for it.
			if (poi.Latitude.HasValue && poi.Longitude.HasValue)
			{
				this.Location = new Location(poi.Latitude.Value, poi.Longitude.Value);
			}

			this.Elevation = poi.Elevation;
			// Passing null relies on the Parent getter's fallback to the main window to find the
			// templates.
			this.CreatePushPin(null);
		}

		/// <summary>
		/// Initializes a new instance of the PoiViewModel class.
		/// </summary>
		public PoiViewModel(Window parent, Location location, string name, string address, string categor, string webSite = null)
		{
			if (null == parent)
			{
				throw new ArgumentNullException("PoiViewModel: parent cannot be null");
			}

			this.GUID = Guid.NewGuid().ToString();
			this.parent = parent;
			// HasParent is false here even though a parent window is stored.
			this.HasParent = false;
			this.Location = location;
			// A positive altitude is kept and anything else becomes 0.0; for example, altitude -12
			// gives Elevation 0.0 and altitude 350 gives 350.
			this.Elevation = (null != location.Altitude && location.Altitude > 0) ? location.Altitude : 0.0;
			this.Name = name;
			this.Address = address;
			this.WebSite = webSite;
			this.IsVisible = true;
			this.Category = categor;
			// The type is inferred from the web site. The first host substring gives "Hotel" and
			// "google" gives "Google Maps"; any other non-empty site leaves Type unset, and a null
			// or empty site gives "Photo". The site is lowercased first, so "Maps.Google.com" also
			// matches. These strings later choose the pushpin template.
			if (!string.IsNullOrEmpty(webSite))
			{
				if (webSite.ToLowerInvariant().Contains("booking.com"))
				{
					this.Type = "Hotel";
				}
				else if (webSite.ToLowerInvariant().Contains("google"))
				{
					this.Type = "Google Maps";
				}
			}
			else
			{
				this.Type = "Photo";
			}

			// Category and Type are already assigned, so the template choice below can use them.
			this.CreatePushPin(null);
		}

		/// <summary>
		/// Initializes a new instance of the PoiViewModel class.
		/// </summary>
		public PoiViewModel(GpxWayPoint wayPoint)
		{
			if (null == wayPoint)
			{
				throw new ArgumentNullException(nameof(wayPoint));
			}

			// Reusing the waypoint's PoiGuid keeps the same identity when the same waypoint is
			// imported again.
			this.GUID = !string.IsNullOrEmpty(wayPoint.PoiGuid) ? wayPoint.PoiGuid : Guid.NewGuid().ToString();
			this.Name = wayPoint.Name;
			// The UrlName is added only when Name is non-empty; for example, Name "Inn" with
			// UrlName "Site" gives "Inn - Site".
			if (!string.IsNullOrEmpty(this.Name) && !string.IsNullOrEmpty(wayPoint.UrlName))
			{
				this.Name = wayPoint.Name + " - " + wayPoint.UrlName;
			}

			this.Address = wayPoint.Address?.StreetAddress;
			// Newlines become spaces, so a multi-line GPX description shows as one line.
			this.Description = wayPoint.Description?.Replace("\n", " ");
			this.Comment = wayPoint.Comment;
			this.Location = new Location(wayPoint.Latitude, wayPoint.Longitude);
			this.Elevation = wayPoint.Elevation;
			this.HashTags = wayPoint.HashTags;
			this.Attachment = wayPoint.Attachment;
			if (!string.IsNullOrEmpty(wayPoint.Type))
			{
				// GetItemAddIfNotExists resolves the type object, and assigning POIType also
				// writes the type string through its setter.
				this.POIType = POITypeManager.Current.GetItemAddIfNotExists(wayPoint.Type, false);
			}

			// The first category wins; the GPX symbol is used only when the waypoint has no
			// categories.
			if (wayPoint.Categories?.Any() == true)
			{
				this.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(wayPoint.Categories.FirstOrDefault(), false);
			}
			else if (!string.IsNullOrEmpty(wayPoint.Symbol))
			{
				this.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(wayPoint.Symbol, false);
			}
			this.TdmrSymbolBase64 = wayPoint.TdmrSymbolBase64;

			this.IsVisible = true;
			// Only the first link and the first phone are taken; TdmrPhone fills Phone when no
			// phone number came from the phones list.
			var link = wayPoint.Links?.FirstOrDefault();
			if (null != link)
			{
				this.WebSite = link.Href;
			}

			var phone = wayPoint.Phones?.FirstOrDefault();
			if (null != phone)
			{
				this.Phone = phone.Number;
			}

			if (string.IsNullOrEmpty(this.Phone) && !string.IsNullOrEmpty(wayPoint.TdmrPhone))
			{
				this.Phone = wayPoint.TdmrPhone;
			}
		}

		/// <summary>
		/// Initializes a new instance of the PoiViewModel class.
		/// </summary>
		public PoiViewModel(GpxWayPoint wayPoint, bool isCopyPOITypesToHashtagsEnabled, bool isCopyPOICategoriesToHashtagsEnabled)
		{
			if (null == wayPoint)
			{
				throw new ArgumentNullException(nameof(wayPoint));
			}

			this.GUID = !string.IsNullOrEmpty(wayPoint.PoiGuid) ? wayPoint.PoiGuid : Guid.NewGuid().ToString();
			this.Name = wayPoint.Name;
			if (!string.IsNullOrEmpty(this.Name) && !string.IsNullOrEmpty(wayPoint.UrlName))
			{
				this.Name = wayPoint.Name + " - " + wayPoint.UrlName;
			}

			this.Address = wayPoint.Address?.StreetAddress;
			this.Description = wayPoint.Description?.Replace("\n", " ");
			this.Comment = wayPoint.Comment;
			this.Location = new Location(wayPoint.Latitude, wayPoint.Longitude);
			this.Elevation = wayPoint.Elevation;
			// The backing field is written directly, which seeds the hashtags without a change
			// notification before they may be rebuilt below.
			this.hashTags = wayPoint.HashTags;
			this.Attachment = wayPoint.Attachment;
			if (!string.IsNullOrEmpty(wayPoint.Type))
			{
				this.POIType = POITypeManager.Current.GetItemAddIfNotExists(wayPoint.Type, false);
			}

			if (wayPoint.Categories?.Any() == true)
			{
				this.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(wayPoint.Categories.FirstOrDefault(), false);
			}
			else if (!string.IsNullOrEmpty(wayPoint.Symbol))
			{
				this.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(wayPoint.Symbol, false);
			}

			this.TdmrSymbolBase64 = wayPoint.TdmrSymbolBase64;

			this.IsVisible = true;
			// When types are copied, the type tag replaces the waypoint's hashtags; for example,
			// "Gas Station" becomes "#GasStation". Category tags are then appended. With only
			// categories enabled, they are appended to the original hashtags.
			if (isCopyPOITypesToHashtagsEnabled || isCopyPOICategoriesToHashtagsEnabled)
			{
				if (isCopyPOITypesToHashtagsEnabled && null != wayPoint && !string.IsNullOrEmpty(wayPoint.Type))
				{
					string newHashtags = "#" + wayPoint.Type.Replace(" ", "").Replace("#", "");
					this.HashTags = $"{newHashtags}";
				}

				if (isCopyPOICategoriesToHashtagsEnabled && wayPoint.Categories?.Any() == true)
				{
					var normalizedCategories = wayPoint.Categories.Distinct().ToList();
					if (normalizedCategories.Any())
					{
						normalizedCategories.ForEach(t => t.Replace(" ", "").Replace("#", ""));

						string hashtags = normalizedCategories.GetHashTagsStringWithHashtags();
						if (!string.IsNullOrEmpty(hashtags))
						{
							this.HashTags = $"{this.HashTags} {hashtags}";
						}
					}
				}
			}

			// The result is trimmed. If nothing remains, the waypoint's own hashtags are restored,
			// so an empty generated set never wipes them.
			this.HashTags = this.HashTags?.Trim();
			if (string.IsNullOrEmpty(this.HashTags))     // else the hashtags weren't changed, use the original hashtags
			{
				this.HashTags = wayPoint.HashTags;
			}

			var link = wayPoint.Links?.FirstOrDefault();
			if (null != link)
			{
				this.WebSite = link.Href;
			}

			var phone = wayPoint.Phones?.FirstOrDefault();
			if (null != phone)
			{
				this.Phone = phone.Number;
			}

			if (string.IsNullOrEmpty(this.Phone) && !string.IsNullOrEmpty(wayPoint.TdmrPhone))
			{
				this.Phone = wayPoint.TdmrPhone;
			}
		}

		/// <summary>
		/// Initializes a new instance of the PoiViewModel class.
		/// </summary>
		public PoiViewModel(Placemark placemark)
		{
			if (null == placemark)
			{
				throw new ArgumentNullException("placemark");
			}

			// No pushpin is created here; one is built lazily the first time Pushpin is read.
			this.GUID = Guid.NewGuid().ToString();
			try
			{
				this.Name = placemark.Name;

				this.Description = placemark.Description?.Text;

				// Only Point geometry yields a Location; other geometries leave it null.
				var point = placemark.Geometry as SharpKml.Dom.Point;
				if (null != point)
				{
					this.Location = new Location
					{
						Latitude = point.Coordinate.Latitude,
						Longitude = point.Coordinate.Longitude
					};
					this.Elevation = point.Coordinate.Altitude;
				}

				this.IsVisible = true;

				// phoneNumber is read but not assigned to any property here.
				var phoneNumber = placemark.PhoneNumber;
			}
			catch (Exception ex)
			{
				// Any exception is only traced, so the instance may be left partly filled.
				Trace.WriteLine(string.Format("PoiViewModel(Placemark placemark) failed: {0}", ex), "Error");
			}
		}

		/// <summary>
		/// Initializes a new instance of the PoiViewModel class.
		/// </summary>
		public PoiViewModel(SearchResultItem searchResultItem)
		{
			if (null == searchResultItem)
			{
				throw new ArgumentNullException("searchResultItem");
			}

			this.GUID = Guid.NewGuid().ToString();

			this.Name = searchResultItem.Name;
			this.Type = "POI";
			// The category becomes the first category in the database table, or null when the
			// table is empty.
			this.Category = MainViewModel.Current.DB.POICategories.FirstOrDefault()?.Name;
			this.Location = searchResultItem.Location;
			// Uses the same altitude rule as the window constructor: a non-positive altitude
			// becomes 0.0.
			this.Elevation = (null != searchResultItem.Location.Altitude && searchResultItem.Location.Altitude > 0) ? searchResultItem.Location.Altitude : 0.0;
			this.IsVisible = true;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Checks whether the current view model is within the given location rectangle.
		/// </summary>
		public bool Intersects(LocationRect locationRect)
		{
			// A missing rectangle or a missing Location both give false rather than an exception.
			if (null == locationRect)
			{
				return false;
			}

			if (null == this.Location)
			{
				return false;
			}

			// The point is turned into a rectangle through the GetLocationRect extension so the
			// rectangle-to-rectangle Intersects can be used.
			return this.Location.GetLocationRect().Intersects(locationRect);
		}

		/// <summary>
		/// Updates the properties of the current view model from the database.
		/// </summary>
		/// <param name="databaseItem">Database item to update the current view model.</param>
		public void Update(DataModel.POI databaseItem)
		{
			try
			{
				// An item with a different GUID is ignored, so callers may pass any database row
				// without checking it first.
				if (this.GUID != databaseItem.GUID)
				{
					return;
				}

				this.Name = databaseItem.Name;
				this.Description = databaseItem.Description;
				this.Phone = databaseItem.Phone;
				this.Comment = databaseItem.Comment;
				this.WebSite = databaseItem.WebSite;
				this.Exif = databaseItem.ExifInfo;
				this.Address = databaseItem.Address;
				this.Type = databaseItem.POIType?.Name;
				this.Category = databaseItem.POICategory?.Name;
				// Latitude.Value throws when the coordinate is null. That exception is caught
				// below and only traced, and the fields assigned above keep their new values.
				this.Location = new Location
				{
					Latitude = databaseItem.Latitude.Value,
					Longitude = databaseItem.Longitude.Value
				};
				this.Elevation = databaseItem.Elevation;
				this.HashTags = databaseItem.HashTags;
				this.Attachment = databaseItem.Attachment;
				// Attachment is raised again explicitly, whatever the setter reported.
				this.OnPropertyChanged("Attachment");
			}
			catch (Exception ex)
			{
				Trace.WriteLine("PoiViewModel.Update failed: " + ex.Message, "Error");
			}
		}

		/// <summary>
		/// Adds an attachment to the current view model.
		/// </summary>
		/// <param name="bitmapSource">Bitmap source to attach to the current view model.</param>
		public void AddAttachment(BitmapSource bitmapSource)
		{
			try
			{
				if (null != bitmapSource)
				{
					// Each call generates a new GUID-named .jpg and points Attachment at it. The
					// previous attachment file is not touched by this method.
					this.Attachment = string.Format("{0}.jpg", Guid.NewGuid());
					var pathname = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, this.Attachment);
					// The width and height are cast from double, so fractional sizes are
					// truncated; for example, 640.7 becomes 640.
					ImageHelper.SaveBitmapSourceToJPG(bitmapSource, pathname, (int)bitmapSource.Width, (int)bitmapSource.Height);
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to attach the image to the current POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Gets the current instance as a string.
		/// </summary>
		public override string ToString()
		{
			// Produces, for example, "POI: Type:Hotel Category:Food Name:Inn Location:... GUID:...
			// "; a null Location leaves that part empty.
			return "POI: Type:" + this.Type + " Category:" + this.Category + " Name:" + this.Name + " Location:" + this.Location?.ToFormattedString() + " GUID:" + this.GUID + " ";
		}

		/// <summary>
		/// Gets the tooltip text associated with the view model instance.
		/// </summary>
		public string TooltipText
		{
			get
			{
				// Appends the category name when a category object is resolved; for example, "Inn
				// - Food".
				if (null != POICategory)
				{
					return this.Name + " - " + this.POICategory.Name;
				}
				else
				{
					return this.Name;
				}
			}
		}

		/// <summary>
		/// Creates a pushpin for the current view model.
		/// </summary>
		/// <param name="parent">Object requestiong the pushpin.</param>
		public void CreatePushPin(Window parent = null)
		{
			// Because the Parent getter already falls back to the main window, this returns early
			// only when that fallback also produced nothing.
			if (null == this.Parent && null == parent)
			{
				return;     // without the parent no ControlTemplate can be found
			}

			// This assignment is reached only when the main-window fallback failed, so the
			// caller's window is then used to find the templates.
			if (null == this.Parent && null != parent)     // provide the Thumbnail in scenarios like drag and drop
			{
				this.Parent = parent;
			}

			// The category icon takes precedence and the type icon is the fallback; the Thumbnail
			// setter also raises IsThumbnailValid.
			this.Thumbnail = POIIconManager.Current.TryGetCategoryIcon(this.POICategory);
			if (null == this.Thumbnail)
			{
				this.Thumbnail = POIIconManager.Current.TryGetTypeIcon(this.POIType);
			}

			// Templates are chosen in this order. NamedFlag mode uses one template for every POI.
			// Otherwise a thumbnail picks the small or large thumbnail template, and other display
			// types leave the template null. Without a thumbnail, the Type string picks an icon
			// template.
			ControlTemplate controlTemplate = null;
			if (MainViewModel.Current.POIDisplayType == POIDisplayTypeEnum.NamedFlag)
			{
				controlTemplate = (ControlTemplate)this.Parent.FindResource("PoiNamedPushpinTemplate");
			}
			else if (null != this.Thumbnail)
			{
				switch (MainViewModel.Current.POIDisplayType)
				{
					case POIDisplayTypeEnum.Small:
						controlTemplate = (ControlTemplate)this.Parent.FindResource("SimplePoiPushpinTemplateThumnail");
						break;
					case POIDisplayTypeEnum.Large:
						controlTemplate = (ControlTemplate)this.Parent.FindResource("PoiPushpinTemplateThumnail");
						break;
				}
			}
			else
			{
				switch (this.Type)
				{
					case "Hotel":
						controlTemplate = (ControlTemplate)this.Parent.FindResource("HotelPushpinTemplateSmall");
						break;
					case "Photo":
						controlTemplate = (ControlTemplate)this.Parent.FindResource("PhotoPushpinTemplateSmall");
						break;
					case "Google Maps":
						controlTemplate = (ControlTemplate)this.Parent.FindResource("GoogleMapsPOIPushpinTemplateSmall");
						break;
					case "ALLANEX":
						controlTemplate = (ControlTemplate)this.Parent.FindResource("AllanexPOIPushpinTemplateSmall");
						break;
					case "Google Streetview":
						controlTemplate = (ControlTemplate)this.Parent.FindResource("StreetviewPOIPushpinTemplateSmall");
						break;
					case "Contact":
						controlTemplate = (ControlTemplate)this.Parent.FindResource("ContactPOIPushpinTemplateSmall");
						break;
					default:
						// This also matches the localized contact text, so a contact type named in
						// the UI language still gets the contact template.
						if (!string.IsNullOrEmpty(this.Type) && this.Type == Resources.Text_Contact)
						{
							controlTemplate = (ControlTemplate)this.Parent.FindResource("ContactPOIPushpinTemplateSmall");
						}
						else
						{
							controlTemplate = (ControlTemplate)this.Parent.FindResource("PoiPushpinTemplateSmall");
						}
						break;
				}
			}

			// The pushpin's Location comes from the backing field and the pushpin binds to this
			// view model through DataContext.
			this.Pushpin = new Pushpin
			{
				Template = controlTemplate,
				ClipToBounds = true,
				Location = location,
				DataContext = this
			};

			// Named flags are drawn three times larger. The transform origin at (-0.15, 1.0) lies
			// slightly left of the bottom-left corner, so scaling grows the flag up and to the
			// right.
			if (MainViewModel.Current.POIDisplayType == POIDisplayTypeEnum.NamedFlag)
			{
				this.Pushpin.ClipToBounds = true;
				this.Pushpin.RenderTransform = new ScaleTransform(3, 3);
				this.Pushpin.RenderTransformOrigin = new Point(-0.15, 1.0);
			}
		}

		/// <summary>
		/// Raises the PropertyChanged event.
		/// </summary>
		/// <param name="propertyName">Name of the property that changed.</param>
		public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// The pushpin is moved only when it already has a location that differs by the IsMatch
			// extension, which avoids reassigning an equal location.
			if (propertyName == "Location")
			{
				if (null != this.Location && null != this.Pushpin && null != this.Pushpin.Location)
				{
					if (!this.Pushpin.Location.IsMatch(this.Location))
					{
						this.Pushpin.Location = this.Location;
					}
				}
			}

			if (propertyName == "IsVisible")
			{
				// Reading Pushpin here may create the pushpin through its lazy getter before its
				// visibility is set.
				if (this.IsVisible)
				{
					// Hidden rather than Collapsed is used for the invisible case.
					this.Pushpin.Visibility = Visibility.Visible;
				}
				else
				{
					this.Pushpin.Visibility = Visibility.Hidden;
				}
			}

			if (propertyName == "Exif")
			{
				// Any non-empty EXIF text forces Type to "Photo", which also resolves POIType
				// again through the Type setter.
				if (!string.IsNullOrEmpty(this.Exif))
				{
					this.Type = "Photo";
				}
			}
			// The base notification runs after the side effects above, so bindings see the updated
			// pushpin and Type.
			base.OnPropertyChanged(propertyName);
		}
		#endregion

		#region Properties

		/// <summary>
		/// GUID is a plain auto-property with no notification; it is the key used by Update,
		/// Reload, the database lookups and archive file names.
		/// </summary>
		public string GUID { get; set; }

		[JsonIgnore]
		public bool HasParent
		{
			get { return this.hasParent; }

			set
			{
				this.SetProperty(ref this.hasParent, value);
			}
		}

		[JsonIgnore]
		public bool IsVisible
		{
			get { return this.isVisible; }

			set
			{
				this.SetProperty(ref this.isVisible, value);
			}
		}

		[JsonIgnore]
		public bool IsPreviewItem
		{
			get { return this.isPreviewItem; }

			set
			{
				this.SetProperty(ref this.isPreviewItem, value);
			}
		}

		[JsonIgnore]
		public Pushpin Pushpin
		{
			// The pushpin is created on first read; if CreatePushPin returns early, this stays
			// null and later reads try again.
			get
			{
				if (null == this.pushpin)
				{
					CreatePushPin(this.Parent);
				}

				return this.pushpin;
			}

			set
			{
				this.SetProperty(ref this.pushpin, value);
			}
		}

		public Location Location
		{
			get { return this.location; }

			set
			{
				this.SetProperty(ref this.location, value);
				// LocationDisplayText is derived from Location, so it is announced along with it.
				this.OnPropertyChanged("LocationDisplayText");
			}
		}

		public double? Elevation
		{
			get { return this.elevation; }

			set
			{
				this.SetProperty(ref this.elevation, value);
			}
		}

		[JsonIgnore]
		public BitmapImage Thumbnail
		{
			get
			{
				return thumbnail;
			}

			set
			{
				this.SetProperty(ref thumbnail, value);
				this.OnPropertyChanged(nameof(this.IsThumbnailValid));
			}
		}

		/// <summary>
		/// Bindings are told about this through the Thumbnail setter.
		/// </summary>
		public bool IsThumbnailValid => null != Thumbnail;

		public string Attachment
		{
			get { return this.attachment; }

			set
			{
				this.SetProperty(ref this.attachment, value);
			}
		}

		public double? Proximity
		{
			get { return this.proximity; }

			set
			{
				this.SetProperty(ref this.proximity, value);
			}
		}

		public bool IsAttachmentValid
		{
			get
			{
				// The existence check goes through CachedFileHelper's attached-picture path, so
				// each read touches the file system.
				if (string.IsNullOrEmpty(this.Attachment))
				{
					return false;
				}

				return File.Exists(CachedFileHelper.GetAttachedPicturePath(this.Attachment));
			}
		}

		public bool IsAttachmentTypePhoto
		{
			get
			{
				if (!this.IsAttachmentValid)
				{
					return false;
				}

				// The extension is compared in lowercase; for example, "IMG_1.JPG" gives ".jpg"
				// and returns true, while ".png" returns false.
				var extension = Path.GetExtension(this.Attachment.ToLowerInvariant());
				if (extension == ".jpg" || extension == ".jpeg" || extension == ".heic")
				{
					return true;
				}

				return false;
			}
		}

		public string DisplayMode
		{
			get
			{
				// Both paths return "SymbolAndName".
				if (this.HasPOIType || this.HasPOICategory)
				{
					if (this.POIType?.HasThumbnailName == true || this.POICategory?.HasThumbnailName == true)
					{
						return "SymbolAndName";
					}
				}

				return "SymbolAndName";     // change when other modes are available.
			}
		}

		public string Symbol
		{
			get
			{
				// The type's thumbnail name takes precedence over the category's, and null is
				// returned when neither has one.
				if (this.HasPOIType && this.POIType.HasThumbnailName)
				{
					return this.POIType.ThumbnailName;
				}
				else if (this.HasPOICategory && this.POICategory.HasThumbnailName)
				{
					return this.POICategory.ThumbnailName;
				}

				return null;
			}
		}

		[JsonIgnore]
		public string AttachmentFullPathname
		{
			get
			{
				if (string.IsNullOrEmpty(this.Attachment))
				{
					return null;
				}

				// Resolves the full path through DatabaseFileHelper.ResolvePoiFile; an empty
				// attachment gives null instead.
				return DatabaseFileHelper.ResolvePoiFile(this.Attachment);
			}
		}

		[JsonIgnore]
		public string LocationDisplayText
		{
			get
			{
				// The "0,0.00000" format gives at least two integer digits and five decimals with
				// invariant culture; for example, latitude 48.1371549 gives "48.13715" and
				// longitude 7.5 gives "07.50000", so the text is "48.13715, 07.50000".
				var latitude = location.Latitude.ToString("0,0.00000", CultureInfo.InvariantCulture);
				var longitude = location.Longitude.ToString("0,0.00000", CultureInfo.InvariantCulture);
				return latitude + ", " + longitude;
			}
		}

		public string Name
		{
			get { return this.name; }

			set
			{
				this.SetProperty(ref this.name, value);
			}
		}

		public string Description
		{
			get { return this.description; }

			set
			{
				this.SetProperty(ref this.description, value);
				// Each text setter also raises its matching Has* flag so bindings can show or hide
				// that field.
				this.OnPropertyChanged(nameof(this.HasDescription));
			}
		}

		[JsonIgnore]
		public bool HasDescription => !string.IsNullOrEmpty(this.Description) && !string.IsNullOrWhiteSpace(this.Description);

		public string Comment
		{
			get { return this.comment; }

			set
			{
				this.SetProperty(ref this.comment, value);
				this.OnPropertyChanged(nameof(this.HasComment));
			}
		}

		[JsonIgnore]
		public bool HasComment => !string.IsNullOrEmpty(this.Comment) && !string.IsNullOrWhiteSpace(this.Comment);

		public string Address
		{
			get { return this.address; }

			set
			{
				this.SetProperty(ref this.address, value);
				this.OnPropertyChanged(nameof(this.HasAddress));
			}
		}

		[JsonIgnore]
		public bool HasAddress => !string.IsNullOrEmpty(this.Address) && !string.IsNullOrWhiteSpace(this.Address);

		public string Phone
		{
			get { return this.phone; }

			set
			{
				this.SetProperty(ref this.phone, value);
				this.OnPropertyChanged(nameof(this.HasPhone));
			}
		}

		[JsonIgnore]
		public bool HasPhone => !string.IsNullOrEmpty(this.Phone) && !string.IsNullOrWhiteSpace(this.Phone);

		public string WebSite
		{
			get { return this.webSite; }

			set
			{
				this.SetProperty(ref this.webSite, value);
				this.OnPropertyChanged(nameof(this.HasWebSite));
			}
		}

		[JsonIgnore]
		public bool HasWebSite => !string.IsNullOrEmpty(this.WebSite) && !string.IsNullOrWhiteSpace(this.WebSite);

		public string Type
		{
			get
			{
				// A missing type name is filled from POIType and cached in the backing field on
				// first read.
				if (string.IsNullOrEmpty(this.type) && null != this.POIType)
				{
					this.type = this.POIType.Name;
				}

				return this.type;
			}

			set
			{
				// POIType is set first, and its setter writes the matched name or null into the
				// type field. SetProperty then stores the requested string, so Type keeps the
				// caller's value even when the manager finds no matching object.
				this.POIType = POITypeManager.Current.GetItem(value);
				this.SetProperty(ref this.type, value);
			}
		}

		public string Category
		{
			get
			{
				if (string.IsNullOrEmpty(this.category) && null != this.POICategory)
				{
					this.category = this.POICategory.Name;
				}

				return this.category;
			}

			set
			{
				// Works like the Type setter, but looks the category up by name.
				this.POICategory = POICategoryManager.Current.GetItemByName(value);
				this.SetProperty(ref this.category, value);
			}
		}

		[JsonIgnore]
		public DataModel.POIType POIType
		{
			get
			{
				// The lookup runs only while the manager is open. A closed manager gives null, and
				// nothing is cached, so a later read tries again.
				if (null == this.poiType)
				{
					if (!string.IsNullOrEmpty(this.type) && POITypeManager.Current.IsOpen)
					{
						this.poiType = POITypeManager.Current.GetItem(this.type);
					}
				}

				return this.poiType;
			}

			set
			{
				this.SetProperty(ref this.poiType, value);
				// The type name is synced into the field without a Type notification.
				this.type = value?.Name;
				this.OnPropertyChanged(nameof(this.HasPOIType));
				if (null != this.poiType)
				{
					// Every non-null assignment, including those made in constructors and during
					// deserialization, changes the manager's remembered last selected type.
					POITypeManager.Current.LastSelectedType = this.poiType;
				}
			}
		}

		[JsonIgnore]
		public bool HasPOIType
		{
			get
			{
				if (this.POIType != null)
				{
					// A saved type (Id > 0) or any object with a name counts, so an unsaved type
					// that has a name still gives true.
					return this.POIType?.Id > 0 || this.POIType?.Name != null;
				}

				return false;
			}
		}

		[JsonIgnore]
		public DataModel.POICategory POICategory
		{
			get
			{
				if (null == this.poiCategory)
				{
					if (!string.IsNullOrEmpty(this.category) && POICategoryManager.Current.IsOpen)
					{
						this.poiCategory = POICategoryManager.Current.GetItemByName(this.category);
					}
				}

				return this.poiCategory;
			}

			set
			{
				this.SetProperty(ref this.poiCategory, value);
				// Mirrors the POIType setter: it syncs the category field and updates the
				// manager's last selected category.
				this.category = value?.Name;
				this.OnPropertyChanged(nameof(this.HasPOICategory));
				if (null != this.poiCategory)
				{
					POICategoryManager.Current.LastSelectedCategory = this.poiCategory;
				}
			}
		}

		[JsonIgnore]
		public bool HasPOICategory
		{
			get
			{
				if (this.POICategory != null)
				{
					// Same rule as HasPOIType: a positive Id or a non-null name.
					return this.POICategory?.Id > 0 || this.POICategory?.Name != null;
				}

				return false;
			}
		}

		public string Exif
		{
			get { return this.exif; }

			set
			{
				this.SetProperty(ref this.exif, value);
			}
		}

		public string TdmrSymbolBase64 { get; set; }

		public string HashTags
		{
			get
			{
				return this.hashTags;
			}

			set
			{
				this.SetProperty(ref this.hashTags, value);
			}
		}

		[JsonIgnore]
		public bool IsPowerSearchFallbackItem
		{
			get { return this.isPowerSearchFallbackItem; }

			set
			{
				this.SetProperty(ref this.isPowerSearchFallbackItem, value);
			}
		}

		/// <summary>
		/// Each command is created on first read and cached. The handlers mostly send a Messenger
		/// message and leave the work to its registered receivers.
		/// </summary>
		private ICommand showDetailsCommand;
		[JsonIgnore]
		public ICommand ShowDetailsCommand
		{
			get
			{
				if (null == showDetailsCommand)
				{
					showDetailsCommand = new CommandHandler(() => ExecuteShowDetailsCommand(), () => true);
				}

				return showDetailsCommand;
			}
		}
		private void ExecuteShowDetailsCommand()
		{
			Messenger.Default.Send<ShowPOIDetailsMessage>(new ShowPOIDetailsMessage(this));
		}

		private ICommand addToPOIsCommand;
		[JsonIgnore]
		public ICommand AddToPOIsCommand
		{
			get
			{
				if (null == addToPOIsCommand)
				{
					addToPOIsCommand = new CommandHandler(() => ExecuteAddToPOIsCommand(), () => true);
				}

				return addToPOIsCommand;
			}
		}
		private void ExecuteAddToPOIsCommand()
		{
			try
			{
				// AddToDatabaseAndPOIList asks the receiver to store the POI directly, while the
				// edit command below sends EditBeforeAdding instead.
				Messenger.Default.Send<AddPOIToPOIsMessage>(new AddPOIToPOIsMessage(this, AddPOIAction.AddToDatabaseAndPOIList));
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Adding the POI faild: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private ICommand editPOICommand;
		[JsonIgnore]
		public ICommand EditPOICommand
		{
			get
			{
				if (null == editPOICommand)
				{
					editPOICommand = new CommandHandler(() => ExecuteEditPOICommand(), () => true);
				}

				return editPOICommand;
			}
		}
		private void ExecuteEditPOICommand()
		{

			try
			{
				Messenger.Default.Send<AddPOIToPOIsMessage>(new AddPOIToPOIsMessage(this, AddPOIAction.EditBeforeAdding));
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Editing the POI faild: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private ICommand removeFromPOIsCommand;
		[JsonIgnore]
		public ICommand RemoveFromPOIsCommand
		{
			get
			{
				if (null == removeFromPOIsCommand)
				{
					removeFromPOIsCommand = new CommandHandler(() => ExecuteRemoveFromPOIsCommand(), () => true);
				}

				return removeFromPOIsCommand;
			}
		}
		private void ExecuteRemoveFromPOIsCommand()
		{
			Messenger.Default.Send<RemovePOIFromPOIsMessage>(new RemovePOIFromPOIsMessage(this));
		}

		private ICommand openHyperLinkCommand;
		[JsonIgnore]
		public ICommand OpenHyperLinkCommand
		{
			get
			{
				if (null == openHyperLinkCommand)
				{
					// Whether the command can run depends on WebSite, and the execute method
					// checks it again before sending.
					openHyperLinkCommand = new CommandHandler(() => ExecuteOpenHyperLinkCommand(), () =>
					{
						return !string.IsNullOrEmpty(this.WebSite);
					});
				}

				return openHyperLinkCommand;
			}
		}

		private void ExecuteOpenHyperLinkCommand()
		{
			if (!string.IsNullOrEmpty(this.WebSite))
			{
				// EmbeddedBrowser mode; the modal variant below differs only in sending
				// ModalWindow.
				Messenger.Default.Send<OpenPOIHyperLinkMessage>(new OpenPOIHyperLinkMessage(this.WebSite, WebBrowserMode.EmbeddedBrowser));
			}
		}

		private ICommand openHyperLinkInModalBrowserCommand;
		[JsonIgnore]
		public ICommand OpenHyperLinkInModalBrowserCommand
		{
			get
			{
				if (null == openHyperLinkInModalBrowserCommand)
				{
					openHyperLinkInModalBrowserCommand = new CommandHandler(() => ExecuteOpenHyperLinkInModalBrowserCommand(), () =>
					{
						return !string.IsNullOrEmpty(this.WebSite);
					});
				}

				return openHyperLinkInModalBrowserCommand;
			}
		}

		private void ExecuteOpenHyperLinkInModalBrowserCommand()
		{
			if (!string.IsNullOrEmpty(this.WebSite))
			{
				Messenger.Default.Send<OpenPOIHyperLinkMessage>(new OpenPOIHyperLinkMessage(this.WebSite, WebBrowserMode.ModalWindow));
			}
		}

		private ICommand openLocationCommand;
		[JsonIgnore]
		public ICommand OpenLocationCommand
		{
			get
			{
				if (null == openLocationCommand)
				{
					openLocationCommand = new CommandHandler(() => ExecuteOpenLocationCommand(), () => true);
				}

				return openLocationCommand;
			}
		}
		private void ExecuteOpenLocationCommand()
		{
			try
			{
				// Both coordinates must pass the IsValid extension before any URL is built;
				// otherwise nothing happens.
				if (null != Location && Location.Latitude.IsValid() && location.Longitude.IsValid())
				{
					// Each non-empty part ends with " - "; for example, Type "Hotel", Name "Inn"
					// and no category give the title "POI: Hotel - Inn - 48.10000, 11.50000".
					string type = !string.IsNullOrEmpty(this.Type) ? this.Type + " - " : "";
					string name = !string.IsNullOrEmpty(this.Name) ? this.Name + " - " : "";
					string category = !string.IsNullOrEmpty(this.Category) ? this.Category + " - " : "";
					// Six decimals are used in the URL, one more than in LocationDisplayText; for
					// example, 48.1 gives "48.100000".
					var locationString = Location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + ","
						+ Location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
					string navigateTo = "https://maps.google.com/?cbll=" + locationString + "&cbp=11,0,0,0,0&layer=c";
					ModalBrowserView2.NavigateTo("POI: " + type + name + category + this.LocationDisplayText, navigateTo, false, false, true, null);
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to open the location: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		#endregion

		#region POI files archive methods
		/// <summary>
		/// Saves all POIs into an archive.
		/// </summary>
		/// <param name="poiList">POIs to save.</param>
		public static void SavePois(List<PoiViewModel> poiList)
		{
			// A null or empty list removes poi.db, so saving nothing clears the cached POI list
			// instead of leaving old entries.
			if (null == poiList || poiList.Count == 0)
			{
				string ePath = Path.Combine(CachedFileHelper.GetCachePath(), "poi.db");
				if (File.Exists(ePath))
				{
					File.Delete(ePath);
				}

				return;
			}
			try
			{
				// Properties marked JsonIgnore, such as the pushpin, thumbnail, commands and
				// distances, are left out of the JSON.
				string jsonString = JsonConvert.SerializeObject(poiList);
				if (!string.IsNullOrEmpty(jsonString))
				{
					// The JSON is encoded with the ToBase64String extension; ReadPois reverses
					// this with FromBase64String.
					string jsonBase64 = jsonString.ToBase64String();
					string ePath = Path.Combine(CachedFileHelper.GetCachePath(), "poi.db");
					if (File.Exists(ePath))
					{
						File.Delete(ePath);
					}

					File.WriteAllText(ePath, jsonBase64);
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Saving the pois failed: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Reads all POIs from an archive.
		/// </summary>
		/// <param name="pois">POIs to read.</param>
		public static void ReadPois(MainWindow mainWindow, ObservableCollection<PoiViewModel> pois)
		{
			if (null == pois)
			{
				return;
			}

			try
			{
				// This reads the same cache file that SavePois writes.
				string ePath = Path.Combine(CachedFileHelper.GetCachePath(), "poi.db");
				if (File.Exists(ePath))
				{
					var encodedString = File.ReadAllText(ePath);
					if (!string.IsNullOrEmpty(encodedString))
					{
						try
						{
							var jsonString = encodedString.FromBase64String();
							List<PoiViewModel> items = JsonConvert.DeserializeObject<List<PoiViewModel>>(jsonString);
							if (null != items)
							{
								int itemsArrayCount = items.Count();
								// The progress dialog opens only for more than 50 items, and the
								// same threshold controls progress reports and cancellation
								// checks.
								if (itemsArrayCount > 50)
								{
									ProgressInfoManager.Current.Open(mainWindow, 0, items.Count(), 0, Resources.Progress_RestoringPOIs);
								}

								int processed = 0;
								// Items are added in batches of 50, and progress grows by each
								// batch's own count, so a short final batch adds only what it
								// holds.
								foreach (var batch in items.BatchWithTail(50))
								{
									foreach (var item in batch)
									{
										// Deserialized items have no stored parent window, so the
										// main window is passed to find the pushpin templates.
										item.CreatePushPin(mainWindow);
										pois.Add(item);
									}

									if (itemsArrayCount > 50)
									{
										processed += batch.Count();
										ProgressInfoManager.Current.ReportProgress(processed);
										if (ProgressInfoManager.Current.IsCancellationRequested)
										{
											// On cancellation the items already added stay in the
											// collection.
											return;
										}
									}
								}
							}
						}
						catch (Exception ex1)
						{
							// Decoding and deserialization errors are only traced; only failures
							// outside this block reach the message box.
							Trace.WriteLine("Not all POIs could be loaded into the map. Error: " + ex1.Message, "Warning");
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Reading the pois failed: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				// Close runs even when the progress dialog was never opened.
				ProgressInfoManager.Current.Close();
			}
		}

		/// <summary>
		/// Write the POI from the specified view model to the infoset database on disk.
		/// </summary>
		public static string WritePoiToArchive(PoiViewModel poiViewModel)
		{
			if (null == poiViewModel)
			{
				return null;
			}

			try
			{
				string jsonString = JsonConvert.SerializeObject(poiViewModel);
				if (!string.IsNullOrEmpty(jsonString))
				{
					string jsonBase64 = jsonString.ToBase64String();
					// One POI is written per file, named after its GUID with a ".poi" extension,
					// in the POI database folder; the path is returned for the caller to store.
					string ePath = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, poiViewModel.GUID + ".poi");
					if (File.Exists(ePath))
					{
						File.Delete(ePath);
					}

					File.WriteAllText(ePath, jsonBase64);
					return ePath;
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Saving the pois failed: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			return null;
		}

		/// <summary>
		/// Reads the POI for the given POI from the infoset database on disk.
		/// </summary>
		public static PoiViewModel ReadPoiFromArchive(DataModel.POI poi)
		{
			if (null == poi)
			{
				return null;
			}

			var ePath = DatabaseFileHelper.ResolvePoiFile(poi.Attachment);
			if (string.IsNullOrEmpty(ePath) || !File.Exists(ePath))
			{
				return null;
			}

			try
			{
				// Attachments whose extension contains "jpg" are images rather than archived POIs,
				// so null is returned; for example, "a.jpg" returns null but "a.jpeg" does not
				// match.
				if (Path.GetExtension(poi.Attachment).ToLowerInvariant().Contains("jpg"))
				{
					return null;
				}

				var encodedString = File.ReadAllText(ePath);
				if (!string.IsNullOrEmpty(encodedString))
				{
					var jsonString = encodedString.FromBase64String();
					// This reverses WritePoiToArchive's encoding and serialization.
					return JsonConvert.DeserializeObject<PoiViewModel>(jsonString);
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Reading the poi failed: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			return null;
		}

		/// <summary>
		/// Reads the POI for the given POI from the fallback database.
		/// </summary>
		public static PoiViewModel ReadPoiFromDatabase(string guid)
		{
			if (string.IsNullOrEmpty(guid))
			{
				return null;
			}

			try
			{
				// The first database POI with this GUID is wrapped through the POI constructor,
				// which also builds its pushpin.
				var poi = MainViewModel.GetDatabaseContext().POIs.FirstOrDefault(p => p.GUID == guid);
				if (null != poi)
				{
					return new PoiViewModel(poi);
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Reading the poi failed: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			return null;
		}
		#endregion
		#region Sorting properties

		/// <summary>
		/// Sorting values are excluded from JSON; no code here sets them.
		/// </summary>
		[JsonIgnore]
		public int SortingId
		{
			get
			{
				return this.sortingId;
			}
			set
			{
				this.SetProperty(ref this.sortingId, value);
			}
		}

		[JsonIgnore]
		public double? SortingDistance
		{
			get
			{
				return this.sortingDistance;
			}
			set
			{
				this.SetProperty(ref this.sortingDistance, value);
			}
		}

		private int sortingId;
		private double? sortingDistance;

		#endregion
		#region Relationship to Track

		/// <summary>
		/// Updates the POI distances to the given track.
		/// </summary>
		public void UpdateDistanceToTrack(CurrentTrackViewModel track)
		{
			try
			{
				// A start distance is computed only when every track point has DistanceFromStart;
				// otherwise the value is cleared.
				if (null != track && !track.TrackPoints.Any(p => !p.DistanceFromStart.HasValue))
				{
					var nearestOnTrail = GpxPointHelper.TryGetNearestTrackPoint(new GpxPoint { Latitude = Location.Latitude, Longitude = Location.Longitude }, track.TrackPoints);
					// If no nearest track point is found, the previous start distance is kept.
					if (null != nearestOnTrail)
					{
						this.DistanceToTrackOrRouteStart = nearestOnTrail.DistanceFromStart;
					}
				}
				else
				{
					this.DistanceToTrackOrRouteStart = null;
				}

				// The minimum distance to the track is computed whether or not a start distance
				// could be found.
				this.DistanceToTrack = track.GetMinDistanceToTrack(this.Location.Latitude, this.Location.Longitude);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("PoiViewModel.UpdateDistanceToTrack failed: {0}", ex), "Error");
			}
		}

		/// <summary>
		/// Updates the POI distances to the given route.
		/// </summary>
		public void UpdateDistanceToRoute(RouteViewModel route)
		{
			try
			{
				// Both preceding points must be found before a start distance can be derived.
				var precedingRoutePoint = route.GetPrecedingRoutePoint(Location.Latitude, Location.Longitude);
				var precedingCalculatedRoutePoint = route.GetPrecedingCalculatedRoutePoint(Location.Latitude, Location.Longitude);
				this.DistanceToRoute = route.GetMinDistanceToCalculatedRoute(this.Location.Latitude, this.Location.Longitude);

				if (null != precedingRoutePoint && null != precedingCalculatedRoutePoint)
				{
					this.DistanceToPrecedingRoutePoint = precedingCalculatedRoutePoint.GetDistanceFrom(precedingRoutePoint.RoutePoint);
					// The start distance is the offset from the preceding route point plus that
					// point's own distance from the start; for example, 350 + 1200 gives 1550, in
					// the units those helpers return.
					this.DistanceToTrackOrRouteStart = this.DistanceToPrecedingRoutePoint + precedingRoutePoint.DistanceFromStart;
				}
				else
				{
					this.DistanceToPrecedingRoutePoint = null;
					this.DistanceToTrackOrRouteStart = null;
				}

			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("PoiViewModel.UpdateDistanceToRoute failed: {0}", ex), "Error");
			}
		}

		[JsonIgnore]
		public double? DistanceToTrackOrRouteStart
		{
			get { return this.distanceToTrackOrRouteStart; }

			// The private setters mean only the two UpdateDistanceTo methods change these values.
			private set
			{
				this.SetProperty(ref this.distanceToTrackOrRouteStart, value);
			}
		}

		[JsonIgnore]
		public double? DistanceToPrecedingRoutePoint
		{
			get { return this.distanceToPrecedingRoutePoint; }

			private set
			{
				this.SetProperty(ref this.distanceToPrecedingRoutePoint, value);
			}
		}

		[JsonIgnore]
		public double? DistanceToTrack
		{
			get { return this.distanceToTrack; }

			private set
			{
				this.SetProperty(ref this.distanceToTrack, value);
			}
		}
		private double? distanceToTrack;

		[JsonIgnore]
		public double? DistanceToRoute
		{
			get { return this.distanceToRoute; }

			private set
			{
				this.SetProperty(ref this.distanceToRoute, value);
			}
		}
		private double? distanceToRoute;
		private double? distanceToTrackOrRouteStart;
		private double? distanceToPrecedingRoutePoint;

		#endregion

		#region Street Side View support methods

		public bool HasStreetSideImage
		{
			get
			{
				try
				{
					// This is true only when there is an attachment, the street-view marker
					// appears in WebSite or Exif, and the attached picture file exists.
					if (!string.IsNullOrEmpty(this.Attachment))
					{
						if (IsStreetViewUrl(this.WebSite)
							|| IsStreetViewUrl(this.Exif))
						{
							return File.Exists(CachedFileHelper.GetAttachedPicturePath(this.Attachment));
						}
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine(string.Format("PoiViewModel.HasStreetSideImage failed: {0}", ex), "Error");
				}

				return false;
			}
		}

		public static bool IsStreetViewUrl(string url)
		{
			if (null == url)
			{
				return false;
			}

			// A plain substring test; for example, text containing "Google Streetview -
			// Heading=90" returns true, and null returns false.
			return url.Contains("Google Streetview - Heading=");
		}

		public void UpdatePOIImage(DataModel.POI poi, ModifyPOIImageMessage message)
		{
			try
			{
				switch (message.Action)
				{
					case ModifyPOIImageMessage.ActionEnum.FindStreetSide:
						// This refreshes through a message, not by updating this instance
						// directly.
						this.AddStreetSideImage(poi);
						break;
					case ModifyPOIImageMessage.ActionEnum.RotateLeft:
						if (this.HasStreetSideImage)
						{
							StreetSideImageHelper.RotateStreetSideImage(poi, StreetSideImageHelper.RotateDirectionEnum.Left);
							// The rotated image's EXIF text is copied back into the message so the
							// sender can see the new value.
							message.ExifInfo = poi.ExifInfo;
						}
						break;
					case ModifyPOIImageMessage.ActionEnum.RotateRight:
						if (this.HasStreetSideImage)
						{
							StreetSideImageHelper.RotateStreetSideImage(poi, StreetSideImageHelper.RotateDirectionEnum.Right);
							message.ExifInfo = poi.ExifInfo;
						}
						break;
					case ModifyPOIImageMessage.ActionEnum.Delete:
						this.DeleteImage();
						break;
					case ModifyPOIImageMessage.ActionEnum.AddUserImage:
						this.AddUserImage(message.GUID);
						break;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("PoiViewModel.UpdateStreetSideImage failed: {0}", ex), "Error");
			}
		}

		private void AddStreetSideImage(DataModel.POI poi)
		{
			try
			{
				StreetSideImageHelper.TryFindStreetSideImage(poi);
				Messenger.Default.Send<RefreshDatabaseItemMessage>(new RefreshDatabaseItemMessage(this.GUID, typeof(DataModel.POI)));
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("PoiViewModel.UpdateStreetSideImage failed: {0}", ex), "Error");
			}
		}

		public void AddUserImage(string guid)
		{
			try
			{
				// The database row is looked up by the guid argument, not by this instance's GUID.
				var poi = MainViewModel.Current.DB.POIs.FirstOrDefault(p => p.GUID == guid);
				if (null != poi)
				{
					var dlg = new CommonOpenFileDialog
					{
						Title = Resources.Title_AddImageToPOI,
						IsFolderPicker = false,
						InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastUserImageDirectory)
					};

					if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
					{
						if (File.Exists(dlg.FileName))
						{
							// The folder is remembered only when the chosen file exists.
							Settings.Default.LastUserImageDirectory = Path.GetDirectoryName(dlg.FileName);
						}

						var attachmentExtension = Path.GetExtension(dlg.FileName);
						// The copy is named after the POI's GUID plus the source extension and
						// overwrites any existing file with that name; the stored attachment value
						// comes from DatabaseFileHelper.ToAttachmentValue.
						var destinationPath = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, poi.GUID + attachmentExtension);
						File.Copy(dlg.FileName, destinationPath, true);
						poi.Attachment = DatabaseFileHelper.ToAttachmentValue(destinationPath);
						MainViewModel.Current.DB.SaveChanges();
					}
				}

				// The refresh message is sent even when the dialog was cancelled or no row was
				// found.
				Messenger.Default.Send<RefreshDatabaseItemMessage>(new RefreshDatabaseItemMessage(this.GUID, typeof(DataModel.POI)));
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("PoiViewModel.AddUserImage failed: {0}", ex), "Error");
			}
		}

		private void DeleteImage()
		{
			try
			{
				var poi = MainViewModel.Current.DB.POIs.FirstOrDefault(p => p.GUID == this.GUID);
				if (null != poi)
				{
					// HasStreetSideImage reads this.Attachment, so both checks must run before
					// Attachment is cleared below, or the street-view EXIF would survive.
					if (this.HasStreetSideImage)
					{
						poi.ExifInfo = null;
					}

					poi.Attachment = null;
				}

				if (this.HasStreetSideImage)
				{
					this.Exif = null;
				}

				// The files are deleted by their old attachment name and the GUID before the
				// property is cleared.
				DatabaseFileHelper.DeletePoiImages(this.Attachment, this.GUID);
				this.Attachment = null;
				MainViewModel.Current.DB.SaveChanges();

				Messenger.Default.Send<RefreshDatabaseItemMessage>(new RefreshDatabaseItemMessage(this.GUID, typeof(DataModel.POI)));
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("PoiViewModel.DeleteImage failed: {0}", ex), "Error");
			}
		}

		public void Reload(DataModel.GpxDataModel db)
		{
			try
			{
				if (null != db)
				{
					// The current database state is fetched by this instance's GUID; a null
					// database or a missing row leaves the instance unchanged.
					var poi = db.POIs.FirstOrDefault(p => p.GUID == this.GUID);
					if (null != poi)
					{
						this.GUID = poi.GUID;
						this.Name = poi.Name;
						this.Description = poi.Description;
						this.Phone = poi.Phone;
						this.Address = poi.Address;
						this.WebSite = poi.WebSite;
						this.Attachment = poi.Attachment;
						this.Comment = poi.Comment;
						this.Exif = poi.ExifInfo;
						this.HashTags = poi.HashTags;
						// Type and Category go through their setters as in the POI constructor,
						// and the pushpin is rebuilt afterwards so its template reflects the
						// reloaded type and category.
						this.Type = poi.POIType?.Name;
						this.Category = poi.POICategory?.Name;
						if (poi.Latitude.HasValue && poi.Longitude.HasValue)
						{
							this.Location = new Location(poi.Latitude.Value, poi.Longitude.Value);
						}

						this.Elevation = poi.Elevation;
						this.CreatePushPin(null);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("PoiViewModel.Reload failed: {0}", ex), "Error");
			}
		}


		#endregion


		internal void RefreshTypeAndCategory()
		{
			// Names are copied straight into the backing fields without notifications, and only
			// for stored objects with a non-zero Id.
			if (null != this.POIType && this.POIType.Id != 0)
			{
				this.type = this.POIType.Name;
			}

			if (null != this.POICategory && this.POICategory.Id != 0)
			{
				this.category = this.POICategory.Name;
			}
		}

		/// <summary>
		/// Determines whether a POI is a potential duplicate of another POI based on title and location.
		/// </summary>
		public bool Matches(PoiViewModel other)
		{
			if (null == other || null == other.Location || null == this.Location)
			{
				return false;
			}

			// A POI counts as a duplicate only when it has a name, the names match ignoring case
			// under the invariant culture, and the IsMatch extension reports the locations as
			// matching; POIs with empty names never match.
			if (!string.IsNullOrEmpty(this.Name))
			{
				if (this.Name.Equals(other.Name, StringComparison.InvariantCultureIgnoreCase))
				{
					if(this.Location.IsMatch(other.Location))
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
