// Stand-in for the game's character masters (RoR2.CharacterMaster, MasterSummon, MinionOwnership,
// PlayerCharacterMasterController, SetDontDestroyOnLoad): a master spawns its body from its
// prefab and loadout, notices its body's death, and spends an extra life when it has one.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2.CharacterAI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    public enum TeamIndex
    {
        Player,
    }

    public class CharacterMaster : MonoBehaviour
    {
        // Seconds from a death with an extra life to the body's return.
        private const float ExtraLifeDelay = 2f;

        private static readonly List<CharacterMaster> instances = new List<CharacterMaster>();
        public static readonly ReadOnlyCollection<CharacterMaster> readOnlyInstancesList = instances.AsReadOnly();

        public GameObject bodyPrefab;
        // Every master here is told to stay when its body dies.
        public bool destroyOnBodyDeath;
        public Loadout loadout;

        public event Action<CharacterBody> onBodyStart;

        private CharacterBody body;
        private bool extraLifePending;
        private float extraLifeTimer;
        private Vector3 deathPosition;

        public bool lostBodyToDeath { get; private set; }

        public Inventory inventory => GetComponent<Inventory>();

        public MinionOwnership minionOwnership => GetComponent<MinionOwnership>();

        public BaseAI[] AiComponents => GetComponents<BaseAI>();

        private void Awake()
        {
            loadout = new Loadout();
            instances.Add(this);
        }

        private void OnDestroy()
        {
            instances.Remove(this);
        }

        public CharacterBody GetBody() => body ? body : null;

        public bool IsExtraLifePendingServer() => extraLifePending;

        public CharacterBody Respawn(Vector3 footPosition, Quaternion rotation, bool wasRevivedMidStage = false)
        {
            DestroyBody();
            return SpawnBody(footPosition);
        }

        public void DestroyBody()
        {
            if (body)
            {
                Destroy(body.gameObject);
            }
            body = null;
        }

        // A copy of the body prefab at the spot, dressed in the loadout's skin and skills. Nothing
        // reads a facing, so none is kept.
        internal CharacterBody SpawnBody(Vector3 footPosition)
        {
            GameObject bodyObject = Instantiate(bodyPrefab);
            bodyObject.transform.position = footPosition;
            body = bodyObject.GetComponent<CharacterBody>();
            body.master = this;

            BodyIndex index = body.bodyIndex;
            body.skinIndex = loadout.bodyLoadoutManager.GetSkinIndex(index);
            GenericSkill[] slots = bodyObject.GetComponents<GenericSkill>();
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i].baseSkill = slots[i].skillFamily.variants[loadout.bodyLoadoutManager.GetSkillVariant(index, i)].skillDef;
            }

            lostBodyToDeath = false;
            onBodyStart?.Invoke(body);
            return body;
        }

        // The body has died: an extra life brings it back after a while, otherwise the master
        // has lost it.
        internal void OnBodyDeath(CharacterBody deadBody)
        {
            if (SpendExtraLife(RoR2Content.Items.ExtraLife, RoR2Content.Items.ExtraLifeConsumed)
                || SpendExtraLife(DLC1Content.Items.ExtraLifeVoid, DLC1Content.Items.ExtraLifeVoidConsumed))
            {
                extraLifePending = true;
                extraLifeTimer = ExtraLifeDelay;
                deathPosition = deadBody.footPosition;
                return;
            }
            lostBodyToDeath = true;
        }

        private bool SpendExtraLife(ItemDef life, ItemDef consumed)
        {
            Inventory items = inventory;
            if (items.GetItemCountPermanent(life.itemIndex) <= 0)
            {
                return false;
            }
            items.RemoveItemPermanent(life.itemIndex, 1);
            items.GiveItemPermanent(consumed.itemIndex, 1);
            return true;
        }

        private void FixedUpdate()
        {
            if (!extraLifePending)
            {
                return;
            }
            extraLifeTimer -= Time.fixedDeltaTime;
            if (extraLifeTimer <= 0f)
            {
                extraLifePending = false;
                Respawn(deathPosition, Quaternion.identity, true);
            }
        }
    }

    public class MinionOwnership : MonoBehaviour
    {
        // Nothing here reads a minion's owner, so none is kept.
        public void SetOwner(CharacterMaster newOwner)
        {
        }
    }

    // Keeps its game object through scene loads.
    public class SetDontDestroyOnLoad : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    public class MasterSummon
    {
        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit;
        public bool? useAmbientLevel;
        public Loadout loadout;
        public Action<CharacterMaster> preSpawnSetupCallback;

        // A new master from the prefab, with its body at the position.
        public CharacterMaster Perform()
        {
            CharacterMaster master = Object.Instantiate(masterPrefab).GetComponent<CharacterMaster>();
            preSpawnSetupCallback(master);
            master.loadout = loadout;
            master.SpawnBody(position);
            return master;
        }
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        private static readonly List<PlayerCharacterMasterController> list = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = list.AsReadOnly();

        public CharacterMaster master => GetComponent<CharacterMaster>();

        // A player here never leaves the game.
        public bool isConnected = true;

        private void Awake()
        {
            list.Add(this);
        }

        private void OnDestroy()
        {
            list.Remove(this);
        }
    }
}
