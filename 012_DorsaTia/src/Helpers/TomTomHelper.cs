/*
 * Opens a route in a modal browser at the plan URL that TomTomPlanUrlBuilder builds for the
 * current UI culture.
 */
using System;
using System.Diagnostics;
using DorsaTia.DataModel;
using DorsaTia.Models;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    public class TomTomHelper
    {
        public static void ExportRouteToTomTomPlan(RouteViewModel routeViewModel)
        {
            try
            {
                TomTomPlanUrlBuilder builder = new TomTomPlanUrlBuilder(routeViewModel, UiCulture.GetTomTomCulture());
                Uri uri = builder.Uri;
                // A null Uri from the builder means nothing is shown; failures are only traced.
                if (uri != null)
                {
                    ModalBrowserView2.NavigateTo(uri.OriginalString, false, false, false, null);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"TomTomHelper.ExportRouteToTomTomPlanfailed: {ex}", "Error");
            }
        }
    }
}
