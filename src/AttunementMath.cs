/*
 * Turns a chosen preset into two rates and applies them to an elemental and a blood level, giving
 * a flat Eitr bonus and a regen fraction. Preset text is also parsed and printed here, so config,
 * rate lookup and log lines share the same three names. Nothing keeps state; every value arrives
 * as an argument.
 */
using System;

namespace ArcaneAttunement
{
    public enum Preset
    {
        Attuned = 0,
        Balanced = 1,
        PowerOverwhelming = 2
    }

    /// <summary>
    /// The regen rate is a percent, not a fraction, so 2 means 2%.
    /// </summary>
    public readonly struct PresetRates
    {
        public PresetRates(float eitrPerLevel, float regenPercentPer5Levels)
        {
            EitrPerLevel = eitrPerLevel;
            RegenPercentPer5Levels = regenPercentPer5Levels;
        }

        public float EitrPerLevel { get; }
        public float RegenPercentPer5Levels { get; }
    }

    public static class AttunementMath
    {
        // Both rates come from the single selected preset.
        public static PresetRates RatesFor(Preset preset)
        {
            switch (preset)
            {
                case Preset.Attuned:
                    return new PresetRates(0.5f, 1.5f);
                case Preset.Balanced:
                    return new PresetRates(1f, 2f);
                case Preset.PowerOverwhelming:
                    return new PresetRates(1.5f, 5f);
                default:
                    // Keep this formula pure and fail closed. Launch parsing applies the
                    // Balanced fallback before a value reaches this method.
                    throw new ArgumentOutOfRangeException(nameof(preset), preset, "Unknown preset.");
            }
        }

        /// <summary>
        /// Both levels share one rate and are summed first: for example, elemental 40 and blood 20
        /// at Balanced (1.0) give 60 extra Eitr. Fractional levels pass straight through.
        /// </summary>
        public static float MaxEitrBonus(float elementalLevel, float bloodLevel, float eitrPerLevel)
        {
            return (elementalLevel + bloodLevel) * eitrPerLevel;
        }

        /// <summary>
        /// Each skill is floored on its own before adding, so levels 23 and 17 give 4 + 3 = 7
        /// steps. Flooring their sum of 40 would give 8.
        /// </summary>
        public static int RegenSteps(float elementalLevel, float bloodLevel)
        {
            return StepsPerFive(elementalLevel) + StepsPerFive(bloodLevel);
        }

        /// <summary>
        /// Converts the percent into a fraction: 7 steps at Balanced's 2% give 7 × 0.02 = 0.14.
        /// </summary>
        public static float RegenFraction(float elementalLevel, float bloodLevel, float regenPercentPer5Levels)
        {
            return RegenSteps(elementalLevel, bloodLevel) * (regenPercentPer5Levels / 100f);
        }

        /// <summary>
        /// Returns the enum name, the same spelling TryParsePreset accepts. An undefined cast value
        /// throws instead of printing a number.
        /// </summary>
        public static string ToConfigString(Preset preset)
        {
            switch (preset)
            {
                case Preset.Attuned:
                case Preset.Balanced:
                case Preset.PowerOverwhelming:
                    return preset.ToString();
                default:
                    throw new ArgumentOutOfRangeException(nameof(preset), preset, "Unknown preset.");
            }
        }

        // Accepted values are "Attuned", "Balanced", and "PowerOverwhelming": case does
        // not matter, and surrounding whitespace is ignored.
        public static bool TryParsePreset(string text, out Preset preset)
        {
            // The out value must be assigned on every path; on failure it carries no meaning, and
            // callers pick their own fallback.
            preset = Preset.Attuned;

            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            var value = text.Trim();
            if (value.Equals("Attuned", StringComparison.OrdinalIgnoreCase))
            {
                preset = Preset.Attuned;
                return true;
            }

            if (value.Equals("Balanced", StringComparison.OrdinalIgnoreCase))
            {
                preset = Preset.Balanced;
                return true;
            }

            if (value.Equals("PowerOverwhelming", StringComparison.OrdinalIgnoreCase))
            {
                preset = Preset.PowerOverwhelming;
                return true;
            }

            return false;
        }

        private static int StepsPerFive(float level)
        {
            // Skill levels can carry a fractional remainder, so whole five-level steps.
            return (int)Math.Floor(level / 5.0);
        }
    }
}
