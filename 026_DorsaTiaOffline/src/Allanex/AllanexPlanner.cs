using System.Collections.Generic;
using DorsaTia.Core.Models;

namespace DorsaTia.Offline.Allanex
{
    /// <summary>
    /// Настройки планирования Allanex: коридор вдоль маршрута, бюджет крюка и число точек прохода.
    /// </summary>
    public sealed class AllanexPlannerOptions
    {
        /// <summary>Насколько curvy-дорога может уходить от маршрута (в одну сторону), километры.</summary>
        public double CorridorKm { get; set; } = 15.0;

        /// <summary>
        /// Бюджет крюка как доля длины маршрута.
        /// </summary>
        public double DetourBudgetFraction { get; set; } = DefaultDetourBudgetFraction;

        /// <summary>Максимальное число через-точек, подмешиваемых до пользовательских.</summary>
        public int MaxThroughPoints { get; set; } = 8;

        /// <summary>
        /// Минимальный зазор между через-точками, километры.
        /// </summary>
        public double MinSpacingKm { get; set; } = 8.0;

        /// <summary>
        /// Кандидат ближе этого расстояния к маршруту считается уже пройденным, километры.
        /// </summary>
        public double AlreadyOnRouteKm { get; set; } = 0.5;

        /// <summary>
        /// Минимальная длина curvy-сегмента, чтобы из него брать промежуточную точку, километры.
        /// </summary>
        public double MinSegmentLengthKm { get; set; } = 2.0;

        /// <summary>Какие тиры дорог участвуют в подмешивании (М1/М2/М3).</summary>
        public CurvyTierSelection EnabledTiers { get; set; } = CurvyTierSelection.All;

        /// <summary>Доля бюджета крюка по умолчанию.</summary>
        public const double DefaultDetourBudgetFraction = 0.35;

        /// <summary>
        /// Доля длины curvy-сегмента, отрезаемая от каждого его конца,
        /// ограниченная снизу <see cref="PairInsetMinMeters"/> и сверху <see cref="PairInsetMaxMeters"/>.
        /// </summary>
        public const double PairInsetFraction = 0.1;

        /// <summary>Нижняя граница отрезаемого куска одного конца сегмента curvy-дороги.</summary>
        public const double PairInsetMinMeters = 150.0;

        /// <summary>Верхняя граница отрезаемого куска одного конца сегмента curvy-дороги.</summary>
        public const double PairInsetMaxMeters = 500.0;
    }

    /// <summary>Сегмент curvy-дороги, включённый в маршрут отдельной парой через-точек.</summary>
    public sealed class AllanexPlannedSegment
    {
        /// <summary>
        /// Along positions are in metres along the base route and are meant to mark where this pair
        /// of through-points sits in travel order.
        /// </summary>
        public AllanexPlannedSegment(GeoLocation entry, GeoLocation exit, double entryAlongMeters, double exitAlongMeters)
        {
            Entry = entry;
            Exit = exit;
            EntryAlongMeters = entryAlongMeters;
            ExitAlongMeters = exitAlongMeters;
        }

        public GeoLocation Entry { get; }

        public GeoLocation Exit { get; }

        /// <summary>
        /// Положения точек входа и выхода вдоль базового маршрута, в метрах.
        /// </summary>
        public double EntryAlongMeters { get; }

        /// <summary>
        /// The lotto planner places exit after entry by half a step, so the exit is never before
        /// the entry.
        /// </summary>
        public double ExitAlongMeters { get; }
    }

    /// <summary>
    /// Результат планирования: через-точки для вычисления маршрута и выбранные сегменты.
    /// </summary>
    public sealed class AllanexPlan
    {
        /// <summary>Через-точки в порядке прохождения.</summary>
        public IReadOnlyList<GeoLocation> ThroughPoints { get; set; } = new GeoLocation[0];

        /// <summary>Выбранные сегменты.</summary>
        public IReadOnlyList<AllanexPlannedSegment> Segments { get; set; } = new AllanexPlannedSegment[0];

        /// <summary>Число выбранных сегментов.</summary>
        public int SegmentsChosen { get; set; }

        /// <summary>Число кандидатов в коридоре.</summary>
        public int CandidatesInCorridor { get; set; }

        /// <summary>Потраченный на крюк путь, в метрах.</summary>
        public double DetourSpentMeters { get; set; }

        /// <summary>Пустой план.</summary>
        public static readonly AllanexPlan Empty = new AllanexPlan();
    }
}
