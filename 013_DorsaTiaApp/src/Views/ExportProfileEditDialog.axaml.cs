/*
 * Modal dialog that collects a profile name, an export provider and a UI culture, returning them
 * as one result, or null on cancel. ShowAsync fills the controls before the window is shown.
 * OnOkClick checks the name and closes with the chosen values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorsaTia.App.Localization;
using DorsaTia.App.Models;
using DorsaTia.Core.Export;

namespace DorsaTia.App.Views;

public partial class ExportProfileEditDialog : Window
{
   public ExportProfileEditDialog()
   {
      InitializeComponent();
   }

   /// <summary>Показывает окно для ввода или правки имени и провайдера. Возвращает null при отмене. Имя пустым быть не может.</summary>
   public static async Task<ExportProfileEditResult?> ShowAsync(Window? owner, string title, string hint,
      string name, ExportRouteProviderType provider, IReadOnlyList<ExportProviderDescriptor> providers, string? cultureIso = null)
   {
      var dialog = new ExportProfileEditDialog();
      dialog.Title = title;
      dialog.TitleText.Text = title;
      dialog.HintText.Text = hint;
      dialog.NameBox.Text = name;
      dialog.LanguageBox.ItemsSource = UiCulture.SupportedCultures.OrderBy(c => c.DisplayName).ToList();
      dialog.LanguageBox.SelectedItem = UiCulture.FromIso(cultureIso);
      dialog.ProviderBox.ItemsSource = providers;
      // If the requested provider type is not in the list, the first provider is selected. An
      // empty list leaves nothing selected.
      dialog.ProviderBox.SelectedItem = providers.FirstOrDefault(p => p.ProviderType == provider) ?? providers.FirstOrDefault();
      dialog.Opened += (_, _) => dialog.NameBox.Focus();
      // Completes when a button handler calls Close, yielding the value that handler passes.
      return await dialog.ShowDialog<ExportProfileEditResult?>(owner!);
   }

   private async void OnOkClick(object? sender, RoutedEventArgs e)
   {
      // Only null or empty text is rejected, so a name made only of spaces passes.
      if(string.IsNullOrEmpty(NameBox.Text))
      {
         await Helpers.MessageBox.ShowAsync(this, Loc.Instance["Error_NameNotValid"], Loc.Instance["Common_Error"], Helpers.MessageBoxIcon.Error);
         return;
      }
      // With no provider selected, for example when the list was empty, TDNative is used.
      var providerType = ProviderBox.SelectedItem is ExportProviderDescriptor p ? p.ProviderType : ExportRouteProviderType.TDNative;
      // With no language selected, the ISO code of the current UI culture is used.
      var cultureIso = (LanguageBox.SelectedItem as UiCulture ?? UiCulture.CurrentCulture).ISOCode;
      Close(new ExportProfileEditResult(NameBox.Text ?? string.Empty, providerType, cultureIso));
   }

   /// <summary>
   /// A null result tells the caller of ShowAsync that nothing was chosen.
   /// </summary>
   private void OnCancelClick(object? sender, RoutedEventArgs e) => Close(null);
}
