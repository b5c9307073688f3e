using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using FontAwesome.WPF;

namespace DorsaTia.ViewModels
{
    public class IconComparer : IComparer<FontAwesomeIcon>
    {
        public int Compare(FontAwesomeIcon x, FontAwesomeIcon y)
        {
            // Sorting by the enum name ignores case and culture, so the order stays the same on
            // every machine.
            return string.Compare(x.ToString(), y.ToString(), System.StringComparison.InvariantCultureIgnoreCase);
        }
    }

    /// <summary>
    /// Class holding infos of an internal icon
    /// </summary>
    public class IconDescription
    {
        /// <summary>
        /// Gets or sets the description of this icon
        /// </summary>
        public string Description { get; set; }
        
        /// <summary>
        /// Gets or sets font awesome icon
        /// </summary>
        public FontAwesomeIcon Icon { get; set; }
        
        /// <summary>
        /// Gets or sets the category of the icon
        /// </summary>
        public string Category { get; set; }
        
        /// <summary>
        /// Gets or sets the id of the icon
        /// </summary>
        public string Id { get; set; }
    }

    /// <summary>
    /// View model implementing the FontAwesome icon viewer
    /// </summary>
    public class FontAwesomeViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets or sets the callback action for confirmation of selection
        /// </summary>
        public System.Action ConfirmSelection { get; set; }

        /// <summary>
        /// Gets or sets all internal icons
        /// </summary>
        public ObservableCollection<IconDescription> Icons { get; set; }

        /// <summary>
        /// Gets the filtered icons
        /// </summary>
        public List<IconDescription> FilteredIcons
        {
            get
            {
                // An empty name and a blank category mean no filter; the name test uses
                // IsNullOrEmpty, so a name of only spaces still filters.
                if (string.IsNullOrEmpty(FilterName) && string.IsNullOrWhiteSpace(FilterCategory))
                {
                    return Icons.ToList();

                }
                else if (!string.IsNullOrEmpty(FilterName) && string.IsNullOrWhiteSpace(FilterCategory))
                {
                    // The name filter matches only the start of the description and ignores case;
                    // "ar" matches "Arrow" but not "Car".
                    return Icons.Where(i => i.Description.ToLower().StartsWith(this.FilterName.ToLower())).ToList();
                }
                else if (string.IsNullOrEmpty(FilterName) && !string.IsNullOrWhiteSpace(FilterCategory))
                {
                    // Category must match exactly and is case-sensitive.
                    return Icons.Where(i => i.Category == FilterCategory).ToList();
                }
                else
                {
                    return Icons.Where(i => i.Category == FilterCategory && i.Description.ToLower().StartsWith(FilterName.ToLower())).ToList();
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the currently selected icon
        /// </summary>
        private IconDescription currentIcon;
        public IconDescription CurrentIcon
        {
            get { return this.currentIcon; }
            set { this.SetProperty(ref this.currentIcon, value, "CurrentIcon"); }
        }

        /// <summary>
        /// Gets or sets all available categories
        /// </summary>
        public List<string> Categories { get; set; }
        
        /// <summary>
        /// Gets or sets the filter category
        /// </summary>
        private string filterCategory;
        public string FilterCategory
        {
            get
            {
                return this.filterCategory;
            }
            set
            {
                this.SetProperty(ref this.filterCategory, value, "FilterCategory");
            }
        }

        /// <summary>
        /// Gets or sets the filter name
        /// </summary>
        private string filterName;
        public string FilterName
        {
            get
            {
                return this.filterName;
            }
            set
            {
                this.SetProperty(ref this.filterName, value, "FilterName");
            }
        }

        /// <summary>
        /// Gets or sets the solid color brush for the foreground
        /// </summary>
        private SolidColorBrush iconForegorund;
        public SolidColorBrush IconForeground
        {
            get
            {
                return this.iconForegorund;
            }
            set
            {
                this.SetProperty(ref this.iconForegorund, value, "IconForeground");
            }
        }

        /// <summary>
        /// Gets or sets the solid color brush for the background
        /// </summary>
        private SolidColorBrush iconBackground;
        public SolidColorBrush IconBackground
        {
            get
            {
                return this.iconBackground;
            }
            set
            {
                this.SetProperty(ref this.iconBackground, value, "IconBackground");
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FontAwesomeViewModel()
        {
            // set defaults

            this.Icons = new ObservableCollection<IconDescription>();
            this.IconForeground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            this.IconBackground = new SolidColorBrush(Color.FromRgb(64, 64, 64));

            // add icon infos for all icons

            foreach (FontAwesomeIcon icon in Enum.GetValues(typeof(FontAwesomeIcon)).Cast<FontAwesomeIcon>().Where(t => (int)t != 0).Select(t => t).OrderBy(t => t, new IconComparer()))
            {
                MemberInfo info = typeof(FontAwesomeIcon).GetMember(Enum.GetName(typeof(FontAwesomeIcon), icon))?.FirstOrDefault();
                if (info != null)
                {
                    // An icon with several category attributes is added once for each category, so
                    // Icons can hold duplicates; an icon with no category attribute is left out.
                    foreach (IconCategoryAttribute attribute in info.GetCustomAttributes(typeof(IconCategoryAttribute), inherit: false).Cast<IconCategoryAttribute>())
                    {
                        // First throws if an icon has a category but no Description attribute.
                        DescriptionAttribute description = info.GetCustomAttributes(typeof(DescriptionAttribute), inherit: false).Cast<DescriptionAttribute>().First();
                        IconIdAttribute iconId = info.GetCustomAttributes(typeof(IconIdAttribute), inherit: false).Cast<IconIdAttribute>().FirstOrDefault();

                        this.Icons.Add(new IconDescription()
                        { 
                            Category = attribute.Category, 
                            Description = description.Description, 
                            Icon = icon , 
                            Id = iconId == null ? null : iconId.Id
                        });
                    }
                }
            }

            // compute filters

            this.Categories = new List<string>() { string.Empty };
            this.Categories.AddRange((from i in this.Icons select i.Category).Distinct().OrderBy(c => c).ToList());
        }

        /// <summary>
        /// Callback on property changed
        /// </summary>
        /// <param name="propertyName">Current property name</param>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == "FilterName" || propertyName == "FilterCategory")
            {
                // FilteredIcons is computed on every read, so a change to either filter must
                // announce it so the view re-queries.
                OnPropertyChanged("FilteredIcons");
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Sets the foreground color
        /// </summary>
        /// <param name="foreground">Brush for foreground color</param>
        public void SetIconForeground(SolidColorBrush foreground)
        {
            IconForeground = foreground;
        }

        /// <summary>
        /// Sets the background color
        /// </summary>
        /// <param name="background">Brush for background color</param>
        public void SetIconBackground(SolidColorBrush background)
        {
            IconBackground = background;
        }
    }
}
