/*
 * Code-behind for a hash tag selector control that exposes its DataContext as a
 * HashTagSelectorViewModel and a bindable CanAddHashTag flag, which defaults to true. A key
 * handler on the new-tag text box commits the typed text to the view model's AddHashTag, and a
 * clear handler empties the filter box.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using DorsaTia.ViewModels;

namespace DorsaTia.Views;

/// <summary>
/// Interaction logic for HashTagSelectorView.xaml
/// </summary>
[SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression")]
[SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Ausstehend>")]
public partial class HashTagSelectorView: UserControl
{
  /// <summary>
  /// Registered with a default of true, so the control allows adding hash tags unless a binding or
  /// setter turns this off.
  /// </summary>
  public static readonly DependencyProperty CanAddHashTagProperty = DependencyProperty.Register("CanAddHashTag", typeof(bool), typeof(HashTagSelectorView),
                                                                                                  new PropertyMetadata(true));

  #region ViewModel

  public HashTagSelectorViewModel DataContext
  {
    get
    {
      return (HashTagSelectorViewModel)base.DataContext;
    }
    set
    {
      base.DataContext = value;
    }
  }

  #endregion

  #region Properties

  public bool CanAddHashTag
  {
    get { return (bool)GetValue(CanAddHashTagProperty); }
    set { SetValue(CanAddHashTagProperty, value); }
  }

  #endregion

  #region Constructors and Destructor

  public HashTagSelectorView() => InitializeComponent();

  #endregion

  #region Implementation
  private void OnNewHashTagKeyDown(object sender, KeyEventArgs e)
  {
    // Only Return and Tab commit a tag. Tab is not marked handled, so focus still moves on
    // afterwards.
    if ((e.Key == Key.Return) || (e.Key == Key.Tab))
    {
      // Pushing the binding to its source first means the view model holds the typed text before
      // AddHashTag runs, whatever update trigger the XAML binding uses.
      BindingExpression expression = BindingOperations.GetBindingExpression(textBoxNewHashTag, TextBox.TextProperty);

      expression.UpdateSource();

      DataContext.AddHashTag(textBoxNewHashTag.Text);

      // Emptying the box afterwards leaves it ready for the next tag.
      textBoxNewHashTag.Text = null;
    }
  }

  private void OnClearFilter(object sender, RoutedEventArgs e)
  {
    textBoxFilterHashTags.Text = null;
  }
  #endregion
}
