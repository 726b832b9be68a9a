using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace FakeFriend
{
    //Keeps a bot's permanent inventory in line with its owner. CopyHost mirrors every permanent
    //item; RandomSameTier matches the per-tier item counts. A drawn item that is then lost is
    //forgotten after a while rather than immediately redrawn.
    internal sealed class BotItems
    {
        /// <summary>
        /// A sync every 0.5 seconds; ForgetLossAfter is in seconds of Time.time.
        /// </summary>
        private const float SyncInterval = 0.5f;
        private const float ForgetLossAfter = 5f;

        private static readonly ItemTier[] RandomTiers =
        {
            ItemTier.Tier1, ItemTier.Tier2, ItemTier.Tier3, ItemTier.Boss, ItemTier.Lunar,
            ItemTier.VoidTier1, ItemTier.VoidTier2, ItemTier.VoidTier3, ItemTier.VoidBoss,
        };

        private readonly BotSlot slot;
        private float timer;

        //Per-tier counts already matched; a drop below them only counts once ForgetLossAfter
        //has passed.
        private readonly Dictionary<ItemTier, int> matched = new Dictionary<ItemTier, int>();
        /// <summary>
        /// The time each tier first fell below its matched count. An entry is removed as soon as
        /// the count recovers.
        /// </summary>
        private readonly Dictionary<ItemTier, float> lowerSince = new Dictionary<ItemTier, float>();
        private ItemMode lastMode;

        private readonly Dictionary<ItemTier, int> hostCounts = new Dictionary<ItemTier, int>();
        private readonly List<ItemIndex> pool = new List<ItemIndex>();

        public BotItems(BotSlot slot)
        {
            this.slot = slot;
        }

        public void Reset()
        {
            timer = 0f;
            matched.Clear();
            lowerSince.Clear();
            // Taking the current mode as the baseline keeps the first sync after a reset from
            // counting as a mode change.
            lastMode = slot.Items.Value;
        }

        public void FixedUpdate(CharacterMaster bot, CharacterMaster host, float deltaTime)
        {
            // The timer runs down even while the bot or host is missing, so a sync happens on the
            // first tick after both exist.
            timer -= deltaTime;
            if (timer > 0f || !bot || !bot.inventory || !host || !host.inventory)
            {
                return;
            }

            timer = SyncInterval;

            ItemMode mode = slot.Items.Value;
            if (mode != lastMode)
            {
                //A different baseline means a full resync, not reacting to the change of mode.
                matched.Clear();
                lowerSince.Clear();

                // A switch from None or from CopyHost credits the owner, so items copied before
                // are not drawn again at random on top of them.
                if (mode == ItemMode.RandomSameTier)
                {
                    //Turning random items on credits what the owner already carries, so only growth
                    //in the owner's items draws anything new.
                    CountTiers(host.inventory);
                    foreach (var pair in hostCounts)
                    {
                        matched[pair.Key] = pair.Value;
                    }
                }

                lastMode = mode;
            }

            switch (mode)
            {
                case ItemMode.CopyHost:
                    CopyFrom(host.inventory, bot.inventory);
                    break;

                case ItemMode.RandomSameTier:
                    MatchTiers(host.inventory, bot.inventory);
                    break;

                default:
                    // Any other mode, None included, strips every allowed item, so the bot carries
                    // only items this class never touches.
                    Clear(bot.inventory);
                    break;
            }
        }

        public static bool IsAllowed(ItemIndex index)
        {
            ItemDef def = ItemCatalog.GetItemDef(index);
            // Hidden items and items without a tier are never mirrored, drawn or removed.
            if (!def || def.hidden || def.tier == ItemTier.NoTier)
            {
                return false;
            }

            //World-unique, unstealable and uncopyable items, and those tied to stage start,
            //obliteration or soulbinding, stay with players.
            if (def.ContainsTag(ItemTag.WorldUnique) || def.ContainsTag(ItemTag.CannotSteal)
                || def.ContainsTag(ItemTag.CannotCopy) || def.ContainsTag(ItemTag.OnStageBeginEffect)
                || def.ContainsTag(ItemTag.ObliterationRelated) || def.ContainsTag(ItemTag.SoulbindsWhenGained))
            {
                return false;
            }

            //These move a character between bodies, which is not something this body does.
            return def != RoR2Content.Items.ExtraLife && def != RoR2Content.Items.ExtraLifeConsumed
                && def != DLC1Content.Items.ExtraLifeVoid && def != DLC1Content.Items.ExtraLifeVoidConsumed;
        }

        private static void CopyFrom(Inventory source, Inventory target)
        {
            for (ItemIndex i = 0; (int)i < ItemCatalog.itemCount; i++)
            {
                if (!IsAllowed(i))
                {
                    continue;
                }

                // Copying works item by item on the difference. Items the source loses are also
                // taken from the target.
                int delta = source.GetItemCountPermanent(i) - target.GetItemCountPermanent(i);
                if (delta > 0)
                {
                    target.GiveItemPermanent(i, delta);
                }
                else if (delta < 0)
                {
                    target.RemoveItemPermanent(i, -delta);
                }
            }
        }

        private static void Clear(Inventory target)
        {
            for (ItemIndex i = 0; (int)i < ItemCatalog.itemCount; i++)
            {
                if (IsAllowed(i) && target.GetItemCountPermanent(i) > 0)
                {
                    target.RemoveItemPermanent(i, target.GetItemCountPermanent(i));
                }
            }
        }

        private void CountTiers(Inventory host)
        {
            hostCounts.Clear();
            for (ItemIndex i = 0; (int)i < ItemCatalog.itemCount; i++)
            {
                if (!IsAllowed(i))
                {
                    continue;
                }

                int amount = host.GetItemCountPermanent(i);
                if (amount > 0)
                {
                    // Sums are per tier, so a stack of 3 counts as 3 towards that tier.
                    ItemTier tier = ItemCatalog.GetItemDef(i).tier;
                    hostCounts.TryGetValue(tier, out int total);
                    hostCounts[tier] = total + amount;
                }
            }
        }

        private void MatchTiers(Inventory host, Inventory bot)
        {
            CountTiers(host);

            foreach (ItemTier tier in RandomTiers)
            {
                hostCounts.TryGetValue(tier, out int wanted);
                matched.TryGetValue(tier, out int have);

                // Worked example: the owner has 5 Tier1 and 3 are matched, so 2 random Tier1 items
                // are drawn and matched becomes 5. Items the bot loses are never replaced, because
                // only the owner's count is compared.
                if (wanted > have)
                {
                    GiveRandom(bot, tier, wanted - have);
                    matched[tier] = wanted;
                    lowerSince.Remove(tier);
                }
                else if (wanted < have)
                {
                    //A lower count is only accepted once it has lasted ForgetLossAfter, so a
                    //short dip does not lead to redrawing items later.
                    if (!lowerSince.TryGetValue(tier, out float since))
                    {
                        lowerSince[tier] = Time.time;
                        // The first tick below the matched count only records the time; the loss
                        // is accepted at a later tick once more than 5 seconds have passed.
                        continue;
                    }

                    if (Time.time - since > ForgetLossAfter)
                    {
                        matched[tier] = wanted;
                        lowerSince.Remove(tier);
                    }
                }
                else
                {
                    lowerSince.Remove(tier);
                }
            }
        }

        private void GiveRandom(Inventory bot, ItemTier tier, int count)
        {
            pool.Clear();
            List<PickupIndex> drops = DropList(tier);
            if (drops != null)
            {
                foreach (PickupIndex pickup in drops)
                {
                    PickupDef def = PickupCatalog.GetPickupDef(pickup);
                    if (def != null && def.itemIndex != ItemIndex.None && IsAllowed(def.itemIndex))
                    {
                        pool.Add(def.itemIndex);
                    }
                }
            }

            // An empty droplist for a tier draws nothing, yet matched is still raised, so those
            // items are not owed later.
            if (pool.Count == 0)
            {
                return;
            }

            //Draws with replacement, one item at a time.
            for (int i = 0; i < count; i++)
            {
                bot.GiveItemPermanent(pool[Random.Range(0, pool.Count)], 1);
            }
        }

        //A run's droplists are the real pool, so void items and stage restrictions are already
        //accounted for.
        private static List<PickupIndex> DropList(ItemTier tier)
        {
            Run run = Run.instance;
            // Tiers without a droplist return null, and the caller gives nothing for them.
            switch (tier)
            {
                case ItemTier.Tier1: return run.availableTier1DropList;
                case ItemTier.Tier2: return run.availableTier2DropList;
                case ItemTier.Tier3: return run.availableTier3DropList;
                case ItemTier.Boss: return run.availableBossDropList;
                case ItemTier.Lunar: return run.availableLunarItemDropList;
                case ItemTier.VoidTier1: return run.availableVoidTier1DropList;
                case ItemTier.VoidTier2: return run.availableVoidTier2DropList;
                case ItemTier.VoidTier3: return run.availableVoidTier3DropList;
                case ItemTier.VoidBoss: return run.availableVoidBossDropList;
                default: return null;
            }
        }
    }
}
