namespace DorsaTia.GarminExport;

/// <summary>
/// Die Werkzeuge eines Kartenbaus: Java und die Jars von splitter und mkgmap, jeweils als
/// vollstaendiger Pfad (Java auch als blosser Programmname, der ueber PATH startet).
/// </summary>
public sealed class GarminTools
{
    public GarminTools(string javaExe, string splitterJar, string mkgmapJar)
    {
        JavaExe = javaExe;
        SplitterJar = splitterJar;
        MkgmapJar = mkgmapJar;
    }

    public string JavaExe { get; }
    public string SplitterJar { get; }
    public string MkgmapJar { get; }

    public override string ToString() => JavaExe + " | " + SplitterJar + " | " + MkgmapJar;
}
