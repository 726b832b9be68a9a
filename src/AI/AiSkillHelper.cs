using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace FakeFriend.AI
{
    /// <summary>
    /// Gives a bot master its skill drivers. BotBrain calls InjectSkills once per master; the
    /// BotController then passes on each new body and each physics step.
    /// </summary>
    internal abstract class AiSkillHelper
    {
        public BotController controller;

        public virtual void OnBodyChange() { }

        public virtual void OnFixedUpdate() { }

        public abstract void InjectSkills(GameObject gameObject, BaseAI ai);

        /// <summary>
        /// The drivers a bot falls back to when no attack driver applies, added after them: it
        /// runs back beyond LeashDistance and walks up to its leader beyond followDistance. The far
        /// leash that BotBrain puts first covers twice LeashDistance, even mid-fight.
        /// </summary>
        protected void AddDefaultSkills(GameObject gameObject, BaseAI ai, float followDistance)
        {
            Follow(gameObject, "FakeFriend.Leash", BotSettings.LeashDistance.Value, true);
            Follow(gameObject, "FakeFriend.Follow", followDistance, false);
        }

        static void Follow(GameObject gameObject, string name, float minDistance, bool sprint)
        {
            var driver = gameObject.AddComponent<AISkillDriver>();
            driver.customName = name;
            driver.skillSlot = SkillSlot.None;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentLeader;
            driver.minDistance = minDistance;
            driver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driver.aimType = AISkillDriver.AimType.MoveDirection;
            driver.buttonPressType = AISkillDriver.ButtonPressType.Abstain;
            driver.ignoreNodeGraph = false;
            driver.shouldSprint = sprint;
        }
    }
}
