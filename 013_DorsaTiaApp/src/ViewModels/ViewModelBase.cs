using CommunityToolkit.Mvvm.ComponentModel;

namespace DorsaTia.App.ViewModels;

/// <summary>Basis aller ViewModels; haelt INotifyPropertyChanged fest.</summary>
public abstract class ViewModelBase : ObservableObject;
