// Stand-in for the game: not the game, only the characters, skills, food and status effects that
// the plug-in reads and patches, with the members a host needs to set them up.
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    private readonly SEMan m_seman;

    public Character()
    {
        m_seman = new SEMan(this);
    }

    public SEMan GetSEMan()
    {
        return m_seman;
    }
}

public class Player : Character
{
    private static Player m_localPlayer;

    private readonly Skills m_skills = new Skills();
    private readonly List<Food> m_foods = new List<Food>();
    private readonly float m_baseHP = 25f;
    private readonly float m_baseStamina = 50f;

    public void SetLocalPlayer()
    {
        m_localPlayer = this;
    }

    public Skills GetSkills()
    {
        return m_skills;
    }

    public void EatFood(Food food)
    {
        m_foods.Add(food);
    }

    // The maximum health, stamina and Eitr: the base values plus what every eaten food gives.
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
        foreach (var food in m_foods)
        {
            hp += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
    }

    public class Food
    {
        public float m_health;
        public float m_stamina;
        public float m_eitr;
    }
}

public class Skills
{
    public enum SkillType
    {
        ElementalMagic,
        BloodMagic
    }

    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public void SetSkillLevel(SkillType skillType, float level)
    {
        Skill skill;
        if (!m_skillData.TryGetValue(skillType, out skill))
        {
            skill = new Skill();
            m_skillData[skillType] = skill;
        }

        skill.m_level = level;
    }

    public class Skill
    {
        internal float m_level;
    }
}

// The status effects of one character.
public class SEMan
{
    private readonly Character m_character;

    public SEMan(Character character)
    {
        m_character = character;
    }

    // Each active status effect scales the multiplier; a character here has none, so it stays.
    public void ModifyEitrRegen(ref float eitrMultiplier)
    {
    }
}
