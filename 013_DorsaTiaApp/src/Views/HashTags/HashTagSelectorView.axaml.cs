/*
 * Code-behind for a hashtag selector whose key handler, on Enter or Return, passes the view
 * model's NewHashTags to its AddHashTags.
 */
using Avalonia.Controls;
using Avalonia.Input;
using DorsaTia.App.ViewModels.HashTags;

namespace DorsaTia.App.Views.HashTags;

public partial class HashTagSelectorView : UserControl
{
    public HashTagSelectorView()
    {
        InitializeComponent();
    }

    //HelperFunctions
    private void OnNewHashTagKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter && e.Key != Key.Return)
            return;

        if (DataContext is HashTagSelectorViewModel vm)
        {
            vm.AddHashTags(vm.NewHashTags);
            // The key is marked handled only when the DataContext is the expected view model;
            // otherwise it keeps bubbling.
            e.Handled = true;
        }
    }
}
