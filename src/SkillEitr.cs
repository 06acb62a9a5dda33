/*
 * Reads the Elemental Magic and Blood Magic levels from a Skills object and passes them to
 * AttunementMath with the rates Plugin currently holds. The rates are read on every call, so a
 * preset change takes effect on the next call.
 */
namespace ArcaneAttunement
{
    internal static class SkillEitr
    {
        // Null skills, a missing dictionary, or a missing SkillType entry all read as 0.
        internal static float Level(Skills skills, Skills.SkillType skillType)
        {
            if (skills == null)
            {
                return 0f;
            }

            var data = GameAccess.SkillData(skills);
            if (data == null)
            {
                return 0f;
            }

            Skills.Skill skill;
            // A null entry is treated the same as an absent one.
            if (!data.TryGetValue(skillType, out skill) || skill == null)
            {
                return 0f;
            }

            return GameAccess.SkillLevel(skill);
        }

        internal static float MaxBonus(Skills skills)
        {
            return AttunementMath.MaxEitrBonus(
                Level(skills, Skills.SkillType.ElementalMagic),
                Level(skills, Skills.SkillType.BloodMagic),
                Plugin.EitrPerLevel);
        }

        /// <summary>
        /// Returns a fraction such as 0.14, not a percent.
        /// </summary>
        internal static float RegenBonus(Skills skills)
        {
            return AttunementMath.RegenFraction(
                Level(skills, Skills.SkillType.ElementalMagic),
                Level(skills, Skills.SkillType.BloodMagic),
                Plugin.RegenPercentPer5Levels);
        }
    }
}
