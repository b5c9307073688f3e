/*
 * Defines display records and a slide view model for choosing media settings. The text records
 * return their label from ToString, and VideoSymbol loads its image from a path when asked.
 * VideoLinie builds a fixed catalog of 30 line styles once. VideoDia raises change notifications
 * for its display strings when Index or DistanzKm change.
 */
using System.Collections.Generic;
using System.IO;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Services.Video;
using DorsaTia.Core.Helpers;

namespace DorsaTia.App.ViewModels.Video;

public abstract record VideoAuswahlText(string Text)
{
    /// <summary>
    /// Overriding ToString makes any control that shows an item via ToString display the label
    /// instead of the record's member dump.
    /// </summary>
    public override string ToString()
    {
        return Text;
    }
}

public sealed record VideoAuswahl<T>(T Wert,string Text):VideoAuswahlText(Text)
{
    public override string ToString()
    {
        return Text;
    }
}

public sealed record VideoSymbol(string Name,string Text,string BildPfad)
{
    public Bitmap? Bild
    {
        get
        {
            // An empty path or a missing file yields null. Each read of Bild creates a new Bitmap
            // and does not cache it.
            if(string.IsNullOrEmpty(BildPfad)||!File.Exists(BildPfad))
            {
                return null;
            }

            try
            {
                return new Bitmap(BildPfad);
            }
            catch
            {
                // Any load failure also yields null rather than throwing.
                return null;
            }
        }
    }
}

public sealed record VideoFarbe(int Index,IBrush Pinsel,string Text);

public sealed record VideoLinie(int Id,double Breite,double Deckkraft)
{
    /// <summary>
    /// Both casts truncate: width 3 with opacity 0.75 gives "3 px  -  75 %".
    /// </summary>
    public string Text=>$"{(int)Breite} px  -  {(int)(Deckkraft*100d)} %";

    private static List<VideoLinie> Erzeuge()
    {
        var liste=new List<VideoLinie>();
        int id=0;

        // Ids 0–9 have opacity 1, ids 10–19 have 0.75, and ids 20–29 have 0.33, each with widths
        // 1–10.
        foreach(var deckkraft in new[]{1d,0.75,0.33})
        {
            for(int breite=1;breite<=10;breite++)
            {
                liste.Add(new VideoLinie(id++,breite,deckkraft));
            }
        }

        return liste;
    }

    public static IReadOnlyList<VideoLinie> Alle{get;}=Erzeuge();
}

public sealed partial class VideoDia:ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IndexText))]
    private int _index;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DistanzText))]
    private double _distanzKm;

    public VideoDia(string pfad)
    {
        Pfad=pfad;
        Dateiname=Path.GetFileName(pfad);
    }

    public string Pfad{get;}

    public string Dateiname{get;}

    public bool Meilen{get;set;}

    /// <summary>
    /// Shows a one-based position: Index 0 gives "1:".
    /// </summary>
    public string IndexText=>$"{Index+1}:";

    public string DistanzText
    {
        get
        {
            if(!Meilen)
            {
                return Einheiten.ZahlKurz(DistanzKm,2)+" km";
            }

            // Converts km to miles: 10 km becomes about 6.21 before formatting.
            return Einheiten.ZahlKurz(DistanzKm*0.621371192237334,2)+" mi";
        }
    }

    public Bitmap? Vorschau=>BilderLader.Lade(Pfad,500);
}
