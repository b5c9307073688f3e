/*
 * ANDs bound bool values into one result for multi-bindings.
 */
using System.Linq;
using Avalonia.Data.Converters;

namespace DorsaTia.App.ViewModels;

public sealed class BoolAndConverter : FuncMultiValueConverter<bool, bool>
{
    /// <summary>
    /// Empty input yields true.
    /// </summary>
    public BoolAndConverter() : base(values => values.All(v => v))
    {
    }

    public static readonly BoolAndConverter Instance = new();
}
