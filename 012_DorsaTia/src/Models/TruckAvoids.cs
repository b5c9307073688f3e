/*
 * Maps each truck avoid option key to a fixed English label, in one dictionary built on the first
 * read of Items; the labels are literal strings, not resource texts.
 */
namespace DorsaTia.Models
{
    using System.Collections.Generic;

    public class TruckAvoids : Dictionary<string, string>
    {
        #region Singleton
        private static TruckAvoids? items;
        public static TruckAvoids Items => items ??= new TruckAvoids();
        #endregion

        #region Construction

        private TruckAvoids()
        {
            this.Add("highways", "Highways");
            this.Add("tolls", "Tolls");
            this.Add("ferry", "Ferries");
            this.Add("borderCrossing", "Border crossings");
            this.Add("minimizeDrivingSideTurn", "Minimize turns on the driver's side");
            this.Add("minimizeAgainstDrivingSideTurn", "Minimize turns against the driver's side");
            this.Add("minimizeUTurn", "Minimize U-turns");
        }
        #endregion
    }
}
