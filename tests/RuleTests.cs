/*
 * Unit tests for the FakeFriend rules: slot settings and loadouts, config migration, the item
 * modes, join, teleport and respawn timing, status text, AI driver setup, localisation, the
 * survivor panel, input capture and the input blocker. Most tests open a Host in a using block,
 * passing config text, drive game and engine time through StubGame and StubEngine, then assert on
 * settings, inventories or bots. Tests that change shared catalog objects (survivor prefabs,
 * hidden flags) put them back in a finally block, because other tests read the same catalogs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using EntityStates.AI.Walker;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace FakeFriend.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// The lobby panel shows this text, so its presence is how the tests tell whether that
        /// panel is on screen.
        /// </summary>
        private const string HoverHint = "Hover over something to see what it is.";

        /// <summary>
        /// ParseSkills turns an empty or unreadable entry into 0: "" gives [0], and "1,x,2" gives
        /// [1,0,2]. SetSkill pads with zeros up to the index it writes, so SetSkill(3, 1) on "0"
        /// gives "0,0,0,1".
        /// </summary>
        [Fact]
        public void SkillsReadBadTokensAsDefaultAndGrowWithZeros()
        {
            using (new Host())
            {
                BotSlot slot = BotSettings.Slots[1];
                slot.Skills.Value = "";
                Assert.Equal(new uint[] { 0 }, slot.ParseSkills());
                slot.Skills.Value = "1,x,2";
                Assert.Equal(new uint[] { 1, 0, 2 }, slot.ParseSkills());
                slot.Skills.Value = "0";
                slot.SetSkill(3, 1);
                Assert.Equal("0,0,0,1", slot.Skills.Value);
                // Writing inside the existing length only replaces that entry and keeps the
                // trailing 1.
                slot.SetSkill(1, 2);
                Assert.Equal("0,2,0,1", slot.Skills.Value);
            }
        }

        /// <summary>
        /// Values the body can take are applied, and ones it can't take fall back to index 0
        /// without failing the whole loadout.
        /// </summary>
        [Fact]
        public void LoadoutLeavesAnOutOfRangeSkinOrVariantAtItsDefault()
        {
            using (new Host())
            {
                BotSlot slot = BotSettings.Slots[0];
                SurvivorDef commando = SurvivorCatalog.FindSurvivorDef("Commando");
                BodyIndex body = BodyCatalog.FindBodyIndex(commando.bodyPrefab);
                slot.Skin.Value = 1;
                slot.Skills.Value = "0,1";
                Loadout.BodyLoadoutManager chosen = slot.BuildLoadout(commando).bodyLoadoutManager;
                Assert.Equal((1u, 1u), (chosen.GetSkinIndex(body), chosen.GetSkillVariant(body, 1)));

                // Commando has two skins, two variants in slot 1 and four slots.
                slot.Skin.Value = 2;
                // Skin 2 and variant 2 are past Commando's ranges. The fifth entry names a fifth
                // slot, which doesn't exist, and must not make the build throw.
                slot.Skills.Value = "0,2,0,0,1";
                chosen = slot.BuildLoadout(commando).bodyLoadoutManager;
                Assert.Equal((0u, 0u), (chosen.GetSkinIndex(body), chosen.GetSkillVariant(body, 1)));
            }
        }

        /// <summary>
        /// Loader resolves to itself while usable, and each unusable case below falls back to
        /// Commando by cachedName.
        /// </summary>
        [Fact]
        public void AnUnknownOrUnusableSurvivorResolvesToCommando()
        {
            using (new Host())
            {
                BotSlot slot = BotSettings.Slots[0];
                SurvivorDef loader = SurvivorCatalog.FindSurvivorDef("Loader");
                GameObject body = loader.bodyPrefab;
                // The catalog's SurvivorDef is shared with other tests, so the finally block
                // restores its prefab even when an assert fails.
                try
                {
                    slot.Survivor.Value = "Loader";
                    Assert.Same(loader, slot.ResolveSurvivor());
                    // Unusable: a prefab without a CharacterBody, then no prefab at all.
                    loader.bodyPrefab = MasterCatalog.FindMasterPrefab("LoaderMonsterMaster");
                    Assert.Equal("Commando", slot.ResolveSurvivor().cachedName);
                    loader.bodyPrefab = null;
                    Assert.Equal("Commando", slot.ResolveSurvivor().cachedName);
                    slot.Survivor.Value = "Nobody";
                    Assert.Equal("Commando", slot.ResolveSurvivor().cachedName);
                }
                finally
                {
                    loader.bodyPrefab = body;
                }
            }
        }

        /// <summary>
        /// A different survivor clears the skin to 0 and the skills to "", because the old indices
        /// belong to another body. Reselecting the same one keeps them.
        /// </summary>
        [Fact]
        public void PickingAnotherSurvivorResetsTheBuildButPickingTheSameOneDoesNot()
        {
            using (new Host())
            {
                BotSlot slot = BotSettings.Slots[0];
                slot.Skin.Value = 1;
                slot.Skills.Value = "0,1";
                slot.SelectSurvivor(SurvivorCatalog.FindSurvivorDef("Commando"));
                Assert.Equal((1, "0,1"), (slot.Skin.Value, slot.Skills.Value));
                slot.SelectSurvivor(SurvivorCatalog.FindSurvivorDef("Huntress"));
                Assert.Equal(("Huntress", 0, ""), (slot.Survivor.Value, slot.Skin.Value, slot.Skills.Value));
            }
        }

        /// <summary>
        /// The first host has no [Bot] section, so [Bot 1] is read as written and Active stays
        /// false.
        /// </summary>
        [Fact]
        public void MigrationMovesOnlyAnOldBotSectionIntoBotOne()
        {
            using (new Host("[Bot 1]\nActive = false\nSurvivor = Huntress\n"))
            {
                Assert.False(BotSettings.Slots[0].Active.Value);
            }
            // With a [Bot] section, its keys land in Bot 1 and Respawn delay moves to the global
            // setting. [General] is left alone.
            using (var host = new Host("[General]\nEnabled = false\n\n[Bot 1]\nActive = false\nSkin = 1\n\n"
                                       + "[Bot]\nSurvivor = Merc\nItems = None\nRespawn delay = 12\n"))
            {
                BotSlot slot = BotSettings.Slots[0];
                // Bot 1 comes out active although its own section says false. Skin keeps the value
                // from [Bot 1] because [Bot] has no Skin key.
                Assert.True(slot.Active.Value);
                Assert.Equal(("Merc", ItemMode.None, 12f), (slot.Survivor.Value, slot.Items.Value, BotSettings.RespawnDelay.Value));
                Assert.Equal((1, "", false), (slot.Skin.Value, slot.Skills.Value, BotSettings.Enabled.Value));
                // The old section is removed from the written config, while its values remain
                // under the new section.
                Assert.DoesNotContain("[Bot]", host.Config);
                Assert.Contains("Survivor = Merc", host.Config);
            }
        }

        /// <summary>
        /// The first list holds items the rules reject, and the second holds items they accept. The
        /// second includes Lunar and Void items, so the check is not simply a tier filter. The item
        /// name serves as the assert message, which shows which entry failed.
        /// </summary>
        [Fact]
        public void OnlyPlainTieredItemsAreAllowed()
        {
            foreach (string name in new[] { "BoostHp", "TonicAffliction", "TreasureCache", "RegeneratingScrap", "CaptainDefenseMatrix",
                "Pearl", "LunarTrinket", "LunarSoulbind", "ExtraLife", "ExtraLifeConsumed", "ExtraLifeVoid", "ExtraLifeVoidConsumed" })
            {
                Assert.False(BotItems.IsAllowed(ItemCatalog.FindItemIndex(name)), name);
            }
            foreach (string name in new[] { "Syringe", "Missile", "Behemoth", "Knurl", "LunarDagger", "BleedOnHitVoid",
                "ChainLightningVoid", "CloverVoid", "VoidMegaCrabItem" })
            {
                Assert.True(BotItems.IsAllowed(ItemCatalog.FindItemIndex(name)), name);
            }
        }

        /// <summary>
        /// CopyHost copies only allowed items: 2 Syringes come across, but the Pearl and the
        /// ExtraLife do not.
        /// </summary>
        [Fact]
        public void CopyMineMirrorsAllowedItemsAndTheirLosses()
        {
            using (new Host("[Bot 1]\nItems = CopyHost\n"))
            {
                Host.StartRun();
                Inventory mine = Host.HostMaster.inventory, its = Host.Bot(1).inventory;
                Give(mine, "Syringe", 2);
                Give(mine, "Pearl", 1);
                Give(mine, "ExtraLife", 1);
                // Waits of 0.6 s give the periodic inventory sync time to run once before the
                // check.
                StubEngine.Wait(0.6f);
                Assert.Equal((2, 0, 0), (Count(its, "Syringe"), Count(its, "Pearl"), Count(its, "ExtraLife")));
                // A host loss is mirrored: 2 becomes 1 on the bot.
                mine.RemoveItemPermanent(ItemCatalog.FindItemIndex("Syringe"), 1);
                StubEngine.Wait(0.6f);
                Assert.Equal(1, Count(its, "Syringe"));
            }
        }

        /// <summary>
        /// Random mode tracks how many items of each tier the host holds and draws the difference
        /// from the run's drop list.
        /// </summary>
        [Fact]
        public void RandomItemsDrawTheTierDifferenceFromTheDropListAndAcceptALossAfterFiveSeconds()
        {
            using (new Host())
            {
                Host.StartRun();
                Inventory mine = Host.HostMaster.inventory, its = Host.Bot(1).inventory;
                // TreasureCache is disallowed, so every tier 1 draw must land on Crowbar.
                Run.instance.availableTier1DropList = new List<PickupIndex> { Pickup("TreasureCache"), Pickup("Crowbar") };
                Give(mine, "Hoof", 3);
                Give(mine, "Pearl", 1);
                StubEngine.Wait(0.6f);
                // 3 Hooves give 3 Crowbars. The disallowed Pearl adds nothing to the Boss tier.
                Assert.Equal((3, 3, 0), (Count(its, "Crowbar"), Host.TierCount(its, ItemTier.Tier1), Host.TierCount(its, ItemTier.Boss)));
                // Host goes from 3 to 5 tier 1 items, so 2 more are drawn, for 5.
                Give(mine, "Hoof", 2);
                StubEngine.Wait(0.6f);
                Assert.Equal(5, Host.TierCount(its, ItemTier.Tier1));

                // A dip shorter than 5 s still counts as matched, so getting the items back draws nothing.
                Take(mine, "Hoof", 4);
                StubEngine.Wait(4.5f);
                Give(mine, "Hoof", 4);
                StubEngine.Wait(1f);
                Assert.Equal(5, Host.TierCount(its, ItemTier.Tier1));

                // After 6 s the loss is accepted: the baseline falls to 1 and the bot keeps its 5
                // items. One more Hoof makes the host 2 against a baseline of 1, so one item is
                // drawn and the bot has 6.
                Take(mine, "Hoof", 4);
                StubEngine.Wait(6f);
                Give(mine, "Hoof", 1);
                StubEngine.Wait(0.6f);
                Assert.Equal(6, Host.TierCount(its, ItemTier.Tier1));
            }
        }

        /// <summary>
        /// None removes allowed items from the bot, here the 2 Syringes, and leaves disallowed ones
        /// such as the Pearl and the ExtraLife.
        /// </summary>
        [Fact]
        public void NoneStripsOnlyAllowedItemsAndLeavingItCreditsMine()
        {
            using (new Host("[Bot 1]\nItems = None\n"))
            {
                Host.StartRun();
                Inventory mine = Host.HostMaster.inventory, its = Host.Bot(1).inventory;
                Give(mine, "Hoof", 3);
                Give(its, "Syringe", 2);
                Give(its, "Pearl", 1);
                Give(its, "ExtraLife", 1);
                StubEngine.Wait(0.6f);
                Assert.Equal((0, 1, 1), (Count(its, "Syringe"), Count(its, "Pearl"), Count(its, "ExtraLife")));

                // When the bot switches to Random, the host's 3 existing Hooves count as already
                // matched, so nothing is drawn until the host gains more.
                BotSettings.Slots[0].Items.Value = ItemMode.RandomSameTier;
                StubEngine.Wait(0.6f);
                Assert.Equal(0, Host.TierCount(its, ItemTier.Tier1));
                Give(mine, "Hoof", 1);
                StubEngine.Wait(0.6f);
                Assert.Equal(1, Host.TierCount(its, ItemTier.Tier1));
            }
        }

        /// <summary>
        /// Bot 3 is set active, and Bot 1 appears to be active by default.
        /// </summary>
        [Fact]
        public void BotsJoinAfterOneSecondPlusTheirStaggerOfAHostOutOfVehicles()
        {
            using (new Host("[Bot 3]\nActive = true\n"))
            {
                StubGame.StartRun();
                StubEngine.Wait(0.9f);
                // The host rides a seat for 1 s after 0.9 s of run time.
                Host.HostBody.currentVehicle = new GameObject("Seat").AddComponent<VehicleSeat>();
                StubEngine.Wait(1f);
                // If the 0.9 s before the seat were added to the time after it, Bot 1 would
                // already be present at the next check. The null shows the join timer restarts
                // once the host leaves the vehicle.
                Host.HostBody.currentVehicle = null;
                StubEngine.Wait(0.9f);
                // Bot 1 is absent at 0.9 s after leaving the seat and present at 1.1 s.
                Assert.Null(Host.Bot(1));
                StubEngine.Wait(0.2f);
                Assert.NotNull(Host.Bot(1));
                StubEngine.Wait(0.5f);
                // Bot 3 is absent at 1.6 s and present at 1.8 s, so its stagger puts it between
                // those two points.
                Assert.Null(Host.Bot(3));
                StubEngine.Wait(0.2f);
                Assert.NotNull(Host.Bot(3));
            }
        }

        /// <summary>
        /// The host is far for 2 s, then near for 0.1 s, then far again.
        /// </summary>
        [Fact]
        public void AFarBotTeleportsOnlyAfterThreeSecondsFarInARow()
        {
            using (new Host())
            {
                Host.StartRun();
                CharacterBody bot = Host.Bot(1).GetBody();
                Vector3 start = bot.footPosition;
                var far = new Vector3(500f, 0f, 0f);
                Host.HostBody.transform.position = far;
                StubEngine.Wait(2f);
                Host.HostBody.transform.position = Vector3.zero;
                StubEngine.Wait(0.1f);
                Host.HostBody.transform.position = far;
                // A running total of far time would reach 4.8 s here and trigger a teleport. The
                // bot is still at its start, so the short return to near reset the count.
                StubEngine.Wait(2.8f);
                Assert.Equal(start, bot.footPosition);
                // At 3.2 s of unbroken distance the bot is placed within 20 units of the host.
                StubEngine.Wait(0.4f);
                Assert.True(Vector3.Distance(bot.footPosition, far) < 20f);
            }
        }

        /// <summary>
        /// With a 10 s delay the bot is still dead at 9.7 s and alive at 10.1 s.
        /// </summary>
        [Fact]
        public void ADeadBotReturnsAfterTheDelayOrNextStageButLeavesAnExtraLifeToTheGame()
        {
            using (var host = new Host("[General]\nRespawn delay = 10\n"))
            {
                Host.StartRun();
                FakeBot bot = BotOf(host, 0);
                StubGame.Kill(bot.Body);
                StubEngine.Wait(0.1f);
                Assert.Equal("Dead · back in 10 s", bot.Status());
                StubEngine.Wait(9.6f);
                Assert.False(bot.IsAlive);
                StubEngine.Wait(0.4f);
                Assert.True(bot.IsAlive);

                // A delay of 0 means no timed respawn: 20 s later the bot is still dead and waits
                // for the next stage.
                BotSettings.RespawnDelay.Value = 0f;
                StubGame.Kill(bot.Body);
                StubEngine.Wait(20f);
                Assert.Equal("Dead · back next stage", bot.Status());
                StubGame.BeginStage();
                StubEngine.Wait(0.1f);
                Assert.True(bot.IsAlive);

                // With an ExtraLife the bot shows Joining... rather than a respawn countdown, and
                // it is alive again within 2.2 s.
                Give(bot.Master.inventory, "ExtraLife", 1);
                StubGame.Kill(bot.Body);
                StubEngine.Wait(1f);
                Assert.Equal("Joining...", bot.Status());
                StubEngine.Wait(1.2f);
                Assert.True(bot.IsAlive);
            }
        }

        /// <summary>
        /// Before the run the bot shows the pre-run text. After 0.5 s it is joining, and by 1.1 s
        /// it reports health and level. The switched-off text and the client text each override the
        /// alive text.
        /// </summary>
        [Fact]
        public void StatusNamesTheStatesBeforeDeath()
        {
            using (var host = new Host())
            {
                FakeBot bot = BotOf(host, 0);
                Assert.Equal("Joins when the run starts.", bot.Status());
                StubGame.StartRun();
                StubEngine.Wait(0.5f);
                Assert.Equal("Joining...", bot.Status());
                StubEngine.Wait(0.6f);
                bot.Body.healthComponent.health = 50f;
                Assert.Equal("Alive · 50% health · level 1", bot.Status());
                BotSettings.Enabled.Value = false;
                Assert.Equal("All FakeFriends are switched off.", bot.Status());
                BotSettings.Enabled.Value = true;
                StubGame.SetClient(true);
                Assert.Equal("Only the host's FakeFriends join.", bot.Status());
            }
        }

        /// <summary>
        /// A master borrowed from a monster prefab, with false passed as the last argument, ends up
        /// with exactly the generic drivers in this order. The FarLeash driver comes first and the
        /// Follow driver last.
        /// </summary>
        [Fact]
        public void SetupWithoutItsOwnAiDropsTheOldDriversAtOnce()
        {
            using (new Host())
            {
                CharacterMaster borrowed = NewMaster("CommandoMonsterMaster");
                BotBrain.Setup(borrowed, "EnforcerBody", false);
                string[] generic = { "FakeFriend.FarLeash", "Special", "Secondary", "Utility", "Shoot", "FakeFriend.Leash", "FakeFriend.Follow" };
                Assert.Equal(generic, borrowed.GetComponent<BaseAI>().skillDrivers.Select(d => d.customName));
                // Read before the frame ends, where a deferred destroy would still leave the old drivers on.
                Assert.Equal(generic, borrowed.GetComponents<AISkillDriver>().Select(d => d.customName));
            }
        }

        /// <summary>
        /// A key with no translation, like the Enforcer name here, and a null or empty key all
        /// return the fallback. StripTags removes rich-text tags but keeps their inner text.
        /// </summary>
        [Fact]
        public void LangFallsBackWithoutATranslationAndStripTagsKeepsTheText()
        {
            Assert.Equal("Commando", Helpers.Lang("COMMANDO_BODY_NAME", "fallback"));
            Assert.Equal("fallback", Helpers.Lang(null, "fallback"));
            Assert.Equal("fallback", Helpers.Lang("", "fallback"));
            Assert.Equal("fallback", Helpers.Lang("ENFORCER_BODY_NAME", "fallback"));
            Assert.Equal("X hits y", Helpers.StripTags("<style=cIsDamage>X</style> hits <b>y</b>"));
            Assert.Null(Helpers.StripTags(null));
        }

        [Fact]
        public void ANewTeammateTakesTheFirstSurvivorThatIsNeitherTakenNorLocked()
        {
            // Hiding the nine after Huntress puts the locked DLC survivors right behind the two taken ones.
            SurvivorDef[] middle = SurvivorCatalog.orderedSurvivorDefs.Skip(2).Take(9).ToArray();
            using (new Host("[Bot 3]\nActive = true\nSurvivor = Huntress\n"))
            {
                try
                {
                    SetHidden(middle, true);
                    Host.StartRun();
                    Host.OpenPanel();
                }
                finally
                {
                    // The hidden flags are restored even if starting the run or opening the panel
                    // throws.
                    SetHidden(middle, false);
                }
                // Bot 1 holds Commando and Bot 3 holds Huntress. The next candidates are locked,
                // so the new Bot 2 gets Enforcer.
                Host.Click("+  Add FakeFriend");
                Assert.True(BotSettings.Slots[1].Active.Value);
                Assert.Equal("Enforcer", BotSettings.Slots[1].Survivor.Value);
            }
        }

        /// <summary>
        /// A click on locked Railgunner leaves the slot on Commando.
        /// </summary>
        [Fact]
        public void TheSurvivorGridPicksNeitherLockedNorScrolledAwayCells()
        {
            using (new Host())
            {
                Host.StartRun();
                Host.OpenPanel();
                BotSlot slot = BotSettings.Slots[0];
                Host.Click("Railgunner");
                Assert.Equal("Commando", slot.Survivor.Value);

                // 7 columns, 2.5 rows shown: only the top half of Enforcer's third-row cell is drawn.
                Rect shown = Host.Drawn("Enforcer").Rect;
                // The click lands below Enforcer's drawn area, in the part of its cell scrolled
                // out of view. Two frames pass so that any handling of the click has run before
                // the check.
                StubEngine.Click(new Vector2(shown.center.x, shown.yMax + shown.height / 2f));
                StubEngine.Frame();
                StubEngine.Frame();
                Assert.Equal("Commando", slot.Survivor.Value);
                Host.Click("Enforcer");
                Assert.Equal("Enforcer", slot.Survivor.Value);
            }
        }

        /// <summary>
        /// In a run, the panel makes the local user UI-focused only while it is open. Ending the
        /// run hides it and releases focus. A pause still reports focus, which shows the game's own
        /// answer still comes through.
        /// </summary>
        [Fact]
        public void ThePanelHoldsInputOnlyWhileOpenInARunAndUnloadRestoresTheGetter()
        {
            using (var host = new Host())
            {
                LocalUser user = LocalUserManager.GetFirstLocalUser();
                StubGame.StartRun();
                Assert.False(user.isUIFocused);
                Host.OpenPanel();
                Assert.True(user.isUIFocused);
                StubGame.EndRun();
                StubEngine.Frame();
                Assert.False(Host.Shows(HoverHint));
                Assert.False(user.isUIFocused);
                StubGame.Pause();
                Assert.True(user.isUIFocused);
                StubGame.Resume();

                // In the lobby the panel shows its hint but does not take focus. Starting a run
                // hides it.
                StubGame.OpenLobby();
                StubEngine.Wait(0.6f);
                Host.OpenPanel();
                Assert.True(Host.Shows(HoverHint));
                Assert.False(user.isUIFocused);
                StubGame.StartRun();
                StubEngine.Frame();
                Assert.False(Host.Shows(HoverHint));

                // Destroying the loader unloads the plugin. The property is then forced to true
                // through reflection to test that isUIFocused no longer reads it.
                Object.DestroyImmediate(host.Loader);
                PropertyInfo captures = typeof(BotPanel).GetProperty(nameof(BotPanel.CapturesInput));
                try
                {
                    // Only a detour left in place would still answer from the panel.
                    captures.SetValue(null, true);
                    Assert.False(user.isUIFocused);
                }
                finally
                {
                    captures.SetValue(null, false);
                }
            }
        }

        /// <summary>
        /// Each area's expected y is 1080 minus the rect's y and height: 1080 − 100 − 200 = 780,
        /// and 1080 − 20 − 40 = 1020. Sizes carry over unchanged.
        /// </summary>
        [Fact]
        public void BlockerAreasLandAtTheUguiPositionWithYFlipped()
        {
            using (new Host())
            {
                var blocker = new UiBlocker();
                blocker.Begin();
                blocker.Add(new Rect(100f, 100f, 300f, 200f));
                blocker.Add(new Rect(10f, 20f, 30f, 40f));
                blocker.End();
                GameObject root = Object.FindObjectOfType<GraphicRaycaster>().gameObject;
                Assert.Equal("FakeFriendInputBlocker", root.name);
                var areas = new List<RectTransform>();
                root.GetComponentsInChildren(false, areas);
                Assert.Equal(new[] { new Vector2(100f, 780f), new Vector2(10f, 1020f) }, areas.Select(a => a.anchoredPosition));
                Assert.Equal(new[] { new Vector2(300f, 200f), new Vector2(30f, 40f) }, areas.Select(a => a.sizeDelta));

                // A second Begin/End pass replaces the earlier areas, so only the single new one
                // is found among the active children. The list is filled again by the call.
                blocker.Begin();
                blocker.Add(new Rect(0f, 0f, 50f, 60f));
                blocker.End();
                root.GetComponentsInChildren(false, areas);
                Assert.Equal(new[] { new Vector2(0f, 1020f) }, areas.Select(a => a.anchoredPosition));
            }
        }

        /// <summary>
        /// Reads the plugin's private manager field by reflection to reach its bot list. Index 0 is
        /// Bot 1.
        /// </summary>
        private static FakeBot BotOf(Host host, int index) =>
            ((BotManager)typeof(FakeFriendPlugin).GetField("manager", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(host.Loader.GetComponent<FakeFriendPlugin>())).Bots[index];

        /// <summary>
        /// Instantiates a fresh master from a catalog prefab so that the test can change it freely.
        /// </summary>
        private static CharacterMaster NewMaster(string prefab) =>
            Object.Instantiate(MasterCatalog.FindMasterPrefab(prefab)).GetComponent<CharacterMaster>();

        private static void SetHidden(IEnumerable<SurvivorDef> defs, bool hidden)
        {
            foreach (SurvivorDef def in defs)
            {
                def.hidden = hidden;
            }
        }

        /// <summary>
        /// Builds the pickup straight from the item index, for filling a run's drop list.
        /// </summary>
        private static PickupIndex Pickup(string item) => new PickupIndex((int)ItemCatalog.FindItemIndex(item));

        /// <summary>
        /// Give, Take and Count work on permanent item stacks, the same stacks the item modes
        /// compare.
        /// </summary>
        private static void Give(Inventory inventory, string item, int count) =>
            inventory.GiveItemPermanent(ItemCatalog.FindItemIndex(item), count);

        private static void Take(Inventory inventory, string item, int count) =>
            inventory.RemoveItemPermanent(ItemCatalog.FindItemIndex(item), count);

        private static int Count(Inventory inventory, string item) =>
            inventory.GetItemCountPermanent(ItemCatalog.FindItemIndex(item));
    }
}
