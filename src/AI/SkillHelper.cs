/*
 * Picks a per-survivor AI skill helper by body prefab name and runs it on the server for one bot.
 * AiSkillHelperCatalog scans this assembly once for classes tagged with SkillHelperSurvivor and
 * builds a fresh helper for a matching name. BotController, set up through Init, checks for a live
 * body on each physics step. It tells the helper when the body changes, zeroes two private AI
 * timers through reflection and then calls the helper's per-step hook. DefaultSkillHelper adds one
 * AISkillDriver per skill slot in a fixed order, ahead of whatever AddDefaultSkills adds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EntityStates.AI.Walker;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;

namespace FakeFriend.AI
{
    /// <summary>
    /// Tags a helper class with the body prefab name it serves; the catalog reads BodyPrefabName to
    /// build its name-to-type map.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal class SkillHelperSurvivor : Attribute
    {
        public SkillHelperSurvivor(string bodyPrefabName) : this(bodyPrefabName, true) { }
        public SkillHelperSurvivor(string bodyPrefabName, bool allowRandom)
        {
            BodyPrefabName = bodyPrefabName;
        }
        public string BodyPrefabName { get; }
    }

    internal static class AiSkillHelperCatalog
    {
        /// <summary>
        /// Body prefab name to helper type; null until the first Create or Has call fills it.
        /// </summary>
        static Dictionary<string, Type> helpers;

        public static AiSkillHelper Create(string bodyPrefabName)
        {
            if (helpers == null)
            {
                helpers = new Dictionary<string, Type>();
                // A type with several tags registers under each name. If two classes claim the
                // same name, the one GetTypes returns last wins, because the indexer overwrites.
                foreach (var type in typeof(AiSkillHelperCatalog).Assembly.GetTypes())
                    foreach (var attr in type.GetCustomAttributes(typeof(SkillHelperSurvivor), false))
                        helpers[((SkillHelperSurvivor)attr).BodyPrefabName] = type;
            }
            // A null name is looked up as the empty string, so an unknown or null name returns
            // null rather than throwing.
            if (!helpers.TryGetValue(bodyPrefabName ?? "", out var helperType)) return null;
            // Each call builds a new helper through its parameterless constructor, so every bot
            // gets its own instance.
            return (AiSkillHelper)Activator.CreateInstance(helperType);
        }

        public static bool Has(string bodyPrefabName)
        {
            // Called only to make sure the map is filled; any helper created for the empty name is
            // discarded.
            Create("");
            return helpers.ContainsKey(bodyPrefabName ?? "");
        }
    }

    /// <summary>
    /// Drives a bot on the server: tracks its current body, keeps its navigation from
    /// stalling and passes each physics step to its skill helper.
    /// </summary>
    internal class BotController : MonoBehaviour
    {
        /// <summary>
        /// Private fields looked up by name. If the game lacks one, GetField returns null and the
        /// ?. calls in FixedUpdate skip that write.
        /// </summary>
        static readonly FieldInfo WalkFrustration = typeof(LocalNavigator).GetField("walkFrustration", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo AiUpdateTimer = typeof(Combat).GetField("aiUpdateTimer", BindingFlags.NonPublic | BindingFlags.Instance);

        public CharacterMaster master;
        public CharacterBody body;
        public BaseAI ai;
        public AiSkillHelper skillHelper;

        /// <summary>
        /// Must run before FixedUpdate can do anything, since FixedUpdate returns at once until
        /// master and ai are set from this GameObject. It also links the helper back to this
        /// controller.
        /// </summary>
        public void Init(AiSkillHelper helper)
        {
            master = GetComponent<CharacterMaster>();
            ai = GetComponent<BaseAI>();
            skillHelper = helper;
            if (helper != null) helper.controller = this;
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active || !master || !ai) return;
            var currentBody = master.GetBody();
            // A dead or missing body ends the step before body is updated, so body keeps naming
            // the last live body until a new live one appears.
            if (!currentBody || !currentBody.healthComponent || !currentBody.healthComponent.alive) return;

            // A respawn gives the master a new body. The helper gets OnBodyChange before its
            // OnFixedUpdate in the same step.
            if (body != currentBody)
            {
                body = currentBody;
                skillHelper?.OnBodyChange();
            }

            // Keep the navigator's walk frustration at zero so the bot keeps walking.
            WalkFrustration?.SetValue(ai.localNavigator, 0f);

            // Hold the combat state's update timer at zero.
            if (ai.stateMachine && ai.stateMachine.state is Combat combat)
                AiUpdateTimer?.SetValue(combat, 0f);

            skillHelper?.OnFixedUpdate();
        }
    }

    internal class DefaultSkillHelper : AiSkillHelper
    {
        public override void InjectSkills(GameObject gameObject, BaseAI ai)
        {
            // The drivers are evaluated in order; the first one whose conditions pass is used.
            Attack(gameObject, "Special", SkillSlot.Special, 0, 40, AISkillDriver.MovementType.StrafeMovetarget);
            // Worked ranges: with the enemy 42 units away and in sight, Special (max 40) is ruled
            // out and Secondary (max 45) is next if ready. At 48 units, only Shoot's maximum of 50
            // still fits.
            Attack(gameObject, "Secondary", SkillSlot.Secondary, 0, 45, AISkillDriver.MovementType.StrafeMovetarget);
            Attack(gameObject, "Utility", SkillSlot.Utility, 0, 20, AISkillDriver.MovementType.StrafeMovetarget);
            Attack(gameObject, "Shoot", SkillSlot.Primary, 0, 50, AISkillDriver.MovementType.StrafeMovetarget);

            // Anything AddDefaultSkills adds is ordered after the four attack drivers.
            AddDefaultSkills(gameObject, ai, 20);
        }

        /// <summary>
        /// Adds one driver that aims at and strafes around the current enemy between minDistance
        /// and maxDistance. It needs the skill ready, line of sight both to be chosen and to fire,
        /// and aim confirmation before activating.
        /// </summary>
        static void Attack(GameObject gameObject, string name, SkillSlot slot, float minDistance, float maxDistance, AISkillDriver.MovementType movement)
        {
            var driver = gameObject.AddComponent<AISkillDriver>();
            driver.customName = name;
            driver.skillSlot = slot;
            driver.requireSkillReady = true;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.selectionRequiresTargetLoS = true;
            driver.activationRequiresTargetLoS = true;
            driver.activationRequiresAimConfirmation = true;
            driver.movementType = movement;
            driver.aimType = AISkillDriver.AimType.AtMoveTarget;
            driver.ignoreNodeGraph = false;
            driver.resetCurrentEnemyOnNextDriverSelection = false;
            driver.noRepeat = false;
            driver.shouldSprint = false;
        }
    }
}
