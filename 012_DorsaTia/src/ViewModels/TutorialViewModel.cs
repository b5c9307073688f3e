/*
 * Describes one tutorial video file from its path. Bracketed tags in the file name supply an
 * optional culture and resolution, and the text before the first '[' becomes the display name.
 * IsValid becomes true only when that name is non-empty and the path forms an absolute URI. Any
 * exception while parsing leaves IsValid false and is traced.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
	/// <summary>
	///   ViewModel for the Tutorials of TOTD
	/// </summary>
	public class TutorialViewModel : ViewModelBase
	{
		#region Fields

		/// <summary>
		/// RegexParams finds one bracketed tag with no nested brackets, such as [de-DE].
		/// RegexCulture finds a run of letters and hyphens. RegexResolution finds digits with an
		/// optional trailing p.
		/// </summary>
		private static Regex RegexParams = new Regex(@"\[[^[\]]*\]");
		private static Regex RegexCulture = new Regex(@"[a-z\-A-Z]+");
		private static Regex RegexResolution = new Regex(@"[0-9]+p?");

		#endregion

		#region Static methods

		/// <summary>
		/// Applies the same rule as the constructor: take the first non-empty part before a '[' and
		/// trim it. Null or empty input returns null. For "01 Intro [de-DE].mp4" the result is "01
		/// Intro".
		/// </summary>
		public static string GetName(string filename)
		{
			if (!String.IsNullOrEmpty(filename))
			{
				return filename.Split(new [] { '[' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault().Trim();
			}
			return null;
		}

		#endregion

		#region Constructors

		/// <summary>
		///   Constructor
		/// </summary>
		public TutorialViewModel(string filename)
		{
			try
			{
				Filename = System.IO.Path.GetFileName(filename);
				FullName = filename;

				// Get parameters from filename: [de-DE], [360p]
				var matches = RegexParams.Matches(System.IO.Path.GetFileNameWithoutExtension(filename));
				if (matches.Count > 0)
				{
					foreach (Match match in matches)
					{
						// Worked case "01 Intro [de-DE] [360p]". The tag [de-DE] matches the
						// culture pattern but not the resolution one, so de-DE is looked up among
						// the supported cultures by ISO code, ignoring case; Culture stays null if
						// it is unsupported. The tag [360p] also matches the culture pattern
						// through its p, so only the resolution check stops it from being read as
						// a culture.
						if (RegexCulture.IsMatch(match.Value))
						{
							if (!RegexResolution.IsMatch(match.Value))
							{
								// Culture
								var culture = RegexCulture.Match(match.Value).Value;
								Culture = UiCulture.SupportedCultures.FirstOrDefault(c => c.ISOCode.Equals(culture, StringComparison.InvariantCultureIgnoreCase));
							}
						}

						// Any tag that contains a digit sets Resolution; when several such tags
						// exist, the last one wins.
						if (RegexResolution.IsMatch(match.Value))
						{
							// Resolution
							Resolution = RegexResolution.Match(match.Value).Value;
						}
					}
				}

				// Same name parts
				Name = Filename.Split(new [] { '[' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
				// Only a non-empty first part can mark the file valid.
				if (!String.IsNullOrEmpty(Name))
				{
					Name = Name.Trim();
					DisplayText = Name ?? "";
					// A relative path makes this constructor throw, and the catch below then
					// leaves IsValid false.
					VideoSource = new Uri(FullName, UriKind.Absolute);
					IsValid = true;
				}
			}
			catch (Exception ex)
			{
				// In case this isn't actually a tutorial, ignore it.
				IsValid = false;
				System.Diagnostics.Trace.WriteLine(string.Format("Create TutorialViewModel failed: {0}", ex), "Error");
			}
		}

		#endregion

		#region Properties

		// Whether this instance is actually a valid totd tutorial.
		private bool isValid;

		public bool IsValid
		{
			get { return isValid; }
			set { base.SetProperty(ref isValid, value, "IsValid"); }
		}

		private Uri videoSource;

		public Uri VideoSource
		{
			get { return videoSource; }
			set { base.SetProperty(ref videoSource, value, "VideoSource"); }
		}

		private string resolution;

		public string Resolution
		{
			get { return resolution; }
			set { base.SetProperty(ref resolution, value, "Resolution"); }
		}

		private UiCulture culture;

		public UiCulture Culture
		{
			get { return culture; }
			set { base.SetProperty(ref culture, value, "Culture"); }
		}

		private string name;

		public string Name
		{
			get { return name; }
			set { base.SetProperty(ref name, value, "Name"); }
		}

		private string filename;

		public string Filename
		{
			get { return filename; }
			set { base.SetProperty(ref filename, value, "Filename"); }
		}

		private string fullName;

		public string FullName
		{
			get { return fullName; }
			set { base.SetProperty(ref fullName, value, "FullName"); }
		}

		private string displayText;

		public string DisplayText
		{
			get { return displayText; }
			set { base.SetProperty(ref displayText, value, "DisplayText"); }
		}

		#endregion

		#region ToString()

		public override string ToString()
		{
			// Culture may be null, in which case the culture part of the text is empty.
			return string.Format("{0} Culture:{1} Resolution:{2} IsValid:{3}", name, Culture?.DisplayName, Resolution, IsValid);
		}

		#endregion
	}
}
