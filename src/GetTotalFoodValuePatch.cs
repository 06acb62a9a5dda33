using System;
using HarmonyLib;

namespace ArcaneAttunement
{
    // Adds the skill-based bonus to the player's Eitr total on every call, without
    // remembering what it last added.
    [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
    internal static class GetTotalFoodValuePatch
    {
        /// <summary>
        /// Runs after other postfixes on this method, so the bonus lands on top of the total they
        /// leave.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(Player __instance, ref float eitr, Skills ___m_skills)
        {
            if (!Plugin.Enabled)
            {
                return;
            }

            // Exceptions are caught here so a failure turns the mod off instead of propagating
            // into the game's food total.
            try
            {
                if (!Plugin.IsLocal(__instance))
                {
                    return;
                }

                // Read the current skill levels each time; nothing stores a result.
                eitr += SkillEitr.MaxBonus(___m_skills);
            }
            catch (Exception exception)
            {
                Plugin.Fail(exception);
            }
        }
    }
}
