/*
 * Checks the arithmetic and preset-name parsing in AttunementMath on their own, without starting
 * the plug-in. Regen counts whole steps per skill, max Eitr uses the raw levels, preset names are
 * single words, and preset values outside the enum throw.
 */
using System;
using Xunit;

namespace ArcaneAttunement.Tests
{
    public sealed class AttunementMathTests
    {
        [Fact]
        public void Bonuses_FloorEachSkillForRegenOnly()
        {
            // Summed, 9.8 levels would make one step of 5, so 0 shows that each skill is floored
            // on its own.
            Assert.Equal(0, AttunementMath.RegenSteps(4.9f, 4.9f));
            // 12 gives 2 steps and 8 gives 1, whereas the summed 20 would give 4.
            Assert.Equal(3, AttunementMath.RegenSteps(12f, 8f));
            // 3 steps at 2% each, compared to 5 decimal places to absorb float error.
            Assert.Equal(0.06f, AttunementMath.RegenFraction(12f, 8f, 2f), 5);
            // Fractional levels are kept: 20.5 + 10.25 at rate 1.
            Assert.Equal(30.75f, AttunementMath.MaxEitrBonus(20.5f, 10.25f, 1f));
        }

        [Fact]
        public void PresetNames_ParseIgnoringCaseAndSpaces_AndRoundTrip()
        {
            Preset preset;
            Assert.True(AttunementMath.TryParsePreset(" powerOVERWHELMING ", out preset));
            Assert.Equal(Preset.PowerOverwhelming, preset);
            Assert.False(AttunementMath.TryParsePreset("", out preset));
            Assert.False(AttunementMath.TryParsePreset(null, out preset));
            // An inner space is not stripped, so the two-word form fails.
            Assert.False(AttunementMath.TryParsePreset("Power Overwhelming", out preset));

            foreach (Preset each in Enum.GetValues(typeof(Preset)))
            {
                Assert.True(AttunementMath.TryParsePreset(AttunementMath.ToConfigString(each), out preset));
                Assert.Equal(each, preset);
            }
        }

        [Fact]
        public void UnknownPresetValue_Throws()
        {
            // (Preset)3 is no defined preset, so both calls must throw rather than fall back.
            Assert.Throws<ArgumentOutOfRangeException>(() => AttunementMath.RatesFor((Preset)3));
            Assert.Throws<ArgumentOutOfRangeException>(() => AttunementMath.ToConfigString((Preset)3));
        }
    }
}
