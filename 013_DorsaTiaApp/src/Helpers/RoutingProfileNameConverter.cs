using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Helpers
{
    /// <summary>
    /// Zeigt ein Routenprofil unter seinem Namen in der Sprache der Oberfläche
    /// (<see cref="RoutingProfileItemViewModel.ResolveDisplayName"/>); andere Werte als Text.
    /// </summary>
    public sealed class RoutingProfileNameConverter : IValueConverter
    {
        /// <summary>Einmalige Instanz für Vorlagen im Code und <c>{x:Static}</c>.</summary>
        public static readonly RoutingProfileNameConverter Instance = new();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
        {
            RoutingProfile profil => RoutingProfileItemViewModel.ResolveDisplayName(profil),
            RoutingProfileItemViewModel eintrag => eintrag.DisplayName,
            null => string.Empty,
            _ => value.ToString(),
        };

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            BindingOperations.DoNothing;
    }
}
