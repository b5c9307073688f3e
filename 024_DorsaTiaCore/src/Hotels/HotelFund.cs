namespace DorsaTia.Core.Hotels
{
    /// <summary>
    /// Ein gefundenes Hotel, wahlweise mit Ort.
    /// </summary>
    /// <param name="Breite">Geografische Breite, falls bekannt.</param>
    /// <param name="Laenge">Geografische Länge, siehe <paramref name="Breite"/>.</param>
    public sealed record HotelFund(string Name, string Adresse, string Strasse, double? Breite, double? Laenge)
    {
        /// <summary>Ob Breite und Länge beide bekannt sind.</summary>
        public bool HatOrt => Breite.HasValue && Laenge.HasValue;
    }
}
