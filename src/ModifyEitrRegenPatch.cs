using System;
using HarmonyLib;

namespace ArcaneAttunement
{
    // Add the whole-step fraction to the multiplier; do not multiply a multiplier again.
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyEitrRegen))]
    internal static class ModifyEitrRegenPatch
    {
        private static void Postfix(ref float eitrMultiplier, Character ___m_character)
        {
            if (!Plugin.Enabled)
            {
                return;
            }

            try
            {
                // Only the local player gets the bonus.
                if (!(___m_character is Player player) || !Plugin.IsLocal(player))
                {
                    return;
                }

                // Additive: with 3 steps at 2%, a multiplier of 1.0 becomes 1.06, and a multiplier
                // of 0.5 becomes 0.56.
                eitrMultiplier += SkillEitr.RegenBonus(GameAccess.SkillsOf(player));
            }
            catch (Exception exception)
            {
                Plugin.Fail(exception);
            }
        }
    }
}
