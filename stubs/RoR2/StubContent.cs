// Stand-in for the game's content packs: the fixed, small set of items, survivors (body and AI
// master prefabs, skins, skill families) and language strings the catalogs answer from. Built
// once, in code, with no art (no icons or portraits, so the panel shows names); prefabs live outside
// the scene, so resets and scene loads leave them.
using System.Collections.Generic;
using RoR2.CharacterAI;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    internal static class StubContent
    {
        internal static readonly List<ItemDef> Items = new List<ItemDef>();
        internal static readonly List<SurvivorDef> Survivors = new List<SurvivorDef>();
        internal static readonly List<GameObject> Bodies = new List<GameObject>();
        internal static readonly Dictionary<BodyIndex, SkinDef[]> Skins = new Dictionary<BodyIndex, SkinDef[]>();
        internal static readonly List<GameObject> Masters = new List<GameObject>();
        internal static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
        internal static readonly GameObject TeleportEffect = StubEngine.NewPrefab("TeleportEffect");

        static StubContent()
        {
            // Items: name, tier, hidden, tags.
            Item("Syringe", ItemTier.Tier1);
            Item("Hoof", ItemTier.Tier1);
            Item("Crowbar", ItemTier.Tier1);
            Item("TreasureCache", ItemTier.Tier1, false, ItemTag.CannotCopy);
            Item("BoostHp", ItemTier.Tier1, true); // hidden, although it has a tier
            Item("Missile", ItemTier.Tier2);
            Item("Feather", ItemTier.Tier2);
            Item("ChainLightning", ItemTier.Tier2);
            Item("RegeneratingScrap", ItemTier.Tier2, false, ItemTag.OnStageBeginEffect);
            Item("Behemoth", ItemTier.Tier3);
            Item("Clover", ItemTier.Tier3);
            Item("ExtraLife", ItemTier.Tier3);
            Item("CaptainDefenseMatrix", ItemTier.Tier3, false, ItemTag.CannotSteal);
            Item("Knurl", ItemTier.Boss);
            Item("BeetleGland", ItemTier.Boss);
            Item("Pearl", ItemTier.Boss, false, ItemTag.WorldUnique);
            Item("LunarDagger", ItemTier.Lunar);
            Item("ShieldOnly", ItemTier.Lunar);
            Item("LunarTrinket", ItemTier.Lunar, false, ItemTag.ObliterationRelated);
            Item("LunarSoulbind", ItemTier.Lunar, false, ItemTag.SoulbindsWhenGained);
            Item("BleedOnHitVoid", ItemTier.VoidTier1);
            Item("CritGlassesVoid", ItemTier.VoidTier1);
            Item("ChainLightningVoid", ItemTier.VoidTier2);
            Item("MissileVoid", ItemTier.VoidTier2);
            Item("CloverVoid", ItemTier.VoidTier3);
            Item("ExtraLifeVoid", ItemTier.VoidTier3);
            Item("VoidMegaCrabItem", ItemTier.VoidBoss);
            Item("ExtraLifeConsumed", ItemTier.NoTier);
            Item("ExtraLifeVoidConsumed", ItemTier.NoTier);
            Item("TonicAffliction", ItemTier.NoTier);
            Item("MinionLeash", ItemTier.NoTier, true);

            Strings["LOADOUT_SKILL_PRIMARY"] = "Primary";
            Strings["LOADOUT_SKILL_SECONDARY"] = "Secondary";
            Strings["LOADOUT_SKILL_UTILITY"] = "Utility";
            Strings["LOADOUT_SKILL_SPECIAL"] = "Special";
            Strings["LOADOUT_SKILL_MISC"] = "Misc";
            Strings["LOADOUT_PASSIVE"] = "Passive";

            // Survivors: name, display name and subtitle (null: no translation), colour, skins,
            // then skill slots as "Kind=Variant|Variant"; "Kind@TOKEN=…" titles a slot, "Kind!=…"
            // hides it from the loadout.
            Survivor("Commando", "Commando", "Soldier", new Color32(233, 165, 87, 255), "Default|Hornet",
                "Primary=Double Tap", "Secondary=Phase Round|Phase Blast", "Utility=Tactical Dive", "Special=Suppressive Fire");
            Survivor("Huntress", "Huntress", "Eagle Eye", new Color32(214, 64, 64, 255), "Default|Arctic",
                "Primary=Strafe|Flurry", "Secondary=Laser Glaive", "Utility=Blink|Phase Blink", "Special=Arrow Rain|Ballista");
            Survivor("Bandit2", "Bandit", "Wanted Outlaw", new Color32(142, 110, 90, 255), "Default",
                "Primary=Burst|Blast", "Secondary=Serrated Dagger", "Utility=Smoke Bomb", "Special=Lights Out|Desperado");
            Survivor("Toolbot", "MUL-T", "Hauler", new Color32(214, 196, 76, 255), "Default",
                "Primary=Auto-Nailgun|Rebar Puncher", "Secondary=Blast Canister", "Utility=Transport Mode", "Special=Retool");
            Survivor("Engi", "Engineer", "Inventor", new Color32(126, 79, 176, 255), "Default",
                "Primary=Bouncing Grenades", "Secondary=Pressure Mines|Spider Mines", "Utility=Bubble Shield", "Special=Gauss Turret|Carbonizer Turret");
            Survivor("Mage", "Artificer", "Arcane Engineer", new Color32(247, 193, 253, 255), "Default",
                "Primary=Flame Bolt|Plasma Bolt", "Secondary=Charged Nano-Bomb", "Utility=Snapfreeze", "Special=Flamethrower|Ion Surge");
            Survivor("Merc", "Mercenary", "Lone Warrior", new Color32(66, 132, 184, 255), "Default",
                "Primary=Laser Sword", "Secondary=Whirlwind|Rising Thunder", "Utility=Blinding Assault", "Special=Eviscerate");
            Survivor("Treebot", "REX", "Ecological Weapon", new Color32(140, 181, 76, 255), "Default",
                "Primary=DIRECTIVE: Inject", "Secondary=DIRECTIVE: Drill|Seed Barrage", "Utility=DIRECTIVE: Disperse", "Special=Tangling Growth");
            Survivor("Loader", "Loader", "Gauntlet Guardian", new Color32(235, 202, 70, 255), "Default",
                "Primary=Knuckleboom", "Secondary=Grapple Fist|Spiked Fist", "Utility=Charged Gauntlet", "Special=M551 Pylon");
            Survivor("Croco", "Acrid", "Feral Experiment", new Color32(194, 255, 118, 255), "Default",
                "Misc@LOADOUT_PASSIVE=Poison|Blight", "Primary=Vicious Wounds", "Secondary=Neurotoxin|Ravenous Bite", "Utility=Caustic Leap", "Special=Epidemic");
            Survivor("Captain", "Captain", "Defender of the Stars", new Color32(230, 100, 80, 255), "Default",
                "Primary=Vulcan Shotgun", "Secondary=Power Tazer", "Utility=Orbital Probe", "Special=Orbital Supply Beacon", "Misc!=Beacon Healing|Beacon Shocking");
            Survivor("Heretic", "Heretic", "Lunar Abomination", new Color32(53, 89, 209, 255), "Default",
                "Primary=Hungering Gaze", "Secondary=Slicing Maelstrom", "Utility=Shadowfade", "Special=Ruin").hidden = true;
            Survivor("Railgunner", "Railgunner", "Sniper", new Color32(166, 132, 226, 255), "Default",
                "Primary=M99 Sniper", "Secondary=M2 Smart Rounds", "Utility=Concussion Device", "Special=Supercharge|Cryocharge").requiredExpansion = "DLC1";
            Survivor("VoidSurvivor", "Void Fiend", "Corrupted Wanderer", new Color32(204, 122, 229, 255), "Default",
                "Primary=Drown", "Secondary=Flood", "Utility=Trespass", "Special=Suppress").requiredExpansion = "DLC1";
            Survivor("Seeker", "Seeker", "Blind Pilgrim", new Color32(61, 173, 176, 255), "Default",
                "Primary=Spirit Punch", "Secondary=Unseen Hand", "Utility=Sojourn", "Special=Meditate").requiredExpansion = "DLC2";
            Survivor("Chef", "CHEF", "Culinary Bot", new Color32(255, 255, 255, 255), "Default",
                "Primary=Dice", "Secondary=Sear", "Utility=Roll", "Special=Yes, Chef!").requiredExpansion = "DLC2";
            Survivor("FalseSon", "False Son", "Lunar Heir", new Color32(135, 116, 182, 255), "Default",
                "Primary=Club of the Forsaken", "Secondary=Lunar Spikes", "Utility=Step of the Brother", "Special=Laser of the Father").requiredExpansion = "DLC2";
            // A modded survivor: no translations, no colour of its own and no AI master.
            Survivor("Enforcer", null, null, new Color(0f, 0f, 0f, 0f), "Default",
                "Primary=Riot Shotgun", "Secondary=Shield Bash", "Utility=Tear Gas", "Special=Protect and Serve");

            foreach (SurvivorDef def in Survivors)
            {
                if (def.cachedName != "Enforcer")
                {
                    AiMaster(def);
                }
            }

            Bodies[(int)BodyOf("Toolbot")].GetComponent<CharacterBody>().hullClassification = HullClassification.Golem;

            // Huntress doppelgangers swap two of her skills.
            var doppelganger = Bodies[(int)BodyOf("Huntress")].AddComponent<DoppelgangerSkillOverride>();
            doppelganger.newSecondarySkill = Skill("Huntress", "Glaive Volley");
            doppelganger.newSpecialSkill = Skill("Huntress", "Ballista");
        }

        private static void Item(string name, ItemTier tier, bool hidden = false, params ItemTag[] tags)
        {
            Items.Add(new ItemDef { name = name, itemIndex = (ItemIndex)Items.Count, tier = tier, hidden = hidden, tags = tags });
        }

        private static BodyIndex BodyOf(string survivor) => Survivors.Find(def => def.cachedName == survivor).bodyPrefab.GetComponent<CharacterBody>().bodyIndex;

        // A skill def named after its survivor and display name.
        private static SkillDef Skill(string survivor, string display)
        {
            // Joins the survivor with the letters and digits of the display name: Commando with
            // Double Tap gives CommandoDoubleTap and the token SKILL_COMMANDODOUBLETAP_NAME. The
            // game's skill defs carry their own names and tokens, such as COMMANDO_PRIMARY_NAME.
            string skillName = survivor + new string(System.Array.FindAll(display.ToCharArray(), char.IsLetterOrDigit));
            string token = "SKILL_" + skillName.ToUpperInvariant();
            Strings[token + "_NAME"] = display;
            Strings[token + "_DESC"] = "Uses <style=cIsDamage>" + display + "</style>.";
            return new SkillDef { name = skillName, skillName = skillName, skillNameToken = token + "_NAME", skillDescriptionToken = token + "_DESC" };
        }

        private static SurvivorDef Survivor(string name, string display, string subtitle, Color color, string skins, params string[] slots)
        {
            string prefix = name.ToUpperInvariant() + "_BODY";
            if (display != null)
            {
                Strings[prefix + "_NAME"] = display;
                Strings[prefix + "_SUBTITLE"] = subtitle;
            }

            GameObject prefab = StubEngine.NewPrefab(name + "Body");
            var body = prefab.AddComponent<CharacterBody>();
            body.bodyIndex = (BodyIndex)Bodies.Count;
            body.subtitleNameToken = prefix + "_SUBTITLE";
            prefab.AddComponent<HealthComponent>();
            var locator = prefab.AddComponent<SkillLocator>();
            Bodies.Add(prefab);

            foreach (string spec in slots)
            {
                string[] parts = spec.Split('=');
                string kind = parts[0].TrimEnd('!');
                string title = null;
                if (kind.Contains("@"))
                {
                    title = kind.Substring(kind.IndexOf('@') + 1);
                    kind = kind.Substring(0, kind.IndexOf('@'));
                }
                string[] names = parts[1].Split('|');
                var variants = new SkillFamily.Variant[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    variants[i].skillDef = Skill(name, names[i]);
                }

                var slot = prefab.AddComponent<GenericSkill>();
                slot.skillFamily = new SkillFamily { name = name + kind + "Family", variants = variants };
                slot.baseSkill = variants[0].skillDef;
                slot.hideInLoadoutSelect = parts[0].EndsWith("!");
                slot.loadoutTitleToken = title;
                switch (kind)
                {
                    case "Primary": locator.primary = slot; break;
                    case "Secondary": locator.secondary = slot; break;
                    case "Utility": locator.utility = slot; break;
                    case "Special": locator.special = slot; break;
                }
            }

            string[] skinNames = skins.Split('|');
            var skinDefs = new SkinDef[skinNames.Length];
            for (int i = 0; i < skinNames.Length; i++)
            {
                string token = "SKIN_" + name.ToUpperInvariant() + "_" + i;
                Strings[token] = skinNames[i];
                skinDefs[i] = new SkinDef { name = "skin" + name + skinNames[i], nameToken = token };
            }
            Skins[body.bodyIndex] = skinDefs;

            var def = new SurvivorDef
            {
                name = name,
                cachedName = name,
                bodyPrefab = prefab,
                displayNameToken = prefix + "_NAME",
                primaryColor = color,
            };
            Survivors.Add(def);
            return def;
        }

        // An AI master for the survivor's body, with monster drivers of its own.
        private static void AiMaster(SurvivorDef def)
        {
            GameObject prefab = StubEngine.NewPrefab(def.cachedName + "MonsterMaster");
            prefab.AddComponent<CharacterMaster>().bodyPrefab = def.bodyPrefab;
            prefab.AddComponent<Inventory>();
            prefab.AddComponent<MinionOwnership>();
            prefab.AddComponent<EntityStateMachine>();
            prefab.AddComponent<BaseAI>();
            Driver(prefab, "UseSpecial", AISkillDriver.TargetType.CurrentEnemy);
            Driver(prefab, "UseSecondary", AISkillDriver.TargetType.CurrentEnemy);
            Driver(prefab, "UseUtility", AISkillDriver.TargetType.CurrentEnemy);
            Driver(prefab, "UsePrimary", AISkillDriver.TargetType.CurrentEnemy);
            Driver(prefab, "ReturnToLeader", AISkillDriver.TargetType.CurrentLeader);
            Driver(prefab, "ChaseEnemy", AISkillDriver.TargetType.CurrentEnemy);
            Masters.Add(prefab);
        }

        // Of a monster's drivers only the name and the target are read: the plug-in drops those
        // that follow the leader.
        private static void Driver(GameObject master, string name, AISkillDriver.TargetType target)
        {
            var driver = master.AddComponent<AISkillDriver>();
            driver.customName = name;
            driver.moveTargetType = target;
        }
    }
}
