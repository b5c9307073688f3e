namespace DorsaTia.App.Views;

public partial class CreateSubDirectoryDialog
{
    /// <summary>Builds the dialog with the parent directory shown read-only.</summary>
    public CreateSubDirectoryDialog(string parentDirectory)
    {
        InitializeComponent();
        ParentBox.Text = parentDirectory;
        // OK stays disabled until a name is typed.
        OkButton.IsEnabled = false;
        NameBox.PropertyChanged += OnNameBoxPropertyChanged;
        Loaded += FocusNameBoxOnLoaded;
    }
}
