// Stand-in for the game's monster AI (RoR2.CharacterAI.BaseAI, AISkillDriver, LocalNavigator and
// RoR2.EntityStateMachine): the AI holds its drivers, its leader and a state machine, but no body
// walks or fights. The navigator's frustration and the combat state's timer tick as the real ones do.
using System;
using EntityStates;
using EntityStates.AI.Walker;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public EntityState state { get; private set; }

        internal void SetState(EntityState next)
        {
            state = next;
        }
    }
}

namespace RoR2.CharacterAI
{
    public class BaseAI : MonoBehaviour
    {
        public class Target
        {
            public GameObject gameObject;
        }

        public bool fullVision;
        public bool neverRetaliateFriendlies;
        public bool copyLeaderTarget;
        public float aimVectorDampTime;
        public float aimVectorMaxSpeed;
        public float enemyAttentionDuration;
        // Set by the plug-in when it takes a master over, before the master's first step.
        public SerializableEntityStateType scanState;

        public AISkillDriver[] skillDrivers { get; private set; }
        public Target leader { get; private set; }
        public LocalNavigator localNavigator { get; private set; }
        public EntityStateMachine stateMachine { get; private set; }

        private CharacterMaster master;

        private void Awake()
        {
            master = GetComponent<CharacterMaster>();
            stateMachine = GetComponent<EntityStateMachine>();
            skillDrivers = GetComponents<AISkillDriver>();
            leader = new Target();
            localNavigator = new LocalNavigator();
        }

        public void ReplaceSkillDrivers(AISkillDriver[] newSkillDrivers)
        {
            skillDrivers = newSkillDrivers;
        }

        // Combat while the master has a living body, the scan state otherwise.
        private void FixedUpdate()
        {
            CharacterBody body = master.GetBody();
            bool alive = body && body.healthComponent.alive;
            if (alive)
            {
                localNavigator.Update(Time.fixedDeltaTime);
            }
            Type wanted = alive ? typeof(Combat) : scanState.stateType;
            if (stateMachine.state == null || stateMachine.state.GetType() != wanted)
            {
                stateMachine.SetState((EntityState)Activator.CreateInstance(wanted));
            }
            stateMachine.state.FixedUpdate();
        }
    }

    public class LocalNavigator
    {
        // Grows while the body walks without getting anywhere; the real one gives up past a limit.
        private float walkFrustration;

        internal void Update(float deltaTime)
        {
            walkFrustration += deltaTime;
        }
    }

    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType
        {
            CurrentEnemy,
            CurrentLeader,
        }

        public enum MovementType
        {
            ChaseMoveTarget,
            StrafeMovetarget,
        }

        public enum AimType
        {
            AtMoveTarget,
            MoveDirection,
        }

        public enum ButtonPressType
        {
            Abstain,
        }

        public string customName;
        public SkillSlot skillSlot;
        public bool requireSkillReady;
        public TargetType moveTargetType;
        public float minDistance;
        public float maxDistance;
        public bool selectionRequiresTargetLoS;
        public bool activationRequiresTargetLoS;
        public bool activationRequiresAimConfirmation;
        public MovementType movementType;
        public AimType aimType;
        public ButtonPressType buttonPressType;
        public bool ignoreNodeGraph;
        public bool resetCurrentEnemyOnNextDriverSelection;
        public bool noRepeat;
        public bool shouldSprint;
        public float driverUpdateTimerOverride;
    }
}
