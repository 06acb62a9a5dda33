/*
 * Reads the Enabled and Preset settings at startup and turns the preset into the two rates that
 * SkillEitr reads through static properties. Only then does it resolve game fields and apply every
 * Harmony patch in the assembly. A preset change raised through the config system re-applies the
 * rates at once, while Enabled stays fixed for the session. Any exception, at startup or inside a
 * patch, goes to Fail, which turns Enabled off so both the patches and IsLocal stop adding
 * bonuses.
 */
using System;
using System.Threading;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace ArcaneAttunement
{
    [BepInPlugin(Guid, Name, Version)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "sybevia.arcaneattunement";
        public const string Name = "Arcane Attunement";
        public const string Version = "1.0.3";

        private static ManualLogSource Log;

        /// <summary>
        /// Set from config in Awake; after that only Fail writes it, and only ever to false.
        /// </summary>
        internal static bool Enabled { get; private set; }
        internal static float EitrPerLevel { get; private set; }
        internal static float RegenPercentPer5Levels { get; private set; }

        /// <summary>
        /// Set to 1 once an error has been logged; Interlocked.Exchange keeps two failing threads
        /// from both logging.
        /// </summary>
        private static int _failureLogged;

        // Last invalid preset string that was warned about, so each distinct one warns once.
        private static string _warnedPreset;

        private void Awake()
        {
            Log = Logger;

            var enabled = Config.Bind("General", "Enabled", true,
                "Apply the skill Eitr bonus. Read when the game starts. Changing this requires a restart.");

            var preset = Config.Bind("General", "Preset", "Balanced",
                "Accepted values: Attuned, Balanced, PowerOverwhelming.\n" +
                "Case does not matter, and surrounding whitespace is ignored.\n" +
                "Attuned: 0.5 Eitr per skill level, +1.5% Eitr regen per 5 levels.\n" +
                "Balanced: 1.0 Eitr per skill level, +2% Eitr regen per 5 levels.\n" +
                "PowerOverwhelming: 1.5 Eitr per skill level, +5% Eitr regen per 5 levels.\n" +
                "A config manager applies this immediately. A hand edit of the file applies the next time the game starts.");

            Enabled = enabled.Value;
            // Rates are applied before the enable check, so they hold real values even when the
            // mod is disabled.
            var resolved = ApplyPreset(preset.Value);

            preset.SettingChanged += (sender, args) =>
            {
                Preset presetKind;
                // This parse only decides whether to log. ApplyPreset parses again, warns about
                // bad text and falls back to Balanced.
                var valid = AttunementMath.TryParsePreset(preset.Value, out presetKind);
                ApplyPreset(preset.Value);

                if (valid && Log != null)
                {
                    Log.LogInfo("Preset is now " + AttunementMath.ToConfigString(presetKind) +
                        ": " + EitrPerLevel.ToString("0.0") + " Eitr/level, +" +
                        RegenPercentPer5Levels.ToString("0.0") + "% Eitr regen per 5 levels.");
                }
            };

            // Returning here leaves GameAccess uninitialised and applies no patch for this
            // session.
            if (!Enabled)
            {
                Logger.LogInfo("Arcane Attunement is disabled in config.");
                return;
            }

            try
            {
                // Init runs before PatchAll, so a missing game field throws before any patch is
                // live.
                GameAccess.Init();
                new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
                Logger.LogInfo(Name + " " + Version + " (" +
                    AttunementMath.ToConfigString(resolved) + "): " +
                    EitrPerLevel.ToString("0.0") + " Eitr/level, +" +
                    RegenPercentPer5Levels.ToString("0.0") + "% Eitr regen per 5 levels.");
            }
            catch (Exception exception)
            {
                Fail(exception);
            }
        }

        private static Preset ApplyPreset(string text)
        {
            Preset preset;

            // An unrecognised preset warns once per distinct string and uses Balanced.
            if (!AttunementMath.TryParsePreset(text, out preset))
            {
                var candidate = text ?? string.Empty;
                // Ordinal comparison with the last warned string: setting 'foo' twice warns once,
                // but 'foo' then 'bar' warns twice. A valid preset clears it, so a later bad value
                // warns again.
                if (!string.Equals(candidate, _warnedPreset, StringComparison.Ordinal))
                {
                    _warnedPreset = candidate;
                    if (Log != null)
                    {
                        Log.LogWarning("Preset '" + candidate + "' is not valid. Use Attuned, " +
                            "Balanced, or PowerOverwhelming. Balanced is used.");
                    }
                }

                preset = Preset.Balanced;
            }
            else
            {
                _warnedPreset = null;
            }

            var rates = AttunementMath.RatesFor(preset);
            EitrPerLevel = rates.EitrPerLevel;
            RegenPercentPer5Levels = rates.RegenPercentPer5Levels;
            return preset;
        }

        internal static bool IsLocal(Player player)
        {
            // Enabled is checked again here, so both patches stop adding bonuses as soon as Fail
            // has run.
            return Enabled && player != null && player == GameAccess.LocalPlayer();
        }

        internal static void Fail(Exception exception)
        {
            // One logged failure ends the mod for the session. Players still load and
            // update; they only lose the Eitr bonus.
            Enabled = false;

            if (Interlocked.Exchange(ref _failureLogged, 1) != 0)
            {
                return;
            }

            var message = "Arcane Attunement disabled itself after an error. " +
                "Player loading and updates are left to run without the bonus.\n" + exception;

            if (Log != null)
            {
                Log.LogError(message);
            }
        }
    }
}
