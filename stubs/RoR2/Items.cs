// Stand-in for the game's items (RoR2.ItemDef, ItemCatalog, RoR2Content/DLC1Content.Items,
// PickupCatalog, Inventory): the fixed item table of StubContent and permanent item stacks.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    public enum ItemIndex
    {
        None = -1,
    }

    public enum ItemTier
    {
        Tier1,
        Tier2,
        Tier3,
        Lunar,
        Boss,
        NoTier,
        VoidTier1,
        VoidTier2,
        VoidTier3,
        VoidBoss,
    }

    public enum ItemTag
    {
        WorldUnique,
        CannotSteal,
        CannotCopy,
        OnStageBeginEffect,
        ObliterationRelated,
        SoulbindsWhenGained,
    }

    public class ItemDef : Object
    {
        public ItemIndex itemIndex;
        public ItemTier tier;
        public bool hidden;
        public ItemTag[] tags;

        public bool ContainsTag(ItemTag tag) => Array.IndexOf(tags, tag) >= 0;
    }

    public static class ItemCatalog
    {
        public static int itemCount => StubContent.Items.Count;

        /// <summary>
        /// An index outside the table, None (-1) among them, throws here; the game's catalog gives
        /// null for it.
        /// </summary>
        public static ItemDef GetItemDef(ItemIndex index) => StubContent.Items[(int)index];

        // Host: the index of the item with this name, or None.
        public static ItemIndex FindItemIndex(string name)
        {
            ItemDef def = StubContent.Items.Find(d => d.name == name);
            return def ? def.itemIndex : ItemIndex.None;
        }
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static ItemDef ExtraLife => Named("ExtraLife");
            public static ItemDef ExtraLifeConsumed => Named("ExtraLifeConsumed");
            public static ItemDef MinionLeash => Named("MinionLeash");

            internal static ItemDef Named(string name) => ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex(name));
        }
    }

    public static class DLC1Content
    {
        public static class Items
        {
            public static ItemDef ExtraLifeVoid => RoR2Content.Items.Named("ExtraLifeVoid");
            public static ItemDef ExtraLifeVoidConsumed => RoR2Content.Items.Named("ExtraLifeVoidConsumed");
        }
    }

    // One pickup per item, with the same number.
    public struct PickupIndex
    {
        public readonly int value;

        public PickupIndex(int value)
        {
            this.value = value;
        }
    }

    public class PickupDef
    {
        public ItemIndex itemIndex;
    }

    public static class PickupCatalog
    {
        public static PickupDef GetPickupDef(PickupIndex index)
        {
            // Builds a new def holding only the item index, and never gives null, even for a
            // number past the item table. The game's catalog hands out its stored defs and gives
            // null for an index out of range.
            return new PickupDef { itemIndex = (ItemIndex)index.value };
        }
    }

    public class Inventory : MonoBehaviour
    {
        // Made on first use, so each copy of a prefab gets its own.
        private int[] stacks;

        private int[] Stacks => stacks ?? (stacks = new int[ItemCatalog.itemCount]);

        public int GetItemCountPermanent(ItemIndex index) => Stacks[(int)index];

        public void GiveItemPermanent(ItemIndex index, int count = 1)
        {
            Stacks[(int)index] += count;
        }

        // No stack goes below zero (the host's part may take more than there is).
        public void RemoveItemPermanent(ItemIndex index, int count = 1)
        {
            Stacks[(int)index] = Math.Max(0, Stacks[(int)index] - count);
        }

        public void AddItemsFrom(Inventory other, Func<ItemIndex, bool> filter)
        {
            for (int i = 0; i < ItemCatalog.itemCount; i++)
            {
                var index = (ItemIndex)i;
                if (filter(index))
                {
                    GiveItemPermanent(index, other.GetItemCountPermanent(index));
                }
            }
        }
    }
}
