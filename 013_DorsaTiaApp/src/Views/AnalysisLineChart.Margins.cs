namespace DorsaTia.App.Views;

public partial class AnalysisLineChart
{
    // Room left of the plot for the y tick labels (right-aligned to x = 52) and below it for the
    // x tick labels (bottom + 5) and the x axis title (at the bottom edge).
    private const double MarginLeft = 58;
    private const double MarginBottom = 40;
}
