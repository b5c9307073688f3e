using System.Collections.Generic;
using Avalonia;
using Avalonia.Media;

namespace DorsaTia.App.Controls;

// Eigenschaften und Zustand der Zeichenfläche; die Eigenschaften werden im statischen Konstruktor registriert.
public partial class Zeichenflaeche
{
    public static readonly StyledProperty<IBrush?> HintergrundProperty;
    public static readonly StyledProperty<Zeichenmodus> ModusProperty;
    public static readonly StyledProperty<Color> StiftfarbeProperty;
    public static readonly StyledProperty<double> StiftbreiteProperty;
    public static readonly StyledProperty<double> StifthoeheProperty;
    public static readonly StyledProperty<bool> IstLeuchtstiftProperty;

    /// <summary>Alle Striche in Zeichenreihenfolge.</summary>
    private readonly List<Zeichenstrich> _striche;

    /// <summary>Der Strich, der gerade gezeichnet wird, oder null.</summary>
    private Zeichenstrich? _laufend;
}
