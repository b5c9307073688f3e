/*
 * Holds one row of images for a swipe view and tracks which image is shown. Setting CurrentRow
 * resets the shown image to the row's first one. Left and right swipes move within the row and
 * wrap at either end. Up and down swipes change nothing here: they only raise RowChanged with the
 * row, the image and the direction, so a listener can act on the row. Clear empties both, which
 * makes IsEmpty true, and each command body catches and traces its own exceptions.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using Resources = DorsaTia.Properties.Resources;

namespace DorsaTia.ViewModels
{
    public class ImageSwiperViewModel : ViewModelBase
    {
        /// <summary>
        /// Text bound for the empty state; it starts as a resource string and can be replaced
        /// through EmptyMessage.
        /// </summary>
        private string emptyMessage = Resources.Hint_NoRouteExportConfigurationsAvailable;
        private ImageRow currentRow;
        private ImageSource currentImage;

        private ICommand swipeUpCommand;
        private ICommand swipeDownCommand;
        private ICommand swipeLeftCommand;
        private ICommand swipeRightCommand;

        /// <summary>
        /// Raised only by the up and down swipes; an exception thrown by a handler is caught and
        /// traced in the command that raised it, so it does not reach the view.
        /// </summary>
        public event EventHandler<RowChangedEventArgs> RowChanged;

        public ImageRow CurrentRow
        {
            get
            {
                return this.currentRow;
            }

            set
            {
                _ = this.SetProperty(ref this.currentRow, value, nameof(this.CurrentRow));
                // Runs after the row is stored and picks the row's first image, or null when the
                // row, its image list or the list's contents are missing, so each new row starts
                // at its first picture.
                this.CurrentImage = value?.Images?.FirstOrDefault();
                this.OnPropertyChanged(nameof(this.CurrentImage));
                // IsEmpty has no backing field and depends on CurrentRow, so its change has to be
                // announced by hand.
                this.OnPropertyChanged(nameof(this.IsEmpty));
            }
        }

        public ImageSource CurrentImage
        {
            get
            {
                return this.currentImage;
            }

            set
            {
                _ = this.SetProperty(ref this.currentImage, value, nameof(this.CurrentImage));
                // Raised here too because the image setter also runs on its own, as in the left
                // and right swipes, even though IsEmpty looks only at CurrentRow.
                this.OnPropertyChanged(nameof(this.IsEmpty));
            }
        }

        public bool IsEmpty
        {
            get
            {
                return this.CurrentRow == null;
            }
        }

        public string EmptyMessage
        {
            get
            {
                return this.emptyMessage;
            }

            set
            {
                _ = this.SetProperty(ref this.emptyMessage, value, nameof(this.EmptyMessage));
            }
        }

        public ICommand SwipeUpCommand
        {
            get
            {
                // Created on first read and cached, so the view binds to one instance; it can run
                // only while an image is shown.
                return this.swipeUpCommand
                    ?? (this.swipeUpCommand = new CommandHandler(() =>
                    {
                        this.ExecuteSwipeUpCommand();
                    }, () =>
                    {
                        return this.CurrentImage != null;
                    }));
            }
        }

        private void ExecuteSwipeUpCommand()
        {
            try
            {
                // Passes the current row and image unchanged to listeners; whatever should follow
                // an up swipe is decided outside this class.
                this.RowChanged?.Invoke(this, new RowChangedEventArgs(this.CurrentRow, this.CurrentImage, ImageSwipeDirectionEnum.Up));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(ImageSwiperViewModel)}.{nameof(this.ExecuteSwipeUpCommand)} failed: {ex}", "Error");
            }
        }

        public ICommand SwipeDownCommand
        {
            get
            {
                return this.swipeDownCommand
                    ?? (this.swipeDownCommand = new CommandHandler(() =>
                    {
                        this.ExecuteSwipeDownCommand();
                    }, () =>
                    {
                        return this.CurrentImage != null;
                    }));
            }
        }

        private void ExecuteSwipeDownCommand()
        {
            try
            {
                this.RowChanged?.Invoke(this, new RowChangedEventArgs(this.CurrentRow, this.CurrentImage, ImageSwipeDirectionEnum.Down));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(ImageSwiperViewModel)}.{nameof(this.ExecuteSwipeDownCommand)} failed: {ex}", "Error");
            }
        }

        public ICommand SwipeLeftCommand
        {
            get
            {
                return this.swipeLeftCommand
                    ?? (this.swipeLeftCommand = new CommandHandler(() =>
                    {
                        this.ExecuteSwipeLeftCommand();
                    }, () =>
                    {
                        // Left and right need at least two images to move between, so with one
                        // image or none the command is disabled; Count() walks the sequence on
                        // each can-execute check.
                        return this.CurrentImage != null && this.CurrentRow?.Images?.Count() > 1;
                    }));
            }
        }

        private void ExecuteSwipeLeftCommand()
        {
            try
            {
                // Wraps around: from the first image, or with no image shown, it jumps to the
                // last. For images A, B, C with A shown this gives C; otherwise the image that
                // PrevOrDefault returns for the current one is taken.
                if (this.CurrentImage == null || this.CurrentRow.Images.IsFirst(this.CurrentImage))
                {
                    this.CurrentImage = this.CurrentRow.Images.LastOrDefault();
                }
                else
                {
                    this.CurrentImage = this.CurrentRow.Images.PrevOrDefault(this.CurrentImage);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(ImageSwiperViewModel)}.{nameof(this.ExecuteSwipeLeftCommand)} failed: {ex}", "Error");
            }
        }

        public ICommand SwipeRightCommand
        {
            get
            {
                return this.swipeRightCommand
                    ?? (this.swipeRightCommand = new CommandHandler(() =>
                    {
                        this.ExecuteSwipeRightCommand();
                    }, () =>
                    {
                        return this.CurrentImage != null && this.CurrentRow?.Images?.Count() > 1;
                    }));
            }
        }

        private void ExecuteSwipeRightCommand()
        {
            try
            {
                // Mirrors the left swipe: from the last image, or with none shown, it returns to
                // the first, so with A, B, C and C shown the result is A.
                if (this.CurrentImage == null || this.CurrentRow.Images.IsLast(this.CurrentImage))
                {
                    this.CurrentImage = this.CurrentRow.Images.FirstOrDefault();
                }
                else
                {
                    this.CurrentImage = this.CurrentRow.Images.NextOrDefault(this.CurrentImage);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(ImageSwiperViewModel)}.{nameof(this.ExecuteSwipeRightCommand)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Resets the view to its empty state; clearing the row also sets CurrentImage to null
        /// again through the row setter and raises IsEmpty.
        /// </summary>
        public void Clear()
        {
            try
            {
                this.CurrentImage = null;
                this.CurrentRow = null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(ImageSwiperViewModel)}.{nameof(this.Clear)} failed: {ex}", "Error");
            }
        }
    }
}
