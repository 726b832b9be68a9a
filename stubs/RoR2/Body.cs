// Stand-in for the game's character bodies (RoR2.CharacterBody, HealthComponent, SkillLocator,
// GenericSkill, DoppelgangerSkillOverride, VehicleSeat): position, health and the skill in each
// slot; no movement, no damage, no renderer.
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum HullClassification
    {
        Human,
        Golem,
    }

    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special,
    }

    public class VehicleSeat : MonoBehaviour
    {
    }

    public class CharacterBody : MonoBehaviour
    {
        public BodyIndex bodyIndex;
        public string subtitleNameToken;
        public Texture portraitIcon;
        public float level = 1f;
        public bool isFlying;
        public HullClassification hullClassification;
        // Host: the seat the body rides in, if any.
        public VehicleSeat currentVehicle;
        // Host: the skin the body was spawned with (its loadout's skin index).
        public uint skinIndex;
        // The master that spawned this body.
        public CharacterMaster master;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();

        public SkillLocator skillLocator => GetComponent<SkillLocator>();

        public Vector3 footPosition => transform.position;

        public Vector3 corePosition => transform.position + Vector3.up;
    }

    public class HealthComponent : MonoBehaviour
    {
        // Host: the body's health, of 100 at full; StubGame.Kill takes it to zero.
        public float health = 100f;

        public bool alive => health > 0f;

        public float combinedHealthFraction => health / 100f;
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;

        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (skill == primary)
            {
                return SkillSlot.Primary;
            }
            if (skill == secondary)
            {
                return SkillSlot.Secondary;
            }
            if (skill == utility)
            {
                return SkillSlot.Utility;
            }
            return skill == special ? SkillSlot.Special : SkillSlot.None;
        }
    }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority
        {
            Replacement,
        }

        public SkillFamily skillFamily;
        public bool hideInLoadoutSelect;
        public string loadoutTitleToken;
        // The loadout's variant of the family; an override replaces it while set.
        internal SkillDef baseSkill;
        private SkillDef overrideSkill;

        // Host: the skill the slot fires now.
        public SkillDef skillDef => overrideSkill ? overrideSkill : baseSkill;

        public void SetSkillOverride(object source, SkillDef skill, SkillOverridePriority priority)
        {
            overrideSkill = skill;
        }
    }

    // What a doppelganger of this body uses instead of its loadout's skills.
    public class DoppelgangerSkillOverride : MonoBehaviour
    {
        public SkillDef newPrimarySkill;
        public SkillDef newSecondarySkill;
        public SkillDef newUtilitySkill;
        public SkillDef newSpecialSkill;
    }
}
