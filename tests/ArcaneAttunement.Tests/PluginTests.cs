/*
 * Runs the plug-in end to end. Each test points the loader's config folder at a fresh temporary
 * directory and captures console output, which carries the plug-in's log lines. It then adds a
 * Plugin component to start it. Players are built with fixed Elemental and Blood magic levels, and
 * their Eitr and regen multiplier are read through the game methods the plug-in patches. Dispose
 * removes every patch under the plug-in's id, restores the console and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Xunit;

// Plugin keeps static state and each Awake patches the game again, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArcaneAttunement.Tests
{
    /// <summary>
    /// Starts the plug-in as the loader does and calls the patched game methods as the game does.
    /// Every player eats the same food, worth 40 Eitr.
    /// </summary>
    public sealed class PluginTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own random folder and
        /// config file.
        /// </summary>
        private readonly string _configFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly StringWriter _log = new StringWriter();
        /// <summary>
        /// Kept before the redirect so Dispose can put it back.
        /// </summary>
        private readonly TextWriter _console = Console.Out;

        public PluginTests()
        {
            // Set before any Start, because the plug-in binds its config file under this folder
            // when it starts.
            Paths.ConfigPath = _configFolder;
            Console.SetOut(_log);
        }

        public void Dispose()
        {
            // Unpatching by owner id removes the patches of every Start in the test, including
            // repeated ones.
            new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
            Console.SetOut(_console);
            Directory.Delete(_configFolder, true);
        }

        private string ConfigPath => Path.Combine(_configFolder, Plugin.Guid + ".cfg");

        [Fact]
        public void Start_WritesDefaultsPatchesAndLogsRates()
        {
            Start();
            var config = File.ReadAllText(ConfigPath);

            Assert.Contains("Enabled = true", config);
            Assert.Contains("Preset = Balanced", config);
            Assert.True(Harmony.HasAnyPatches(Plugin.Guid));
            // Balanced means 1.0 Eitr per level and 2% regen per 5 levels.
            Assert.Equal(1, LogLines("Arcane Attunement 1.0.3 (Balanced): 1.0 Eitr/level, +2.0% Eitr regen per 5 levels."));
        }

        [Fact]
        public void MaxEitr_LocalPlayerGetsSkillBonus_OtherPlayerDoesNot()
        {
            Start();
            var local = LocalPlayer(20f, 10f);

            // 40 from food plus (20 + 10) levels × 1.0 gives 70, while a player who is not local
            // keeps the plain 40.
            Assert.Equal(70f, Eitr(local));
            Assert.Equal(40f, Eitr(NewPlayer(20f, 10f)));
        }

        [Fact]
        public void Regen_AddsWholeStepsToMultiplier_ForLocalPlayerOnly()
        {
            Start();
            // Elemental 20 gives 4 steps and Blood 10 gives 2, so 6 × 2% adds 0.12.
            var local = LocalPlayer(20f, 10f);

            // Added, not multiplied: 0.5 becomes 0.62, not 0.56.
            Assert.Equal(0.62f, Multiplier(local, 0.5f), 4);
            Assert.Equal(0.5f, Multiplier(NewPlayer(20f, 10f), 0.5f), 4);
        }

        /// <summary>
        /// Attuned gives 40 + 30 × 0.5 = 55 and 1 + 6 × 1.5% = 1.09. PowerOverwhelming gives 30 ×
        /// 1.5 and 6 × 5%. The unknown Overpowered falls back to Balanced with one warning.
        /// </summary>
        [Theory]
        [InlineData(" attuned ", 55f, 1.09f, 0)]
        [InlineData("POWEROVERWHELMING", 85f, 1.30f, 0)]
        [InlineData("Overpowered", 70f, 1.12f, 1)]
        public void PresetInConfigFile_IsReadAtStart(string preset, float eitr, float multiplier, int warnings)
        {
            // The file is written before the component is added, so the plug-in reads it instead
            // of writing defaults.
            Start("[General]\nPreset = " + preset + "\n");
            var local = LocalPlayer(20f, 10f);

            Assert.Equal(eitr, Eitr(local));
            Assert.Equal(multiplier, Multiplier(local, 1f), 4);
            Assert.Equal(warnings, LogLines("is not valid"));
        }

        [Fact]
        public void LivePresetChange_AppliesOnNextCall_WarnsOncePerDistinctInvalidValue()
        {
            // Binding the same section and key returns the entry the plug-in already holds, so
            // setting Value here is a live change.
            var preset = Start().Config.Bind("General", "Preset", "Balanced");
            var local = LocalPlayer(20f, 10f);

            preset.Value = "PowerOverwhelming";
            Assert.Equal(85f, Eitr(local));
            Assert.Equal(1, LogLines("Preset is now PowerOverwhelming: 1.5 Eitr/level, +5.0% Eitr regen per 5 levels."));

            preset.Value = "Chaos";
            // Setting the same invalid value twice warns once, and the rates fall back to
            // Balanced's 70.
            preset.Value = "Chaos";
            Assert.Equal(70f, Eitr(local));
            Assert.Equal(1, LogLines("Preset 'Chaos' is not valid."));
            // An invalid value logs no "Preset is now" line, so only the PowerOverwhelming one is
            // counted.
            Assert.Equal(1, LogLines("Preset is now"));

            preset.Value = " attuned ";
            // A valid preset in between clears the remembered invalid value, so Chaos warns again.
            preset.Value = "Chaos";
            Assert.Equal(2, LogLines("Preset 'Chaos' is not valid."));
            // The invalid text stays saved in the file; only the rates in use fall back.
            Assert.Contains("Preset = Chaos", File.ReadAllText(ConfigPath));
        }

        [Fact]
        public void DisabledInConfig_PatchesNothing()
        {
            Start("[General]\nEnabled = false\n");

            Assert.Equal(1, LogLines("Arcane Attunement is disabled in config."));
            Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
            // With no patches, the local player gets only the food's 40.
            Assert.Equal(40f, Eitr(LocalPlayer(20f, 10f)));
        }

        [Fact]
        public void ExceptionInPatch_TurnsBonusOffForTheRun_LogsOneError()
        {
            Start();
            var local = LocalPlayer(20f, 10f);
            // GameAccess is found by name through reflection. A prefix that throws on SkillData
            // makes the plug-in's patched calls fail.
            var gameAccess = typeof(Plugin).Assembly.GetType("ArcaneAttunement.GameAccess");
            var breaker = new Harmony("tests.breaker");
            breaker.Patch(AccessTools.Method(gameAccess, "SkillData"),
                prefix: new HarmonyMethod(typeof(PluginTests), nameof(Throw)));

            try
            {
                // After the failure the game's own values come back: Eitr 40 and an unchanged
                // multiplier.
                Assert.Equal(40f, Eitr(local));
                Assert.Equal(1f, Multiplier(local, 1f));

                // A new start turns the bonus on again; its failure is not logged a second time.
                Start();
                Assert.Equal(40f, Eitr(local));
            }
            finally
            {
                breaker.UnpatchAll("tests.breaker");
            }

            // Still 40 with the breaker gone, because the failure after the second Start turned
            // the bonus off again.
            Assert.Equal(40f, Eitr(local));
            // Two failures produce one error line in all.
            Assert.Equal(1, LogLines("[Error"));
        }

        [Fact]
        public void MissingSkillEntry_ReadsAsZero()
        {
            Start();
            // Only Elemental is set and no food is eaten, so Eitr is 20 × 1.0 and the missing
            // Blood entry counts as level 0.
            var local = new GameObject().AddComponent<Player>();
            local.SetLocalPlayer();
            local.GetSkills().SetSkillLevel(Skills.SkillType.ElementalMagic, 20f);

            Assert.Equal(20f, Eitr(local));
            Assert.Equal(1.08f, Multiplier(local, 1f), 4);
        }

        private static void Throw()
        {
            throw new InvalidOperationException("A game field changed.");
        }

        private Plugin Start(string configText = null)
        {
            if (configText != null)
            {
                Directory.CreateDirectory(_configFolder);
                File.WriteAllText(ConfigPath, configText);
            }

            // Adding the component runs the plug-in's start-up as the loader would, and every call
            // makes a new Plugin that patches again.
            return new GameObject().AddComponent<Plugin>();
        }

        private int LogLines(string text)
        {
            // Counts lines, not occurrences, so a line holding the text twice counts once.
            return _log.ToString().Split('\n').Count(line => line.Contains(text));
        }

        private static Player LocalPlayer(float elemental, float blood)
        {
            var player = NewPlayer(elemental, blood);
            player.SetLocalPlayer();
            return player;
        }

        private static Player NewPlayer(float elemental, float blood)
        {
            var player = new GameObject().AddComponent<Player>();
            player.GetSkills().SetSkillLevel(Skills.SkillType.ElementalMagic, elemental);
            player.GetSkills().SetSkillLevel(Skills.SkillType.BloodMagic, blood);
            player.EatFood(new Player.Food { m_eitr = 40f });
            return player;
        }

        private static float Eitr(Player player)
        {
            // The first two totals are discarded and only Eitr is read.
            player.GetTotalFoodValue(out _, out _, out var eitr);
            return eitr;
        }

        private static float Multiplier(Player player, float multiplier)
        {
            // Passed by ref, so the patch changes the value in place before it is returned.
            player.GetSEMan().ModifyEitrRegen(ref multiplier);
            return multiplier;
        }
    }
}
