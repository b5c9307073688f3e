/*
 * Carries a list of dropped file names, which is set once at construction and exposed read-only.
 */
using System.Collections.Generic;

namespace DorsaTia.Helpers
{
    public class DroppedFilesMessage
    {
        public DroppedFilesMessage(List<string> filenames)
        {
            this.Filenames = filenames;
        }

        public List<string> Filenames { get; }
    }
}
