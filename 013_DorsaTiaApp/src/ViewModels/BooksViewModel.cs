/*
 * Supplies a fixed set of book entries, each with a cover asset name, a descriptive text and a
 * shop link. The set is built once per BooksViewModel instance and never changes afterwards. Each
 * BookViewModel loads its cover image from the application's embedded assets only when Cover is
 * first read, and then keeps it. In the texts, paragraphs are separated by "\n\n" and price lines
 * by a single "\n".
 */
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.Collections.Generic;
using DorsaTia.App.Services;

namespace DorsaTia.App.ViewModels;

public sealed class BooksViewModel
{
    /// <summary>
    /// A get-only property with an initializer, so the array is created when the view model is
    /// constructed and is exposed only as a read-only list.
    /// </summary>
    public IReadOnlyList<BookViewModel> Books { get; } = new[]
    {
        new BookViewModel
        {
            // Only the file name is stored here; Cover prepends the EBooks asset folder, so the
            // name must match an asset placed there.
            CoverFile = "EBook-Sardinien.jpg",
            Url = "https://shop.example/ebook-1",
            Text =
                "Sardinien ist ein Traumziel für jeden Motorradfahrer. " + "\n\n" +
                "Auf 134 Seiten finden Sie 29 ausgearbeitete und anschaulich beschriebene Touren und viele Infos die für den eigenen Besuch hilfreich sind." + "\n\n" +
                "Die GPX-Dateien zu allen Touren sind in diesem Buch enthalten." + "\n\n" +
                "Kindle 9,99€" + "\n" +
                "Paperback 26,99€"
        },
        new BookViewModel
        {
            CoverFile = "EBook-Sardinien-EN.jpg",
            Url = "https://shop.example/ebook-2",
            Text =
                "Sardinia is a dream destination for every motorcyclist. " + "\n\n" +
                "On 134 pages you will find 29 elaborated and clearly described tours and a lot of information that is helpful for your own visit." + "\n\n" +
                "The GPX files for all tours are included in this book." + "\n\n" +
                "Kindle 9,99€" + "\n" +
                "Paperback 26,99€"
        },
        new BookViewModel
        {
            CoverFile = "EBook-Sardinien-IT.jpg",
            Url = "https://shop.example/ebook-3",
            Text =
                "La Sardegna è una destinazione da sogno per ogni motociclista. " + "\n\n" +
                "In 134 pagine troverai 29 tour elaborati e chiaramente descritti e molte informazioni utili per la tua visita." + "\n\n" +
                "I file GPX per tutti i tour sono inclusi in questo libro." + "\n\n" +
                "Kindle 9,99€" + "\n" +
                "Paperback 26,99€"
        },
        new BookViewModel
        {
            CoverFile = "EBook-Korsika.jpg",
            Url = "https://shop.example/ebook-4",
            Text =
                "Kurvenreiche Straßen, herrliches Wetter und atemberaubende Landschaften, all das gibt es auf Korsika." + "\n\n" +
                "Wie die Reise mit dem Schlaganfall verlief, das lesen Sie hier." + "\n\n" +
                "Alle GPX-Dateien sind in diesem Buch enthalten." + "\n\n" +
                "Kindle 5,99€"
        },
        new BookViewModel
        {
            CoverFile = "EBook-Elba.jpg",
            Url = "https://shop.example/ebook-5",
            Text =
                "Elba ist die Perle unter den Inseln Insel Italiens. Ein Besuch mit dem eigenen Motorrad gehört zum Besten was Europa zu bieten hat. " + "\n\n" +
                "Auf 85 Seiten finden Sie anschaulich beschriebene Touren und viele Infos die für Anreise mit dem eigenen Motorrad. Alle GPX-Dateien sind enthalten." + "\n\n" +
                "Kindle 4,99€"
        },
        new BookViewModel
        {
            CoverFile = "EBook-Teneriffa.jpg",
            Url = "https://shop.example/ebook-6",
            Text =
                "Vor der sonnigen Küste Marokkos gelegen, herrscht auf den Kanaren ganzjährig ein mildes Klima. Geografisch gehören sie zu Afrika, politisch aber zu Europa. " + "\n\n" +
                "Es ist ein unvergeßliches Abenteuer mit dem eigenen Motorrad über die Alpen und quer durch Spanien bis nach Teneriffa zu reisen." + "\n\n" +
                "Kindle 4,99€"
        },
        new BookViewModel
        {
            CoverFile = "EBook-FinalPhotoBook.jpg",
            Url = "https://shop.example/ebook-7",
            Text =
                "Dieses Buch hat die Antwort auf alle Fragen. Es wird Dein Leben schöner und Deine Familie glücklicher machen. Mit diesem Buch wirst Du viel Geld sparen. Schon bald kannst Du wieder unbeschwert verreisen, ohne Dich mit überflüssigem Fotogepäck zu belasten." + "\n\n" +
                "Dieses Buch wird auch Dein Leben verändern!" + "\n\n" +
                "Kindle 9,99€"
        },
        new BookViewModel
        {
            CoverFile = "EBook-100DaysOfFreedom.jpg",
            Url = "https://shop.example/ebook-8",
            Text =
                "100 Tage lang mit dem Motorrad der Sonne entgegen. Die Nase stets im Wind und die Kamera immer griffbereit. Wie kann man Deutschland, Schweiz, Italien, Frankreich, Spanien, Portugal und die Kanarischen Inseln ganz allein mit einem Motorrad bereisen?" + "\n\n" +
                "In diesem Buch gibt es die Antworten." + "\n\n" +
                "Kindle 5,99€"
        }
    };
}

/// <summary>
/// All three properties are required and init-only, so every entry must set them in its object
/// initializer and cannot change them later.
/// </summary>
public sealed class BookViewModel
{
    /// <summary>
    /// Stays null until a load succeeds; after a failure it remains null, so the next read of Cover
    /// tries the load again.
    /// </summary>
    private Bitmap? _cover;

    public required string CoverFile { get; init; }
    public required string Text { get; init; }
    public required string Url { get; init; }

    public Bitmap? Cover
    {
        get
        {
            if (_cover != null)
                return _cover;

            try
            {
                // The avares URI addresses the DorsaTia.App assembly's Assets/EBooks folder, and
                // the stream is disposed when the try block ends, after the Bitmap constructor has
                // read it.
                using var stream = AssetLoader.Open(new Uri("avares://DorsaTia.App/Assets/EBooks/" + CoverFile));
                _cover = new Bitmap(stream);
            }
            catch (Exception ex)
            {
                // Any failure to open or decode the asset is logged with the file name and
                // message, and is then swallowed instead of thrown.
                DebugLog.Write("[Buecher] Cover '" + CoverFile + "' fehlt: " + ex.Message);
            }

            // Returns the loaded bitmap, or null when this attempt failed.
            return _cover;
        }
    }
}
