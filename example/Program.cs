// Plays the host: the loader and the engine start the plug-in, then the game asks for each
// player's Eitr total and regen multiplier, and a config manager may change the preset.
using System;
using System.Globalization;
using ArcaneAttunement;
using UnityEngine;

if (args.Length < 2)
{
    Console.WriteLine("Usage: dotnet run --project example -- <Elemental Magic level> <Blood Magic level> [preset]");
    return 1;
}

var elementalLevel = float.Parse(args[0], CultureInfo.InvariantCulture);
var bloodLevel = float.Parse(args[1], CultureInfo.InvariantCulture);
var plugin = new GameObject().AddComponent<Plugin>();

var local = NewPlayer();
local.SetLocalPlayer();
var other = NewPlayer();
PrintAll();

if (args.Length > 2)
{
    plugin.Config.Bind("General", "Preset", "Balanced").Value = args[2];
    PrintAll();
}

return 0;

Player NewPlayer()
{
    var player = new GameObject().AddComponent<Player>();
    player.GetSkills().SetSkillLevel(Skills.SkillType.ElementalMagic, elementalLevel);
    player.GetSkills().SetSkillLevel(Skills.SkillType.BloodMagic, bloodLevel);
    player.EatFood(new Player.Food { m_health = 10f, m_stamina = 10f, m_eitr = 40f });
    return player;
}

void PrintAll()
{
    Print("local player", local);
    Print("other player", other);
}

void Print(string name, Player player)
{
    player.GetTotalFoodValue(out _, out _, out var eitr);
    var multiplier = 1f;
    player.GetSEMan().ModifyEitrRegen(ref multiplier);
    Console.WriteLine(name + ": eitr " + eitr.ToString("0.0", CultureInfo.InvariantCulture) +
        ", regen multiplier " + multiplier.ToString("0.00", CultureInfo.InvariantCulture));
}
