using System.Collections.ObjectModel;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Services.Database;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// View model for the Database window.
/// </summary>
public sealed class DatabaseViewModel : ViewModelBase
{
    private readonly Lazy<DatabaseAnalysisViewModel> _analysisViewModel;
    private readonly IDatabaseWindowHost _databaseWindowHost;

    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseViewModel"/> class.
    /// </summary>
    /// <param name="databaseWindowHost">Creates the database window services and view model.</param>
    public DatabaseViewModel(IDatabaseWindowHost databaseWindowHost)
    {
        _databaseWindowHost = databaseWindowHost;
        // The analysis view model is only created when first needed, so opening the window does
        // not build its services.
        _analysisViewModel = new Lazy<DatabaseAnalysisViewModel>(() => new DatabaseAnalysisViewModel(
            databaseWindowHost.AzureMapsService,
            databaseWindowHost.GeocodeCacheService,
            databaseWindowHost.LocationFavoritesService));
    }

    /// <summary>
    /// Gets the database analysis view model.
    /// </summary>
    public DatabaseAnalysisViewModel AnalysisViewModel => _analysisViewModel.Value;

    /// <summary>
    /// Gets the collection of sort orders.
    /// </summary>
    public List<DatabaseSortOrder> SortOrders { get; } =
    [
        new DatabaseSortOrder("Standard", hasVerbrauchSorting: false),
        new DatabaseSortOrder("Verbrauch", hasVerbrauchSorting: true, verbrauchIndex: 0),
        new DatabaseSortOrder("Verbrauch nach Ø20", hasVerbrauchSorting: true, verbrauchIndex: 1),
        new DatabaseSortOrder("Verbrauch nach Ø10", hasVerbrauchSorting: true, verbrauchIndex: 2),
        new DatabaseSortOrder("Lagerdatum gleich", hasVerbrauchSorting: false),
        new DatabaseSortOrder("Lagerdatum älter", hasVerbrauchSorting: false),
        new DatabaseSortOrder("Verwendungsdatum verstrichen", hasVerbrauchSorting: false),
        new DatabaseSortOrder("Letztes Vorkommen", hasVerbrauchSorting: false),
        new DatabaseSortOrder("alfabetisch", hasVerbrauchSorting: false),
        new DatabaseSortOrder("Zeitpunkt nach Zeitstempel", hasVerbrauchSorting: false)
    ];

    /// <summary>
    /// Gets or sets the current sort order.
    /// </summary>
    public DatabaseSortOrder SortOrder
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets the collection of favorite searches.
    /// </summary>
    public ObservableCollection<string> Favorites { get; } = [];

    /// <summary>
    /// Gets or sets the currently selected favorite.
    /// </summary>
    public string? SelectedFavorite
    {
        get;
        set
        {
            // Picking a favourite copies it into the search text; clearing the selection leaves
            // the current search text as it is.
            if (SetProperty(ref field, value) && value is not null)
            {
                SearchParameters = value;
            }
        }
    }

    /// <summary>
    /// Gets or sets the search parameters.
    /// </summary>
    public string? SearchParameters
    {
        get;
        set
        {
            if (SetProperty(ref field, value))
            {
                // Search text is cut to 30 characters after the change has been stored, so
                // listeners are told twice, first about the long value and then about the cut one.
                if (value?.Length > 30)
                {
                    field = field[..30];
                    OnPropertyChanged();
                }
            }
        }
    }

    /// <summary>
    /// Gets the start search command.
    /// </summary>
    public IRelayCommand? StartSearchCommand { get; }

    /// <summary>
    /// Gets the clear search command.
    /// </summary>
    public IRelayCommand ClearSearchCommand { get; }
}
