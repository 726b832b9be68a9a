/*
 * Owns one bot's CharacterMaster for one slot and drives it from FixedUpdate, which the caller
 * runs every physics tick with the host master. Each tick it despawns an inactive slot's bot, or
 * spawns a missing one once the leader has been ready for a staggered delay. It also updates
 * items, keeps a living bot near its leader and respawns a dead one on the next stage or after the
 * configured delay. OnRunStart, OnRunDestroy and OnStageBegin reset the references, timers and
 * stage counter that this state machine reads. Apply rebuilds the master with the old inventory
 * when the slot's build changed. Status turns the same state into menu text.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace FakeFriend
{
    /// <summary>
    /// One bot of a slot: its master, its build, its items.
    /// </summary>
    internal sealed class FakeBot
    {
        /// <summary>
        /// Seconds the leader must stay ready before a missing bot spawns. Slot index 1 waits 1 + 1
        /// × 0.35 = 1.35 s.
        /// </summary>
        private const float SpawnDelay = 1f;
        // Each bot waits a little longer, so a full team does not land in one frame.
        private const float SpawnStagger = 0.35f;
        /// <summary>
        /// Seconds a bot may stay beyond TeleportDistance before KeepClose teleports it.
        /// </summary>
        private const float FarGracePeriod = 3f;

        public readonly BotSlot Slot;

        private CharacterMaster master;
        /// <summary>
        /// Slot.Signature at the last spawn; IsOutdated compares it with the current one.
        /// </summary>
        private string spawnedSignature;
        private string spawnedName;
        private float readyTimer;
        private float farTimer;
        // Stage index counter, bumped on every stage start (see OnStageBegin).
        private int stageId;
        /// <summary>
        /// stageId recorded at death; once OnStageBegin bumps stageId, the two differ and the bot
        /// may respawn.
        /// </summary>
        private int deathStageId;
        /// <summary>
        /// Set at each stage start so the first tick with a living bot and a ready leader teleports
        /// it next to the leader.
        /// </summary>
        private bool snapPending;

        private readonly BotItems items;
        public FakeBot(BotSlot slot) { Slot = slot; items = new BotItems(slot); }

        public CharacterMaster Master => master;

        public CharacterBody Body => master ? master.GetBody() : null;

        public bool IsAlive => BotManager.IsAlive(Body);

        /// <summary>
        /// Only true once a death was recorded in the lostBodyToDeath branch, so a bot waiting on
        /// an extra life does not count as dead.
        /// </summary>
        public bool IsDead => master && !IsAlive && deadSince >= 0f;

        /// <summary>
        /// -1 means no death recorded; otherwise the Time.time of the death.
        /// </summary>
        private float deadSince = -1f;

        public bool IsOutdated => master && spawnedSignature != Slot.Signature;

        /// <summary>
        /// Only forgets the old master reference; the next active tick spawns a new bot after
        /// SpawnDelay.
        /// </summary>
        public void OnRunStart()
        {
            master = null;
            spawnedSignature = null;
            readyTimer = 0f;
            deadSince = -1f;
            items.Reset();
        }

        public void OnRunDestroy()
        {
            master = null;
            spawnedSignature = null;
        }

        /// <summary>
        /// Called once per stage; the increment is what lets a bot that died on the previous stage
        /// respawn.
        /// </summary>
        public void OnStageBegin()
        {
            stageId++;
            snapPending = true;
            farTimer = 0f;
            readyTimer = 0f;
        }

        public void FixedUpdate(CharacterMaster host, float deltaTime)
        {
            if (!Slot.Active.Value)
            {
                if (master)
                {
                    Despawn();
                }
                return;
            }

            CharacterBody body = Body;
            CharacterBody leader = BotManager.FindLeader(body);
            // Spawning, snapping, keeping close and respawning all wait until the leader exists
            // and is not in a vehicle.
            bool hostReady = leader && !leader.currentVehicle;

            if (!master)
            {
                // Any tick without a ready leader resets the timer, so the delay must pass without
                // a break.
                readyTimer = hostReady ? readyTimer + deltaTime : 0f;
                if (readyTimer >= SpawnDelay + Slot.Index * SpawnStagger)
                {
                    readyTimer = 0f;
                    items.Reset();
                    Spawn(host, leader, null, null);
                }
                return;
            }

            // Items update every tick while the master exists, dead or alive.
            items.FixedUpdate(master, host, deltaTime);

            if (BotManager.IsAlive(body))
            {
                deadSince = -1f;
                // The leader is handed to the brain every tick, so a change of leader takes effect
                // at once.
                BotBrain.SetLeader(master, leader);
                if (!hostReady)
                {
                    return;
                }
                if (snapPending)
                {
                    snapPending = false;
                    TeleportNear(body, leader);
                    // The stage snap replaces the distance check for this tick; KeepClose resumes
                    // on the next one.
                    return;
                }
                KeepClose(body, leader, deltaTime);
                return;
            }

            if (master.IsExtraLifePendingServer())
            {
                return; // an extra life is pending, the game brings the body back by itself
            }

            // A master without a living body that did not lose it to death skips the timers and
            // respawns as soon as the leader is ready.
            if (master.lostBodyToDeath)
            {
                if (deadSince < 0f)
                {
                    // Recorded only on the first dead tick, so the chat message appears once per
                    // death.
                    deadSince = Time.time;
                    deathStageId = stageId;
                    Chat.AddMessage($"<style=cIsDamage>{Slot.Name}</style> ({spawnedName}) died. " +
                                    (BotSettings.RespawnDelay.Value > 0f ? $"Back in {BotSettings.RespawnDelay.Value:0} s." : "Back next stage."));
                }
                // With RespawnDelay 0, delayPassed is always false, so only a stage change brings
                // the bot back. With 30 s and a death at t=100, it returns at t≥130, or earlier on
                // a new stage.
                bool nextStage = deathStageId != stageId;
                bool delayPassed = BotSettings.RespawnDelay.Value > 0f &&
                                   Time.time - deadSince >= BotSettings.RespawnDelay.Value;
                if (!nextStage && !delayPassed)
                {
                    return;
                }
            }

            if (hostReady)
            {
                RespawnNear(leader);
            }
        }

        /// <summary>
        /// Rebuilds the master when its survivor or skin changed in the menu.
        /// </summary>
        public void Apply()
        {
            if (!NetworkServer.active || !master)
            {
                return;
            }
            CharacterBody leader = BotManager.FindLeader(Body);
            if (!leader)
            {
                return;
            }

            CharacterMaster old = master;
            CharacterBody body = old.GetBody();
            Vector3? at = BotManager.IsAlive(body) ? body.footPosition : default(Vector3?);
            master = null;

            Spawn(BotManager.FindHostMaster(), leader, old.inventory, at);
            if (!master)
            {
                // No new master took over the inventory, so the old one stays.
                master = old;
                return;
            }
            Destroy(old, effect: false);
        }

        /// <summary>
        /// Only acts when the bot is alive and has a leader.
        /// </summary>
        public void BringToMe()
        {
            CharacterBody body = Body;
            CharacterBody leader = BotManager.FindLeader(body);
            if (BotManager.IsAlive(body) && leader)
            {
                TeleportNear(body, leader);
            }
        }

        /// <summary>
        /// After this, an active slot spawns a new bot on a later tick, following the usual delay.
        /// </summary>
        public void Despawn()
        {
            if (master)
            {
                Destroy(master, effect: true);
            }
            master = null;
            spawnedSignature = null;
            deadSince = -1f;
        }

        // ---------------------------------------------------------------
        //  Spawning
        // ---------------------------------------------------------------

        private void Spawn(CharacterMaster host, CharacterBody leader, Inventory carryItemsFrom, Vector3? at)
        {
            SurvivorDef def = Slot.ResolveSurvivor();
            // Passing no user checks the run's expansions; a disabled one swaps in Commando with a
            // chat notice.
            if (!def.CheckRequiredExpansionEnabled((NetworkUser)null))
            {
                Chat.AddMessage($"{Slot.Name}: {Helpers.Lang(def.displayNameToken, def.cachedName)} needs a DLC that is off in this run, using Commando instead.");
                def = SurvivorCatalog.FindSurvivorDef("Commando");
            }

            GameObject bodyPrefab = def.bodyPrefab;
            var bodyToMimic = bodyPrefab.GetComponent<CharacterBody>();
            string bodyName = BodyCatalog.GetBodyName(bodyToMimic.bodyIndex);

            // Bodies with a skill helper get the generic brain instead of their own AI master.
            GameObject aiMasterPrefab = FakeFriend.AI.AiSkillHelperCatalog.Has(bodyName)
                ? null
                : MasterCatalog.GetMasterPrefab(MasterCatalog.FindAiMasterIndexForBody(bodyToMimic.bodyIndex));
            bool keepOwnAi = aiMasterPrefab != null;

            // Fall back to the Commando AI master.
            if (aiMasterPrefab == null)
            {
                aiMasterPrefab = MasterCatalog.FindMasterPrefab("CommandoMonsterMaster");
            }
            if (aiMasterPrefab == null)
            {
                FakeFriendPlugin.Log.LogError($"No AI master found for {def.cachedName}");
                return;
            }

            // Apply passes the old body's position; otherwise the spot comes from
            // BotManager.FindSpotNear around the leader.
            Vector3 position = at ?? BotManager.FindSpotNear(leader.footPosition, bodyToMimic);
            Quaternion rotation = Quaternion.LookRotation(BotManager.Flat(leader.footPosition - position));

            var summon = new MasterSummon
            {
                masterPrefab = aiMasterPrefab,
                position = position,
                rotation = rotation,
                teamIndexOverride = TeamIndex.Player,
                ignoreTeamMemberLimit = true,
                useAmbientLevel = false,
                loadout = Slot.BuildLoadout(def),
                preSpawnSetupCallback = delegate (CharacterMaster newMaster)
                {
                    newMaster.bodyPrefab = bodyPrefab;
                    BotBrain.Setup(newMaster, bodyName, keepOwnAi);
                    if (host)
                    {
                        newMaster.minionOwnership.SetOwner(host);
                    }
                    newMaster.gameObject.AddComponent<SetDontDestroyOnLoad>();
                    if (carryItemsFrom)
                    {
                        newMaster.inventory.AddItemsFrom(carryItemsFrom, index => index != RoR2Content.Items.MinionLeash.itemIndex);
                    }
                }
            };

            master = summon.Perform();
            if (!master)
            {
                return; // the scene was changing
            }

            master.name = Slot.Name;
            // Storing the signature now keeps IsOutdated false until the slot's build changes.
            spawnedSignature = Slot.Signature;
            spawnedName = Helpers.Lang(def.displayNameToken, def.cachedName);
            snapPending = false;
            farTimer = 0f;
            deadSince = -1f;

            BotManager.PlayTeleportEffect(master.GetBody(), position);
            // Apply passes an inventory, so rebuilds stay silent and only fresh joins announce
            // themselves.
            if (carryItemsFrom == null)
            {
                Chat.AddMessage($"<style=cIsUtility>{Slot.Name}</style> joined as <style=cIsUtility>{spawnedName}</style>.");
            }
        }

        /// <summary>
        /// Reuses the existing master, so its inventory stays; only the body is recreated near the
        /// leader.
        /// </summary>
        private void RespawnNear(CharacterBody leader)
        {
            var bodyToMimic = master.bodyPrefab ? master.bodyPrefab.GetComponent<CharacterBody>() : null;
            Vector3 position = BotManager.FindSpotNear(leader.footPosition, bodyToMimic);
            CharacterBody body = master.Respawn(position, Quaternion.LookRotation(BotManager.Flat(leader.footPosition - position)), false);
            snapPending = false;
            farTimer = 0f;
            deadSince = -1f;
            BotManager.PlayTeleportEffect(body, position);
        }

        /// <summary>
        /// With TeleportDistance 120, a bot 150 m away for 3 s of accumulated ticks is teleported.
        /// Coming back inside 120 m resets the count.
        /// </summary>
        private void KeepClose(CharacterBody bot, CharacterBody leader, float deltaTime)
        {
            float distance = Vector3.Distance(bot.footPosition, leader.footPosition);
            if (distance < BotSettings.TeleportDistance.Value)
            {
                farTimer = 0f;
                return;
            }
            farTimer += deltaTime;
            if (farTimer >= FarGracePeriod)
            {
                TeleportNear(bot, leader);
            }
        }

        private void TeleportNear(CharacterBody bot, CharacterBody leader)
        {
            Vector3 position = BotManager.FindSpotNear(leader.footPosition, bot);
            TeleportHelper.TeleportBody(bot, position, true);
            BotManager.PlayTeleportEffect(bot, position);
            farTimer = 0f;
        }

        /// <summary>
        /// Plays the effect only when asked and a body exists, then removes the body before the
        /// master object.
        /// </summary>
        private static void Destroy(CharacterMaster target, bool effect)
        {
            CharacterBody body = target.GetBody();
            if (effect && body)
            {
                BotManager.PlayTeleportEffect(body, body.footPosition);
            }
            target.DestroyBody();
            UnityEngine.Object.Destroy(target.gameObject);
        }

        /// <summary>
        /// Checks run from the broadest condition to the narrowest, so the first one that applies
        /// sets the text.
        /// </summary>
        public string Status()
        {
            if (!Run.instance)
            {
                return "Joins when the run starts.";
            }
            if (!NetworkServer.active)
            {
                return "Only the host's FakeFriends join.";
            }
            if (!BotSettings.Enabled.Value)
            {
                return "All FakeFriends are switched off.";
            }
            if (!master)
            {
                return "Joining...";
            }
            CharacterBody body = Body;
            if (BotManager.IsAlive(body))
            {
                return $"Alive · {body.healthComponent.combinedHealthFraction * 100f:0}% health · level {body.level:0}";
            }
            if (deadSince >= 0f && BotSettings.RespawnDelay.Value > 0f)
            {
                // Clamped at 0, because the bot only returns once the leader is ready.
                float left = BotSettings.RespawnDelay.Value - (Time.time - deadSince);
                return $"Dead · back in {Mathf.Max(0f, left):0} s";
            }
            // Without a recorded death, a master with no living body is shown as still joining.
            return deadSince < 0f ? "Joining..." : "Dead · back next stage";
        }
    }
}
