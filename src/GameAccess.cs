/*
 * Wraps the game's non-public fields in Harmony field references that Init builds once. The
 * patches and SkillEitr then read the local player, a player's skills, the skill table and a
 * skill's level without reflecting on each call. Init must run before any accessor, because until
 * then each delegate is null and calling it throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace ArcaneAttunement
{
    internal static class GameAccess
    {
        private static AccessTools.FieldRef<Player> _localPlayer;
        private static AccessTools.FieldRef<Player, Skills> _skills;
        private static AccessTools.FieldRef<Skills, Dictionary<Skills.SkillType, Skills.Skill>> _skillData;
        private static AccessTools.FieldRef<Skills.Skill, float> _skillLevel;

        // One resolution path for every non-public member this mod touches. A field the
        // game no longer has throws here; Plugin.Awake catches that, and Fail leaves
        // patching off for the session instead of patching half a mod.
        internal static void Init()
        {
            // The static local-player field is looked up through RequireField, so a missing field
            // raises a MissingFieldException that names the type and the field.
            _localPlayer = AccessTools.StaticFieldRefAccess<Player>(
                RequireField(typeof(Player), "m_localPlayer"));

            _skills = AccessTools.FieldRefAccess<Player, Skills>("m_skills");

            _skillData = AccessTools.FieldRefAccess<Skills, Dictionary<Skills.SkillType, Skills.Skill>>("m_skillData");

            _skillLevel = AccessTools.FieldRefAccess<Skills.Skill, float>("m_level");
        }

        /// <summary>
        /// Reads the static field on every call, so it returns whatever player the field holds at
        /// that moment.
        /// </summary>
        internal static Player LocalPlayer()
        {
            return _localPlayer();
        }

        internal static Skills SkillsOf(Player player)
        {
            return _skills(player);
        }

        internal static Dictionary<Skills.SkillType, Skills.Skill> SkillData(Skills skills)
        {
            return _skillData(skills);
        }

        internal static float SkillLevel(Skills.Skill skill)
        {
            return _skillLevel(skill);
        }

        private static FieldInfo RequireField(Type type, string name)
        {
            var field = AccessTools.Field(type, name);
            if (field == null)
            {
                throw new MissingFieldException(type.FullName, name);
            }

            return field;
        }
    }
}
