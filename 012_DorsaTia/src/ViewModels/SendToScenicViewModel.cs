/*
 * Holds a URL as a bindable property that raises change notification when set.
 */
using DorsaTia.Contracts;

namespace DorsaTia.ViewModels
{
    public class SendToScenicViewModel : ViewModelBase
    {
        string url;
        public string Url
        {
            get { return url; }
            set { SetProperty(ref url, value); }
        }

    }
}
