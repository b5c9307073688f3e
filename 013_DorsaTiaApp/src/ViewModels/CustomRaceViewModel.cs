/*
 * Two immutable records pair a heading angle or a kilometre distance with its display text.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorsaTia.App.ViewModels;

public record HeadingOption(int Angle, string Name);
public record DistanceOption(int Km, string Display);
