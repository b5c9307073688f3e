/*
 * Dialog model for choosing a single colour through separate red, green and blue values. The
 * constructor seeds the channels and the hex text from an optional starting colour. After that,
 * any change notification for Red, Green or Blue rebuilds Color and ColorHex before the
 * notification is passed on. Commit and cancel only invoke actions that the hosting window
 * provides, and the caller reads Color afterwards.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using DorsaTia.Commands;
using DorsaTia.Helpers;

namespace DorsaTia.ViewModels
{
    public class ColorPickerDialogViewModel : ViewModelBase
    {
        #region Private Fields

        private Color color;
        private string colorHex;
        private int red;
        private int green;
        private int blue;

        private ICommand commitCommand;
        private ICommand cancelCommand;

        #endregion

        #region Actions

        public Action CommitAction { get; set; }

        public Action CancelAction { get; set; }

        #endregion

        #region Public Properties

        public Color Color
        {
            get => this.color;
            set => this.SetProperty(ref this.color, value);
        }

        public string ColorHex
        {
            get => this.colorHex;
            set => this.SetProperty(ref this.colorHex, value);
        }
        #endregion

        public ColorPickerDialogViewModel(Color? color)
        {
            if (color is Color color1)
            {
                // With a null argument nothing is seeded, and Color, the channels and ColorHex
                // keep their defaults.
                this.Color = color1;

                // The backing fields are written directly, so no Red/Green/Blue notification fires
                // and Color is not rebuilt from half-set channels.
                this.red = this.Color.R;
                this.green = this.Color.G;
                this.blue = this.Color.B;

                this.ColorHex = ColorHelper.ToHexString(this.Color);
            }
        }

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Color is recomputed from all three channels whenever one of them is announced. The
            // (byte) casts keep only the low byte, so 256 becomes 0. Setting Color and ColorHex
            // raises their own notifications, which fall through to the base call without
            // recursing here.
            if (propertyName == "Red" || propertyName == "Green" || propertyName == "Blue")
            {
                this.Color = Color.FromRgb((byte)this.Red, (byte)this.Green, (byte)this.Blue);
                this.ColorHex = ColorHelper.ToHexString(this.Color);
            }

            base.OnPropertyChanged(propertyName);
        }

        public int Red
        {
            get => this.red;
            set => this.SetProperty(ref this.red, value);
        }

        public int Green
        {
            get => this.green;
            set => this.SetProperty(ref this.green, value);
        }

        public int Blue
        {
            get => this.blue;
            set => this.SetProperty(ref this.blue, value);
        }

        #region CommitCommand

        public ICommand CommitCommand
        {
            get { return this.commitCommand ?? (this.commitCommand = new CommandHandler(() => this.ExecuteCommitCommand(), () => true)); }
        }

        private void ExecuteCommitCommand()
        {
            this.CommitAction.Invoke();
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
    }
}
