/*
 * Makes a popup movable: its content is wrapped with an invisible thumb, mouse presses go to that
 * thumb, and each drag step moves the popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DorsaTia.Views
{
  [System.Windows.Markup.ContentProperty("Child")]
  [System.ComponentModel.DefaultEvent("Opened")]
  [System.ComponentModel.DefaultProperty("Child")]
  [System.Windows.Localizability(System.Windows.LocalizationCategory.None)]

  public class DraggablePopup : Popup
  {
    public Thumb Thumb { get; private set; } = new Thumb { Width = 0, Height = 0 };
    public DraggablePopup()
    {
      this.MouseDown += delegate (object sender, MouseButtonEventArgs e) { Thumb.RaiseEvent(e); };
      Thumb.DragDelta += delegate (object sender, DragDeltaEventArgs e)
      {
        // A drag step of 12 right and 5 up moves the popup from (0, 0) to (12, -5).
        HorizontalOffset += e.HorizontalChange;
        VerticalOffset += e.VerticalChange;
      };
    }

    public UIElement TrueChild { get; private set; }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      TrueChild = Child;
      var p = new StackPanel();
      // The child leaves the popup's logical tree first, because WPF allows only one logical
      // parent.
      this.RemoveLogicalChild(TrueChild); p.Children.Add(Thumb); p.Children.Add(TrueChild);
      this.AddLogicalChild(p);
      Child = p;
    }
  }
}
