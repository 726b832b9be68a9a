using RoR2;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;

namespace FakeFriend
{
    //Owns the four bot slots and the run and stage hooks. Only the server makes decisions,
    //clients never spawn.
    internal sealed class BotManager
    {
        /// <summary>
        /// Exactly four slots, one per BotSettings.Slots entry. BotSettings.Slots must therefore
        /// hold at least four.
        /// </summary>
        public readonly FakeBot[] Bots;

        public BotManager()
        {
            Bots = new FakeBot[BotSettings.MaxBots];
            for (int i = 0; i < Bots.Length; i++)
            {
                Bots[i] = new FakeBot(BotSettings.Slots[i]);
            }
        }

        public void Hook()
        {
            Run.onRunStartGlobal += OnRunStart;
            Run.onRunDestroyGlobal += OnRunDestroy;
            Stage.onServerStageBegin += OnStageBegin;
        }

        public void Unhook()
        {
            Run.onRunStartGlobal -= OnRunStart;
            Run.onRunDestroyGlobal -= OnRunDestroy;
            Stage.onServerStageBegin -= OnStageBegin;

            //Without the hooks nothing would manage the bots any more, so take them out here.
            if (NetworkServer.active)
            {
                DespawnAll();
            }
        }

        private void OnRunStart(Run run)
        {
            foreach (FakeBot bot in Bots)
            {
                bot.OnRunStart();
            }
        }

        private void OnRunDestroy(Run run)
        {
            foreach (FakeBot bot in Bots)
            {
                bot.OnRunDestroy();
            }
        }

        private void OnStageBegin(Stage stage)
        {
            foreach (FakeBot bot in Bots)
            {
                bot.OnStageBegin();
            }
        }

        public void FixedUpdate()
        {
            // A finished run is left alone, so bots stay as they are on the game over screen.
            if (!NetworkServer.active || !Run.instance || Run.instance.isGameOverServer)
            {
                return;
            }

            //The master switch also despawns the bots it owns, instead of merely leaving them
            //uncontrolled where they could still draw aggro and take items.
            if (!BotSettings.Enabled.Value)
            {
                DespawnAll();
                return;
            }

            //Nothing happens until a stage exists that lets players in.
            if (!Stage.instance || !StageAllowsBots())
            {
                return;
            }

            // Host may be null. Each bot then handles the missing host itself.
            CharacterMaster host = FindHostMaster();
            foreach (FakeBot bot in Bots)
            {
                bot.FixedUpdate(host, Time.fixedDeltaTime);
            }
        }

        public void DespawnAll()
        {
            foreach (FakeBot bot in Bots)
            {
                if (bot.Master)
                {
                    bot.Despawn();
                }
            }
        }

        public void BringAllToMe()
        {
            foreach (FakeBot bot in Bots)
            {
                bot.BringToMe();
            }
        }

        //False without a scene definition, or where the scene suppresses player entry.
        private static bool StageAllowsBots()
        {
            SceneInfo info = SceneInfo.instance;
            return info && info.sceneDef && !info.sceneDef.suppressPlayerEntry;
        }

        //The host's own master, whoever hosts: the first local user, otherwise any connected client.
        public static CharacterMaster FindHostMaster()
        {
            LocalUser localUser = LocalUserManager.GetFirstLocalUser();
            // cachedMaster is null before the local player has a master, for instance on a
            // dedicated server. The first listed player then stands in.
            if (localUser != null && localUser.cachedMaster)
            {
                return localUser.cachedMaster;
            }

            foreach (PlayerCharacterMasterController controller in PlayerCharacterMasterController.instances)
            {
                if (controller && controller.master)
                {
                    return controller.master;
                }
            }

            return null;
        }

        //The host's living body, otherwise the living connected player nearest to the bot.
        public static CharacterBody FindLeader(CharacterBody bot)
        {
            CharacterMaster host = FindHostMaster();
            CharacterBody hostBody = host ? host.GetBody() : null;
            if (IsAlive(hostBody))
            {
                return hostBody;
            }

            CharacterBody best = null;
            float bestDistance = float.PositiveInfinity;
            foreach (PlayerCharacterMasterController controller in PlayerCharacterMasterController.instances)
            {
                // Disconnected players are skipped even if their body is still alive.
                CharacterBody body = controller && controller.isConnected && controller.master
                    ? controller.master.GetBody() : null;
                if (!IsAlive(body))
                {
                    continue;
                }

                // Squared distance avoids the root, and the order is unchanged. With no bot every
                // distance is 0, so the first living player wins.
                float distance = bot ? (body.corePosition - bot.corePosition).sqrMagnitude : 0f;
                if (distance < bestDistance)
                {
                    best = body;
                    bestDistance = distance;
                }
            }

            return best;
        }

        public static bool IsAlive(CharacterBody body)
        {
            return body && body.healthComponent && body.healthComponent.alive;
        }

        //A node of the body's graph near the center, or the center itself when none qualifies.
        public static Vector3 FindSpotNear(Vector3 center, CharacterBody body)
        {
            SceneInfo scene = SceneInfo.instance;
            bool air = body && body.isFlying;
            var graph = scene
                ? scene.GetNodeGraph(air ? MapNodeGroup.GraphType.Air : MapNodeGroup.GraphType.Ground)
                : null;
            if (!graph)
            {
                return center;
            }

            // One bit per hull class. A missing body falls back to hull 0.
            HullMask mask = (HullMask)(1 << (body ? (int)body.hullClassification : 0));
            // Ring of 3 to 15 units, avoiding nodes flagged NoCharacterSpawn, so a bot is not
            // placed inside the center or too far off.
            var nodes = graph.FindNodesInRangeWithFlagConditions(center, 3f, 15f, mask, NodeFlags.None, NodeFlags.NoCharacterSpawn, false);
            if (nodes.Count == 0)
            {
                //None in that ring, settle for anywhere close.
                nodes = graph.FindNodesInRange(center, 0f, 40f, mask);
            }

            return nodes.Count > 0 && graph.GetNodePosition(nodes[Random.Range(0, nodes.Count)], out Vector3 position)
                ? position
                : center;
        }

        public static Vector3 Flat(Vector3 direction)
        {
            direction.y = 0f;
            // A nearly vertical or zero direction would give a tiny or undefined facing, so world
            // forward is used when the horizontal length is under 0.1.
            return direction.sqrMagnitude > 0.01f ? direction : Vector3.forward;
        }

        public static void PlayTeleportEffect(CharacterBody body, Vector3 position)
        {
            if (!body || !Run.instance)
            {
                return;
            }

            GameObject effect = Run.instance.GetTeleportEffectPrefab(body.gameObject);
            if (effect)
            {
                EffectManager.SimpleEffect(effect, position, Quaternion.identity, true);
            }
        }
    }
}
