/*
 * Binds every mod setting to the BepInEx config file and keeps one BotSlot per possible bot, each
 * under its own "Bot N" section. Bind must run once before anything reads the static entries or
 * Slots, since they stay null until then. After the slots exist, it looks for a legacy single-bot
 * "[Bot]" section in the raw file text, copies its values into slot 1 and the general entries,
 * then removes it and saves once. BotSlot holds a bot's survivor, skin, skills and item mode. It
 * turns the comma-separated skills text into skill variants and a Loadout for spawning.
 */
using System;
using System.IO;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace FakeFriend
{
    /// <summary>
    /// Which build each bot spawns with.
    /// </summary>
    internal static class BotSettings
    {
        /// <summary>
        /// Size of Slots, so the sections run from "Bot 1" to "Bot 4".
        /// </summary>
        public const int MaxBots = 4;

        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<float> RespawnDelay;
        public static ConfigEntry<float> LeashDistance;
        public static ConfigEntry<float> TeleportDistance;
        public static ConfigEntry<KeyboardShortcut> PanelKey;
        public static ConfigEntry<float> UiScale;

        /// <summary>
        /// Fixed slots, even while empty, so a bot keeps its own section in the
        /// config file once it has been used.
        /// </summary>
        public static BotSlot[] Slots;

        /// <summary>
        /// Order matters: Enabled and RespawnDelay must be bound before the migration, because Take
        /// uses their current values as fallbacks. Slots must exist because the migration writes
        /// into Slots[0].
        /// </summary>
        public static void Bind(ConfigFile config)
        {
            Enabled = config.Bind("General", "Enabled", true,
                "Main switch for all FakeFriends. Off = no bots join, without losing their setup.");
            // A value of 0 is the special case; FakeBot only starts a respawn timer when this is
            // above 0.
            RespawnDelay = config.Bind("General", "Respawn delay", 0f, new ConfigDescription(
                "Seconds until a dead bot comes back. 0 = it waits for the next stage, like a real co-op player.",
                new AcceptableValueRange<float>(0f, 600f)));
            PanelKey = config.Bind("General", "Panel key", new KeyboardShortcut(KeyCode.F6),
                "Opens the FakeFriend menu during a run. The FakeFriend button in the top-right corner (character select, pause menu) does the same.");
            UiScale = config.Bind("General", "UI scale", 1f, new ConfigDescription(
                "Menu size. 1 = sized for 1080p and scaled with your resolution.",
                new AcceptableValueRange<float>(0.5f, 2.5f)));

            LeashDistance = config.Bind("Behaviour", "Leash distance", 60f, new ConfigDescription(
                "If a bot gets further than this from you (meters) and has nothing to shoot, it runs back. At twice this distance it runs back even mid-fight.",
                new AcceptableValueRange<float>(15f, 200f)));
            TeleportDistance = config.Bind("Behaviour", "Teleport distance", 120f, new ConfigDescription(
                "If a bot stays further than this from you for a few seconds, it teleports next to you.",
                new AcceptableValueRange<float>(30f, 1000f)));

            Slots = new BotSlot[MaxBots];
            for (int i = 0; i < MaxBots; i++)
            {
                Slots[i] = new BotSlot(config, i);
            }

            MigrateSingleBotConfig(config);
        }

        /// <summary>
        /// Counts slots whose Active entry is true, reading Slots, so Bind must have run first.
        /// </summary>
        public static int ActiveCount
        {
            get
            {
                int count = 0;
                foreach (BotSlot slot in Slots)
                {
                    if (slot.Active.Value)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// A survivor with no body prefab is a placeholder, skip it.
        /// </summary>
        public static bool IsUsable(SurvivorDef def)
        {
            // Each operand uses Unity's implicit bool conversion, so a null or destroyed object,
            // or a body prefab without a CharacterBody, makes the survivor unusable.
            return def && def.bodyPrefab && def.bodyPrefab.GetComponent<CharacterBody>();
        }

        /// <summary>
        /// The older builds kept a single bot in a [Bot] section. Move that
        /// setup into slot 1 and drop the section.
        /// </summary>
        private static void MigrateSingleBotConfig(ConfigFile config)
        {
            string content;
            try
            {
                // A missing file reads as empty text, which contains no "[Bot]" and so skips the
                // migration.
                content = File.Exists(config.ConfigFilePath) ? File.ReadAllText(config.ConfigFilePath) : "";
            }
            catch (IOException)
            {
                return;
            }
            // Plain substring test: "[Bot 1]" does not match, because "[Bot]" needs the bracket
            // straight after "Bot".
            if (!content.Contains("[Bot]"))
            {
                return;
            }

            bool autoSave = config.SaveOnConfigSet;
            config.SaveOnConfigSet = false;

            BotSlot bot = Slots[0];
            // The migrated bot is marked active so the old setup stays in the team.
            bot.Active.Value = true;
            // The legacy Enabled value overwrites the general switch; if the old key is absent,
            // the current value comes back unchanged.
            Enabled.Value = Take(config, "Enabled", Enabled.Value);
            bot.Survivor.Value = Take(config, "Survivor", bot.Survivor.Value);
            bot.Skin.Value = Take(config, "Skin", bot.Skin.Value);
            bot.Skills.Value = Take(config, "Skills", bot.Skills.Value);
            bot.Items.Value = Take(config, "Items", bot.Items.Value);
            RespawnDelay.Value = Take(config, "Respawn delay", RespawnDelay.Value);

            config.SaveOnConfigSet = autoSave;
            config.Save();
        }

        /// <summary>
        /// Binding the legacy definition returns the value the file holds under [Bot] for this key,
        /// or the fallback when there is none. Removing the definition afterwards keeps it out of
        /// the next save, which is how the old section disappears.
        /// </summary>
        private static T Take<T>(ConfigFile config, string key, T fallback)
        {
            var definition = new ConfigDefinition("Bot", key);
            T value = config.Bind(definition, fallback).Value;
            config.Remove(definition);
            return value;
        }
    }

    /// <summary>
    /// One bot, everything that identifies it.
    /// </summary>
    internal sealed class BotSlot
    {
        public readonly int Index;
        public readonly ConfigEntry<bool> Active;
        public readonly ConfigEntry<string> Survivor;
        public readonly ConfigEntry<int> Skin;
        public readonly ConfigEntry<string> Skills;
        public readonly ConfigEntry<ItemMode> Items;

        public BotSlot(ConfigFile config, int index)
        {
            Index = index;
            // Index is zero-based and section names are one-based: index 0 becomes "Bot 1".
            string section = "Bot " + (index + 1);
            // Only the first slot defaults to active, so a fresh config starts with one bot.
            Active = config.Bind(section, "Active", index == 0,
                "Whether this bot is in your team. Add or remove bots in the FakeFriend menu.");
            Survivor = config.Bind(section, "Survivor", "Commando",
                "Internal name of the bot's survivor (SurvivorDef name, e.g. Commando, Huntress, Merc).");
            Skin = config.Bind(section, "Skin", 0,
                "Skin index of the bot's survivor (0 = default).");
            Skills = config.Bind(section, "Skills", "",
                "Skill variant per loadout slot, comma separated (e.g. 0,1,0,0). Empty = defaults.");
            Items = config.Bind(section, "Items", ItemMode.RandomSameTier,
                "CopyHost: same items as the host. RandomSameTier: a random item of the same rarity whenever the host gets one. None: no items.");
        }

        public string Name => "FakeFriend " + (Index + 1);

        /// <summary>
        /// FakeBot stores this at spawn time and compares it later to detect menu changes, e.g.
        /// "Commando|0|". Items is not part of it, so changing the item mode does not mark a bot
        /// outdated.
        /// </summary>
        public string Signature => $"{Survivor.Value}|{Skin.Value}|{Skills.Value}";

        /// <summary>
        /// Falls back twice: an unknown or unusable name such as a typo resolves to Commando. If
        /// Commando is unusable too, the catalog's default survivor is returned.
        /// </summary>
        public SurvivorDef ResolveSurvivor()
        {
            SurvivorDef def = SurvivorCatalog.FindSurvivorDef(Survivor.Value);
            if (BotSettings.IsUsable(def))
            {
                return def;
            }
            def = SurvivorCatalog.FindSurvivorDef("Commando");
            return BotSettings.IsUsable(def) ? def : SurvivorCatalog.defaultSurvivor;
        }

        /// <summary>
        /// Selecting a survivor resets that bot's build, exactly like the vanilla
        /// character select does for your own character.
        /// </summary>
        public void SelectSurvivor(SurvivorDef def)
        {
            // Re-selecting the current survivor returns early, so its skin and skills are not
            // wiped.
            if (!BotSettings.IsUsable(def) || def.cachedName == Survivor.Value)
            {
                return;
            }
            Survivor.Value = def.cachedName;
            Skin.Value = 0;
            Skills.Value = "";
        }

        /// <summary>
        /// Every comma token becomes one entry, and unparsable tokens become 0. "0,x,2" gives
        /// [0,0,2], and an empty string gives [0], because splitting "" yields one empty token.
        /// </summary>
        public uint[] ParseSkills()
        {
            var variants = new System.Collections.Generic.List<uint>();
            foreach (string token in (Skills.Value ?? "").Split(','))
            {
                variants.Add(uint.TryParse(token.Trim(), out uint variant) ? variant : 0);
            }
            return variants.ToArray();
        }

        /// <summary>
        /// Grows the list with zeros when needed: with "0,1", SetSkill(3, 2) resizes to four
        /// entries and stores "0,1,0,2".
        /// </summary>
        public void SetSkill(int slot, uint variant)
        {
            uint[] variants = ParseSkills();
            if (variants.Length <= slot)
            {
                Array.Resize(ref variants, slot + 1);
            }
            variants[slot] = variant;
            Skills.Value = string.Join(",", Array.ConvertAll(variants, v => v.ToString()));
        }

        /// <summary>
        /// Slots beyond the stored list read as variant 0, the default.
        /// </summary>
        public uint GetSkill(int slot)
        {
            uint[] variants = ParseSkills();
            return slot < variants.Length ? variants[slot] : 0;
        }

        /// <summary>
        /// The loadout a dummy client would pick in the character select, with the
        /// bot's skills and skin applied on top.
        /// </summary>
        public Loadout BuildLoadout(SurvivorDef def)
        {
            // A body missing from the catalog gets an empty loadout, so the game's defaults apply.
            var loadout = new Loadout();
            BodyIndex bodyIndex = BodyCatalog.FindBodyIndex(def.bodyPrefab);
            if (bodyIndex == BodyIndex.None)
            {
                return loadout;
            }

            int skinCount = SkinCatalog.GetBodySkinCount(bodyIndex);
            // Skin 0 is the default and needs no call; indexes at or beyond the body's skin count
            // are ignored.
            if (Skin.Value > 0 && Skin.Value < skinCount)
            {
                loadout.bodyLoadoutManager.SetSkinIndex(bodyIndex, (uint)Skin.Value);
            }

            GenericSkill[] slots = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex) ?? Array.Empty<GenericSkill>();
            uint[] variants = ParseSkills();
            // Only slots present in both the body and the list are set. Any variant index outside
            // its family is skipped and stays at default. For example, "0,5" against a second
            // family with 2 variants sets slot 0 only.
            for (int i = 0; i < slots.Length && i < variants.Length; i++)
            {
                var family = slots[i] ? slots[i].skillFamily : null;
                if (family && variants[i] < family.variants.Length)
                {
                    loadout.bodyLoadoutManager.SetSkillVariant(bodyIndex, i, variants[i]);
                }
            }
            return loadout;
        }
    }
}
