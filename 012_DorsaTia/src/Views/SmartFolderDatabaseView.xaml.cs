/*
 * Code-behind for the smart folder database view. It switches the application-wide cursor to a
 * vertical resize arrow while the pointer is over the element wired to these handlers.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace DorsaTia.Views;

public partial class SmartFolderDatabaseView : UserControl {
    public SmartFolderDatabaseView() {
        InitializeComponent();
    }

    void OnDataGridKeyUp(object sender, KeyEventArgs e) {
    }

    void OnMouseEnter(object sender, MouseEventArgs e) {
        Mouse.OverrideCursor = Cursors.SizeNS;
    }

    void OnMouseLeave(object sender, MouseEventArgs e) {
        Mouse.OverrideCursor = Cursors.Arrow;
    }
}
