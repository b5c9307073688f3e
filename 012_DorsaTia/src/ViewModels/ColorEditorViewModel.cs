/*
 * Editor for the application's colour palette. It keeps one static, process-wide collection of
 * ColorItemViewModel entries that every instance clears and refills from ColorHelper.ColorPalette.
 * Commands act on that shared list: they randomise every entry, apply a hex colour to the selected
 * entries, or reset the stored palette and reload it. Committing writes the colours through
 * ColorHelper, broadcasts the change twice over the messenger, and then closes through
 * CloseAction. The hosting window is expected to supply CloseAction and CancelAction.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using DorsaTia.Commands;
using DorsaTia.Helpers;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
    public class ColorEditorViewModel : ViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Static, so every editor instance and any binding to Colors share one list.
        /// </summary>
        private static ObservableCollection<ColorItemViewModel> colors;
        private ColorItemViewModel selectedColor;

        private ICommand commitChangesCommand;
        private ICommand cancelCommand;
        private ICommand resetColorPaletteCommand;
        private ICommand generateRandomColorPaletteCommand;
        private ICommand setColorCommand;
        #endregion

        #region Actions

        public Action CloseAction { get; set; }
       
        public Action CancelAction { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Created lazily on first access and never replaced, so bindings to the collection stay
        /// valid across refreshes.
        /// </summary>
        public static ObservableCollection<ColorItemViewModel> Colors
        {
            get
            {
                if (colors == null)
                {
                    ColorEditorViewModel.colors = new ObservableCollection<ColorItemViewModel>();
                }

                return ColorEditorViewModel.colors;
            }
        }

        public MainViewModel MainViewModel { get; }

        public ColorItemViewModel SelectedColor
        {
            get => this.selectedColor;
            set => this.SetProperty(ref this.selectedColor, value);
        }

        #endregion

        public ColorEditorViewModel(MainViewModel mainViewModel)
        {
            this.MainViewModel = mainViewModel;

            RefreshColorPalette();
        }

        /// <summary>
        /// Each item's index is the count before it is added. A palette of three colours yields
        /// indices 0, 1 and 2 in palette order.
        /// </summary>
        private static void RefreshColorPalette()
        {
            ColorEditorViewModel.Colors.Clear();

            foreach (Color color in ColorHelper.ColorPalette)
            {
                ColorEditorViewModel.Colors.Add(new ColorItemViewModel(ColorEditorViewModel.Colors.Count(), color));
            }
        }

        #region CommitChangesCommand

        public ICommand CommitChangesCommand
        {
            get { return this.commitChangesCommand ?? (this.commitChangesCommand = new CommandHandler(() => this.ExecuteCommitChangesCommand(), () => true)); }
        }

        private void ExecuteCommitChangesCommand()
        {
            try
            {
                // Only the Color of each item is persisted, in list order. The message that
                // follows carries the item view models themselves.
                ColorHelper.WriteColorPalette(ColorEditorViewModel.Colors.Select(c=>c.Color).ToList());
                Messenger.Default.Send(new ColorPaletteChangedMessage(ColorEditorViewModel.Colors.ToList()));
                // A second message of the same type, built from a bool instead of a list, is sent
                // right after the first.
                Messenger.Default.Send(new ColorPaletteChangedMessage(true));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ColorEditorViewModel.ExecuteCommitChangesCommand failed: {ex}", "Error");
            }

            // Outside the try, so the window closes even when writing or sending threw and the
            // failure was only traced.
            this.CloseAction.Invoke();
        }
        #endregion

        #region CancelCommand

        public ICommand CancelCommand
        {
            get { return this.cancelCommand ?? (this.cancelCommand = new CommandHandler(() => this.ExecuteCancelCommand(), () => true)); }
        }

        private void ExecuteCancelCommand()
        {
            this.CancelAction.Invoke();
        }
      
        #endregion

        #region ResetColorPaletteCommand

        public ICommand ResetColorPaletteCommand
        {
            get { return this.resetColorPaletteCommand ?? (this.resetColorPaletteCommand = new CommandHandler(() => this.ExecuteResetColorPaletteCommand(), () => true)); }
        }

        private void ExecuteResetColorPaletteCommand()
        {
            try
            {
                // The stored palette is reset first so that RefreshColorPalette reloads the
                // default colours into the shared list. The old items are discarded rather than
                // edited.
                ColorHelper.ResetColorPalette();
                RefreshColorPalette();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ColorEditorViewModel.ExecuteResetColorPaletteCommand failed: {ex}", "Error");
            }
        }

        #endregion

        #region GenerateColorPaletteCommand

        public ICommand GenerateRandomColorPaletteCommand
        {
            get { return this.generateRandomColorPaletteCommand ?? (this.generateRandomColorPaletteCommand = new CommandHandler(() => this.ExecuteGenerateRandomColorPaletteCommand(), () => true)); }
        }

        private void ExecuteGenerateRandomColorPaletteCommand()
        {
            try
            {
                // One generator per run. Each item's three channels are set in turn, so the
                // palette changes entry by entry while bindings update.
                Random random = new Random();
                foreach (var color in ColorEditorViewModel.Colors)
                {
                    color.Red = random.Next(0, 255);
                    color.Green = random.Next(0, 255);
                    color.Blue = random.Next(0, 255);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ColorEditorViewModel.ExecuteGenerateRandomColorPaletteCommand failed: {ex}", "Error");
            }
        }

        #endregion

        #region SetColorCommand

        public ICommand SetColorCommand
        {
            // The command parameter arrives as an object and is cast to string before the handler
            // runs.
            get { return this.setColorCommand ?? (this.setColorCommand = new CommandHandler(colorHex=>this.ExecuteSetColorCommand((string)colorHex), () => true)); }
        }

        private void ExecuteSetColorCommand(string colorHex)
        {
            try
            {
                int i = 0;
                // Lazy filter over the shared list. Only items marked IsSelected are recoloured,
                // and with no selection nothing changes.
                var colorItems = ColorEditorViewModel.Colors.Where(c => c.IsSelected);
                foreach (var colorItem in colorItems)
                {
                    // A temporary item is built only to split the parsed hex colour into Red,
                    // Green and Blue, which are then copied onto the existing item so that it
                    // keeps its identity and index.
                    ColorItemViewModel result = new ColorItemViewModel(i++, ColorHelper.FromHexString(colorHex));
                    colorItem.Red = result.Red;
                    colorItem.Green = result.Green;
                    colorItem.Blue = result.Blue;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ColorEditorViewModel.ExecuteGenerateRandomColorPaletteCommand failed: {ex}", "Error");
            }
        }

        #endregion

    }
}
