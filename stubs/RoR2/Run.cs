// Stand-in for the game's run and stage (RoR2.Run, Stage, SceneInfo, SceneDef) and the small
// services around them (Chat, EffectManager, TeleportHelper, LocalUser, LocalUserManager,
// NetworkUser). StubGame creates and ends them; no renderer, no networking.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2.Navigation;
using RoR2.UI;
using UnityEngine;

namespace RoR2
{
    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }

        public static event Action<Run> onRunStartGlobal;
        public static event Action<Run> onRunDestroyGlobal;

        // The items the run may drop, per tier.
        public List<PickupIndex> availableTier1DropList;
        public List<PickupIndex> availableTier2DropList;
        public List<PickupIndex> availableTier3DropList;
        public List<PickupIndex> availableBossDropList;
        public List<PickupIndex> availableLunarItemDropList;
        public List<PickupIndex> availableVoidTier1DropList;
        public List<PickupIndex> availableVoidTier2DropList;
        public List<PickupIndex> availableVoidTier3DropList;
        public List<PickupIndex> availableVoidBossDropList;

        // A stand-in run has no game over.
        public bool isGameOverServer { get; }

        private void Awake()
        {
            instance = this;
            availableTier1DropList = DropList(ItemTier.Tier1);
            availableTier2DropList = DropList(ItemTier.Tier2);
            availableTier3DropList = DropList(ItemTier.Tier3);
            availableBossDropList = DropList(ItemTier.Boss);
            availableLunarItemDropList = DropList(ItemTier.Lunar);
            availableVoidTier1DropList = DropList(ItemTier.VoidTier1);
            availableVoidTier2DropList = DropList(ItemTier.VoidTier2);
            availableVoidTier3DropList = DropList(ItemTier.VoidTier3);
            availableVoidBossDropList = DropList(ItemTier.VoidBoss);
        }

        private void OnDestroy()
        {
            instance = null;
        }

        // Every item of the tier (the plug-in itself skips the ones it may not give).
        private static List<PickupIndex> DropList(ItemTier tier)
        {
            var list = new List<PickupIndex>();
            foreach (ItemDef def in StubContent.Items)
            {
                if (def.tier == tier)
                {
                    list.Add(new PickupIndex((int)def.itemIndex));
                }
            }
            return list;
        }

        public GameObject GetTeleportEffectPrefab(GameObject bodyObject) => StubContent.TeleportEffect;

        internal static void FireRunStart(Run run) => onRunStartGlobal?.Invoke(run);

        internal static void FireRunDestroy(Run run) => onRunDestroyGlobal?.Invoke(run);
    }

    public class Stage : MonoBehaviour
    {
        public static Stage instance { get; private set; }

        public static event Action<Stage> onServerStageBegin;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            instance = null;
        }

        internal static void FireServerStageBegin(Stage stage) => onServerStageBegin?.Invoke(stage);
    }

    public class SceneDef : UnityEngine.Object
    {
        public bool suppressPlayerEntry;
    }

    public class SceneInfo : MonoBehaviour
    {
        public static SceneInfo instance { get; private set; }

        public SceneDef sceneDef;
        internal NodeGraph groundNodes;
        internal NodeGraph airNodes;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            instance = null;
        }

        public NodeGraph GetNodeGraph(MapNodeGroup.GraphType type)
        {
            return type == MapNodeGroup.GraphType.Air ? airNodes : groundNodes;
        }
    }

    public static class Chat
    {
        private static readonly List<string> log = new List<string>();

        static Chat()
        {
            StubEngine.ResetStatics += log.Clear;
        }

        // Host: every chat line so far, oldest first.
        public static IReadOnlyList<string> readOnlyLog => log;

        public static void AddMessage(string message)
        {
            log.Add(message);
        }
    }

    public static class EffectManager
    {
        // No renderer, so an effect shows nothing.
        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit)
        {
        }
    }

    public static class TeleportHelper
    {
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition, bool forceOutOfVehicle)
        {
            // The target foot position becomes the transform position with no offset, and
            // forceOutOfVehicle is ignored. The game's helper subtracts the body's foot offset and
            // can eject the body from a vehicle.
            body.transform.position = targetFootPosition;
        }
    }

    public class NetworkUser
    {
    }

    public class LocalUser
    {
        public CharacterMaster cachedMaster { get; internal set; }

        // True while the game's own UI wants the mouse and keys (a pause screen is open).
        public bool isUIFocused
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => PauseScreenController.instancesList.Count > 0;
        }
    }

    public static class LocalUserManager
    {
        internal static LocalUser firstLocalUser;

        /// <summary>
        /// Null until the host sets the field; the game's manager returns the first user in its
        /// list of local users.
        /// </summary>
        public static LocalUser GetFirstLocalUser() => firstLocalUser;
    }
}
