/*
 * Reports progress of a route calculation in one of three forms: a count of the current
 * calculation against the total, a status alone, or a status with the exception that ended it.
 */
using System;
using DorsaTia.Routing;
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class CalculateRouteProgressMessage
    {
        #region Public Constructors

        public CalculateRouteProgressMessage(RouteViewModel route, int currentCalculation, int totalCalculations, CalculateRouteStatus status)
        {
            Route = route;
            CurrentCalculation = currentCalculation;
            TotalCalculations = totalCalculations;
            Status = status;
        }

        /// <summary>
        /// Error form; both counters stay zero.
        /// </summary>
        public CalculateRouteProgressMessage(RouteViewModel route, CalculateRouteStatus status, Exception exception)
        {
            Route = route;
            Status = status;
            Exception = exception;
        }

        /// <summary>
        /// Status-only form; the counters stay zero and Exception stays null.
        /// </summary>
        public CalculateRouteProgressMessage(RouteViewModel route, CalculateRouteStatus status)
        {
            Route = route;
            Status = status;
        }

        #endregion Public Constructors

        #region Public Properties

        public RouteViewModel Route { get; }

        /// <summary>
        /// Zero unless the counting constructor was used, so a zero here can also mean no count was
        /// given.
        /// </summary>
        public int CurrentCalculation { get; }

        public int TotalCalculations { get; }

        public CalculateRouteStatus Status { get; }
        public Exception Exception { get; }

        #endregion Public Properties
    }
}
