using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace DorsaTia.Tests;

/// <summary>
/// The WPF program (012) cannot load here; these read its sources and resources as files.
/// </summary>
public class Wpf012Tests
{
    private static string ProjectDir()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "DorsaTia.slnx")))
        {
            dir = dir.Parent;
        }

        return Path.Combine(dir!.FullName, "012_DorsaTia");
    }

    [Fact]
    public void StartupUriNamesTheMainWindowPageOfTheProject()
    {
        // WPF resolves a relative StartupUri against the application root, where each page is
        // compiled under its path in the project.
        string project = ProjectDir();
        string uri = XDocument.Load(Path.Combine(project, "src", "Views", "App.xaml")).Root!.Attribute("StartupUri")!.Value;

        Assert.True(File.Exists(Path.Combine(project, uri)), uri);
    }

    [Fact]
    public void EveryResourceUsedAsDialogFilterIsDescriptionPatternPairs()
    {
        string project = ProjectDir();
        var values = XDocument.Load(Path.Combine(project, "src", "Properties", "Resources.resx")).Root!
            .Elements("data").ToDictionary(d => (string)d.Attribute("name")!, d => (string)d.Element("value")!);
        var keys = Directory.EnumerateFiles(Path.Combine(project, "src"), "*.cs", SearchOption.AllDirectories)
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"Filter\s*=\s*(?:Properties\.)?Resources\.(\w+)").Select(m => m.Groups[1].Value))
            .Distinct().ToList();

        Assert.NotEmpty(keys);
        foreach (string key in keys)
        {
            // WPF's FileDialog.Filter setter throws unless the value splits into description|pattern pairs.
            string[] parts = values[key].Split('|');
            Assert.True(parts.Length % 2 == 0 && parts.All(p => p.Length > 0), $"{key} = {values[key]}");
        }
    }
}
