/*
 * Holds the values an export profile edit yields: name, provider and culture.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.Core.Export;

namespace DorsaTia.App.Views;

public sealed record ExportProfileEditResult(string Name, ExportRouteProviderType Provider, string Culture);
