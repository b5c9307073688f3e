namespace DorsaTia.Behaviors
{
    #region Using Directives

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    #endregion Using Directives

    /// <summary>
    /// Enables a Context menu on Left/Mouse Button for TextBlock or Hyperlink.
    /// <TextBlock TextAlignment="Center" Width="170">
    ///     <Hyperlink TextDecorations="None" EventSetter.Event="Click" Behaviors:ClickOpensContextMenuBehavior.Enabled="True">
    ///         ENTER BOOKINGCODE
    ///         <Paragraph.ContextMenu>
    ///             (snip)
    ///        </Paragraph.ContextMenu>
    /// </Hyperlink>.
    /// </summary>
    public class ClickOpensContextMenuBehavior
    {
        #region Private Fields

        /// <summary>
        /// Getter/Setter for the Enabled property.
        /// </summary>
        private static readonly DependencyProperty ClickOpensContextMenuProperty = DependencyProperty.RegisterAttached(
             "Enabled",
             typeof(Boolean),
             typeof(ClickOpensContextMenuBehavior),
             new PropertyMetadata(HandlePropertyChanged));

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Gets the Enabled property. Indicates whether Context menu should be opened on Left/Mouse Button.
        /// </summary>
        /// <param name="obj">The Dependency Object.</param>
        /// <returns>True, if Context menu should be opened by Left/Mouse Button, otherwise false.</returns>
        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(ClickOpensContextMenuProperty);
        }

        /// <summary>
        /// Sets the Enabled property. Indicates whether a Context menu should be opened on Left/Mouse Button.
        /// </summary>
        /// <param name="obj">The Dependency Object.</param>
        /// <param name="value">True, if Context menu should be opened by Left/Mouse Button, otherwise false.</param>
        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(ClickOpensContextMenuProperty, value);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Called by Framework when the Enabled property of a TextBlock or Hyperlink changes.
        /// </summary>
        /// <param name="obj">The TextBlock or Hyperlink.</param>
        /// <param name="args">The Dependency Property Args.</param>
        private static void HandlePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Removing before adding keeps exactly one handler however often the value changes,
            // including when it is set to false; the handlers then check the value.
            if (obj is TextBlock)
            {
                (obj as TextBlock).MouseLeftButtonDown -= ExecuteMouseDown;
                (obj as TextBlock).MouseLeftButtonDown += ExecuteMouseDown;
            }

            // Hyperlink is not a TextBlock, so it is hooked by its Click event instead of mouse
            // down.
            if (obj is Hyperlink)
            {
                (obj as Hyperlink).Click -= ExecuteClick;
                (obj as Hyperlink).Click += ExecuteClick;
            }
        }

        /// <summary>
        /// Opens the context menu on left/mouse button on depending type.
        /// </summary>
        /// <param name="sender">If the sender is a TextBlock, the TextBlock's context menu gets opened, if not, nothing happens..</param>
        /// <param name="args">The Mouse Button Event Args.</param>
        private static void ExecuteMouseDown(object sender, System.Windows.Input.MouseEventArgs args)
        {
            // If Context menu should be opened by clicking, do so.
            if ((bool)(sender as DependencyObject).GetValue(ClickOpensContextMenuProperty))
            {
                // Opens the menu on left press; elements without a ContextMenu are left alone.
                if (sender is TextBlock)
                {
                    TextBlock textBlock = (TextBlock)sender;
                    if (textBlock.ContextMenu != null)
                    {
                        textBlock.ContextMenu.IsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Executes the click for a Hyperlink.
        /// </summary>
        /// <param name="sender">The Hyperlink on which the context menu gets opened.</param>
        /// <param name="args">The Args (EventArgs).</param>
        private static void ExecuteClick(object sender, RoutedEventArgs args)
        {
            // If Context menu should be opened by clicking, do so.
            if ((bool)(sender as DependencyObject).GetValue(ClickOpensContextMenuProperty))
            {
                if (sender is Hyperlink)
                {
                    Hyperlink hyperLink = (Hyperlink)sender;
                    if (hyperLink.ContextMenu != null)
                    {
                        hyperLink.ContextMenu.IsOpen = true;
                    }
                }
            }
        }

        #endregion Private Methods
    }
}
