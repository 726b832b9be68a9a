// Stand-in for the game's entity states (EntityStates.EntityState, SerializableEntityStateType and
// the AI walker states Wander and Combat): no movement; Combat only runs its own update timer.
using System;
using UnityEngine;

namespace EntityStates
{
    public class EntityState
    {
        // One physics step of the state, called by its state machine's owner.
        protected internal virtual void FixedUpdate()
        {
        }
    }

    public struct SerializableEntityStateType
    {
        public SerializableEntityStateType(Type stateType)
        {
            this.stateType = stateType;
        }

        public Type stateType { get; }
    }
}

namespace EntityStates.AI.Walker
{
    public class Wander : EntityState
    {
    }

    public class Combat : EntityState
    {
        // The AI thinks again each time this runs out, then waits another interval.
        private const float UpdateInterval = 0.2f;
        private float aiUpdateTimer;

        protected internal override void FixedUpdate()
        {
            aiUpdateTimer -= Time.fixedDeltaTime;
            if (aiUpdateTimer <= 0f)
            {
                aiUpdateTimer = UpdateInterval;
            }
        }
    }
}
