using System.Collections.Generic;
using System.Reflection;
using EntityStates;
using EntityStates.AI.Walker;
using FakeFriend.AI;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace FakeFriend
{
    /// <summary>
    /// Server-side setup of a bot master's AI. Setup rewrites the skill driver list and adds the
    /// controller; ApplyAiSkillOverrides reapplies skill overrides on each body start.
    /// </summary>
    internal static class BotBrain
    {
        //Skill fields of DoppelgangerSkillOverride, read by reflection.
        private static readonly FieldInfo PrimaryField = OverrideField("newPrimarySkill");
        private static readonly FieldInfo SecondaryField = OverrideField("newSecondarySkill");
        private static readonly FieldInfo UtilityField = OverrideField("newUtilitySkill");
        private static readonly FieldInfo SpecialField = OverrideField("newSpecialSkill");

        /// <summary>
        /// keepOwnAi is only honoured when the body has no dedicated skill helper; a helper always
        /// replaces the body's drivers.
        /// </summary>
        public static void Setup(CharacterMaster master, string bodyName, bool keepOwnAi)
        {
            //A defeated bot must stay on Back rather than revive through stage spawn selection.
            master.destroyOnBodyDeath = false;

            var baseAi = master.GetComponent<BaseAI>();
            // Without a BaseAI there are no drivers to replace, so the master is left as it is and
            // gets no BotController.
            if (!baseAi)
            {
                return;
            }

            //A body with its own skill helper drops its own drivers; any other body gets a body
            //start hook that keeps its skill overrides applied across respawn, and the default helper.
            var skillHelper = AiSkillHelperCatalog.Create(bodyName);
            if (skillHelper != null)
            {
                keepOwnAi = false;
            }
            else
            {
                master.onBodyStart += ApplyAiSkillOverrides;
                skillHelper = new DefaultSkillHelper();
            }

            //The clone copies its leader's target on top of the normal enemy search.
            baseAi.fullVision = true;
            baseAi.neverRetaliateFriendlies = true;
            baseAi.copyLeaderTarget = true;
            // Near-instant aim: a damp time of 0.01 seconds and a turn rate of up to 180 degrees
            // per second.
            baseAi.aimVectorDampTime = 0.01f;
            baseAi.aimVectorMaxSpeed = 180f;
            //Anyone in the fight stays a target while inside this window.
            baseAi.enemyAttentionDuration = 5f;

            baseAi.scanState = new SerializableEntityStateType(typeof(Wander));

            var drivers = new List<AISkillDriver>();

            // The leash is added first and stays first in the list, so it wins whenever the leader
            // is more than twice LeashDistance away. With a LeashDistance of 40 it takes over
            // beyond 80.
            var leash = master.gameObject.AddComponent<AISkillDriver>();
            leash.customName = "FakeFriend.FarLeash";
            leash.skillSlot = SkillSlot.None;
            leash.moveTargetType = AISkillDriver.TargetType.CurrentLeader;
            leash.minDistance = BotSettings.LeashDistance.Value * 2f;
            leash.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            leash.aimType = AISkillDriver.AimType.MoveDirection;
            leash.buttonPressType = AISkillDriver.ButtonPressType.Abstain;
            leash.shouldSprint = true;
            // Dropping the current enemy while running back keeps the bot from turning round to
            // fight on the way.
            leash.resetCurrentEnemyOnNextDriverSelection = true;
            leash.driverUpdateTimerOverride = 3f;
            drivers.Add(leash);

            if (keepOwnAi)
            {
                //A monster keeps its own drivers, except those that follow the leader, which give
                //way to the leash above.
                foreach (var driver in baseAi.skillDrivers)
                {
                    if (driver && driver.moveTargetType != AISkillDriver.TargetType.CurrentLeader)
                    {
                        drivers.Add(driver);
                    }
                }
            }
            else
            {
                //DestroyImmediate, not Destroy: the drivers are listed again right below, and a
                //deferred destroy would leave the old ones attached.
                foreach (var driver in master.GetComponents<AISkillDriver>())
                {
                    if (driver != leash)
                    {
                        Object.DestroyImmediate(driver);
                    }
                }
            }

            // Snapshot of the drivers present before injection, so anything InjectSkills adds can
            // be told apart and appended after the others.
            var existing = new HashSet<AISkillDriver>(master.GetComponents<AISkillDriver>());

            //After leash and combat drivers so the skill driver picks the boss's real skill.
            skillHelper.InjectSkills(master.gameObject, baseAi);

            foreach (var driver in master.GetComponents<AISkillDriver>())
            {
                if (!existing.Contains(driver))
                {
                    drivers.Add(driver);
                }
            }

            // The array order is the priority order: leash first, then the kept or combat drivers,
            // then the injected ones.
            baseAi.ReplaceSkillDrivers(drivers.ToArray());

            master.gameObject.AddComponent<BotController>().Init(skillHelper);
        }

        public static void ApplyAiSkillOverrides(CharacterBody body)
        {
            DoppelgangerSkillOverride overrides = body ? body.GetComponent<DoppelgangerSkillOverride>() : null;
            SkillLocator skills = body ? body.skillLocator : null;
            // Bodies without the override component or a skill locator keep their normal skills.
            if (!overrides || !skills)
            {
                return;
            }

            Override(skills.primary, overrides, PrimaryField, body);
            Override(skills.secondary, overrides, SecondaryField, body);
            Override(skills.utility, overrides, UtilityField, body);
            Override(skills.special, overrides, SpecialField, body);
        }

        private static FieldInfo OverrideField(string name)
        {
            return typeof(DoppelgangerSkillOverride).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        }

        private static void Override(GenericSkill slot, DoppelgangerSkillOverride overrides,
            FieldInfo field, CharacterBody body)
        {
            // A missing slot, or a field name that was not found on this game version, skips just
            // that slot.
            if (!slot || field == null)
            {
                return;
            }

            var skill = field.GetValue(overrides) as RoR2.Skills.SkillDef;
            // The null check and the Unity truthiness check both run, so a destroyed SkillDef is
            // skipped as well.
            if (skill != null && skill)
            {
                slot.SetSkillOverride(body.gameObject, skill, GenericSkill.SkillOverridePriority.Replacement);
            }
        }

        //Points every AI of the master at the leader directly.
        public static void SetLeader(CharacterMaster master, CharacterBody leader)
        {
            GameObject leaderObject = leader ? leader.gameObject : null;
            foreach (var ai in master.AiComponents)
            {
                // Only AIs that already have a leader holder are redirected. A null leader clears
                // the target for every AI.
                if (ai && ai.leader != null)
                {
                    ai.leader.gameObject = leaderObject;
                }
            }
        }
    }
}
