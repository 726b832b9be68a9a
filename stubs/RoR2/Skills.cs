// Stand-in for the game's skill definitions (RoR2.Skills.SkillDef, SkillFamily): plain data
// objects naming a skill and the variants a loadout slot offers.
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : Object
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite icon;
    }

    public class SkillFamily : Object
    {
        public struct Variant
        {
            public SkillDef skillDef;
        }

        public Variant[] variants;
    }
}
