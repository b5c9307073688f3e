using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App;

/// <summary>
/// Findet zu einem ViewModel die gleichnamige View (…ViewModels.XyzViewModel → …Views.XyzView)
/// für die DataTemplates der App.
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param is null)
            return null;

        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }

        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
