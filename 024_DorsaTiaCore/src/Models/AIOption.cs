/*
 * Defines one AI prompt template: its option type, an optional pause flag and the prompt text. Two
 * read-only strings list the number of each option type and the meaning of each placeholder, as
 * help text.
 */
using System;

namespace DorsaTia.Core.Models
{
    public class AIOption
    {
        /// <summary>
        /// Member order sets the integer values, 0 for IsStart up to 7 for IsSummary, which
        /// OptionTypes spells out by hand. Reordering or inserting members changes those numbers,
        /// so that listing would need to change with them.
        /// </summary>
        public enum AIOptionType
        {
            IsStart,
            IsEnd,
            IsVia,
            IsShaping,
            IsPOI,
            IsIntro,
            IsOutro,
            IsSummary
        }

        public AIOption.AIOptionType OptionType { get; set; }
        /// <summary>
        /// Nullable, so a template can leave the pause flag unset; null and false both mean no
        /// pause flag was given.
        /// </summary>
        public bool? HasPause { get; set; }
        public string Prompt { get; set; }

        public string OptionTypes { get { return "OptionTypes: " +
                    String.Format("0-{0} ", AIOption.AIOptionType.IsStart) +
                    String.Format("1-{0} ", AIOption.AIOptionType.IsEnd) +
                    String.Format("2-{0} ", AIOption.AIOptionType.IsVia) +
                    String.Format("3-{0} ", AIOption.AIOptionType.IsShaping) +
                    String.Format("4-{0} ", AIOption.AIOptionType.IsPOI) +
                    String.Format("5-{0} ", AIOption.AIOptionType.IsIntro) +
                    String.Format("6-{0} ", AIOption.AIOptionType.IsOutro) + 
                    String.Format("7-{0}",  AIOption.AIOptionType.IsSummary);
            } }

        /// <summary>
        /// The placeholder numbers listed here match the argument order of AIOptions.FormatPrompt,
        /// from {0} for the first address to {10} for the pause in minutes.
        /// </summary>
        public string Parameters { get { return "Parameters: " +
                    "{0}-Address 1 " +
                    "{1}-Address 2 " +
                    "{2}-Road-Name " +
                    "{3}-Perspective " +
                    "{4}-Language " +
                    "{5}-MaxTokens " +
                    "{6}-POI-Name " +
                    "{7}-POI-Description " +
                    "{8}-Stop-Index " +
                    "{9}-Distance from start " +
                    "{10}-Pause/Minutes"; }
        }
    }
}
