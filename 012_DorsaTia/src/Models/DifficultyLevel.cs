/*
 * Holds one localized display string per difficulty value in a dictionary that is built on first
 * access through Items and then reused. The GetDisplayText overloads read that shared instance.
 * CalculateDifficulty grades a route by testing its hours, distance, curves, curviness and
 * elevation figures against a fixed cascade of thresholds, and the first matching rule decides the
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class DifficultyLevel : Dictionary<DifficultyEnum, string>
    {
        private static DifficultyLevel items;
        /// <summary>
        /// Builds the dictionary on the first read; every later read returns that same instance.
        /// </summary>
        public static DifficultyLevel Items
        {
            get
            {
                if (items == null)
                {
                    items = new DifficultyLevel();
                }

                return items;
            }
        }

        /// <summary>
        /// Private, so Items holds the only instance. The resource strings are copied in here once
        /// and are not re-read later.
        /// </summary>
        private DifficultyLevel()
        {
            this.Add(DifficultyEnum.Unknown, Resources.Text_Unknown);
            this.Add(DifficultyEnum.Beginner, Resources.Text_Beginner);
            this.Add(DifficultyEnum.Easy, Resources.Text_Easy);
            this.Add(DifficultyEnum.Medium, Resources.Text_Medium);
            this.Add(DifficultyEnum.Advanced, Resources.Text_Advanced);
            this.Add(DifficultyEnum.Pro, Resources.Text_Pro);
        }
        public static string GetDisplayText(DifficultyEnum difficultyEnum)
        {
            // Linear search. First throws InvalidOperationException for any value that the
            // constructor did not add.
            return DifficultyLevel.Items.First(d => d.Key == difficultyEnum).Value;
        }

        /// <summary>
        /// Only the pair's Key is used; its Value is ignored and the stored text is returned.
        /// </summary>
        public static string GetDisplayText(KeyValuePair<DifficultyEnum, string> difficulty)
        {
            return DifficultyLevel.Items.First(d => d.Key == difficulty.Key).Value;
        }

        public static DifficultyEnum CalculateDifficulty(
            double totalHours, 
            double totalDistance, 
            double curves, 
            double curviness, 
            double elevationMax, 
            double elevationSum)
        {
            // A short trip, under 3 hours or under 10 distance, with elevationSum under 1000 is
            // Beginner regardless of its curves or curviness.
            if ((totalHours < 3 || totalDistance < 10) && elevationSum < 1000)
            {
                return Items.First(d => d.Key == DifficultyEnum.Beginner).Key;
            }

            // Here hours under 2 already satisfy the first rule's hours test, so this rule only
            // decides trips that failed the first rule through an elevationSum of at least 1000.
            if (totalHours < 2 &&
                totalDistance < 100 &&
                curves < 200 &&
                curviness < 3 &&
                elevationMax < 500)
            {
                return Items.First(d => d.Key == DifficultyEnum.Beginner).Key;
            }

            if (totalHours < 3 &&
                totalDistance < 150 &&
                curves < 300 &&
                curviness < 4 &&
                elevationMax < 900)
            {
                return Items.First(d => d.Key == DifficultyEnum.Easy).Key;
            }

            if (totalHours < 4 &&
                totalDistance < 200 &&
                curves < 1000 &&
                curviness < 10 &&
                elevationMax < 1200)
            {
                return Items.First(d => d.Key == DifficultyEnum.Medium).Key;
            }

            // Catches trips that passed every limit of the Medium rule above except curviness. For
            // example, 1.5 hours, 80 distance, 400 curves, curviness 15 and elevationMax 1000 fail
            // the curviness-under-10 test above and land here as Medium.
            if (totalHours < 2 &&
                totalDistance < 100 &&
                curves < 500 &&
                curviness < 30 &&
                elevationMax < 1200)
            {
                return Items.First(d => d.Key == DifficultyEnum.Medium).Key;
            }

            if (totalHours < 4 &&
                totalDistance < 200 &&
                curves < 1000 &&
                curviness < 30 &&
                elevationMax < 1500)
            {
                return Items.First(d => d.Key == DifficultyEnum.Advanced).Key;
            }

            if (totalHours < 8 &&
                totalDistance < 400 &&
                curves < 3000 &&
                curviness < 20 &&
                elevationMax < 1700)
            {
                return Items.First(d => d.Key == DifficultyEnum.Advanced).Key;
            }

            // Any single condition is enough, so every input that got this far with curviness
            // under 30 or elevationMax under 2000 returns Pro.
            if (totalHours > 12 ||
                totalDistance > 600 ||
                curves > 4000 ||
                curviness < 30 ||
                elevationMax < 2000 ||
                elevationSum > 10000)
            {
                return Items.First(d => d.Key == DifficultyEnum.Pro).Key;
            }

            if (totalHours > 12 ||
                totalDistance > 600 ||
                curves > 5000 ||
                curviness > 30 ||
                elevationMax > 2000 ||
                elevationSum > 10000)
            {
                return Items.First(d => d.Key == DifficultyEnum.Pro).Key;
            }

            // With finite inputs, reaching this line needs curviness of exactly 30 and
            // elevationMax of exactly 2000, because the two rules above catch every other value.
            return DifficultyEnum.Unknown;
        }
    }
}
