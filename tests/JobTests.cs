using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace FakeFriend.Tests
{
    public class JobTests
    {
        [Fact]
        public void LoadWritesEverySectionWithItsDefaults()
        {
            using (var host = new Host())
            {
                // With no config text the folder starts empty, so every line checked here is one
                // the plug-in wrote itself while the Host constructor ran its first frame.
                string config = host.Config;
                foreach (string section in new[] { "[General]", "[Behaviour]", "[Bot 1]", "[Bot 2]", "[Bot 3]", "[Bot 4]" })
                {
                    Assert.Contains(section, config);
                }
                Assert.Contains("Enabled = true", config);
                Assert.Contains("Leash distance = 60", config);
                Assert.Contains("Panel key = F6", config);
            }
        }

        [Fact]
        public void OldBotSectionMovesIntoBotOne()
        {
            // An old layout with a single [Bot] section that also holds Respawn delay; the test
            // expects that section renamed to Bot 1 with Active = true added, and the delay moved
            // under General.
            const string old = "[General]\nEnabled = true\n\n[Bot]\nSurvivor = Huntress\nSkin = 1\nSkills = 1\nItems = None\nRespawn delay = 30\n";
            using (var host = new Host(old))
            {
                string config = host.Config;
                Assert.DoesNotContain("[Bot]", config);
                // Section cuts from the [Bot 1] header up to the next header, so a matching line
                // in another section cannot satisfy these checks.
                string bot = Section(config, "Bot 1");
                foreach (string line in new[] { "Active = true", "Survivor = Huntress", "Skin = 1", "Skills = 1", "Items = None" })
                {
                    Assert.Contains(line, bot);
                }
                Assert.Contains("Respawn delay = 30", Section(config, "General"));
                Host.StartRun();
                // StubEngine.Clone appends "(Clone)" to the prefab's name, so this name shows the
                // body was built from the Huntress prefab.
                Assert.Equal("HuntressBody(Clone)", Host.Bot(1).GetBody().name);
            }
        }

        [Fact]
        public void BotsJoinInTurnAsConfiguredAndLockedDlcFallsBackToCommando()
        {
            using (new Host("[Bot 1]\nSurvivor = Huntress\nSkin = 1\nSkills = 1\n\n[Bot 2]\nActive = true\nSurvivor = Railgunner\n"))
            {
                StubGame.StartRun();
                // The run is started directly, not through Host.StartRun, so the one-second join
                // delay can be bracketed: no bot at 0.9 s, Bot 1 present at 1.1 s, and Bot 2 still
                // absent then.
                StubEngine.Wait(0.9f);
                Assert.Null(Host.Bot(1));
                StubEngine.Wait(0.2f);
                Assert.Null(Host.Bot(2));
                CharacterBody body = Host.Bot(1).GetBody();
                Assert.Equal("HuntressBody(Clone)", body.name);
                Assert.Equal(1u, body.skinIndex);
                Assert.Equal("HuntressFlurry", body.skillLocator.primary.skillDef.skillName);
                // 3 to 15 metres between feet means the bot was placed beside the host rather than
                // on top of it or at a far spawn point.
                Assert.InRange(Vector3.Distance(body.footPosition, Host.HostBody.footPosition), 3f, 15f);
                Assert.Contains("FakeFriend 1 joined as Huntress.", ChatText());

                // Bot 2 arrives some time after Bot 1, so bots join one after another, not
                // together.
                StubEngine.Wait(0.35f);
                Assert.Equal("CommandoBody(Clone)", Host.Bot(2).GetBody().name);
                Assert.Contains("FakeFriend 2: Railgunner needs a DLC that is off in this run, using Commando instead.", ChatText());
                Assert.Contains("FakeFriend 2 joined as Commando.", ChatText());
            }
        }

        [Fact]
        public void BrainOrdersDriversFollowsHostAndKeepsOverridesAndTimers()
        {
            using (new Host("[Behaviour]\nLeash distance = 40\n\n[Bot 1]\nSurvivor = Huntress\n"))
            {
                Host.StartRun();
                CharacterMaster bot = Host.Bot(1);
                BaseAI ai = bot.GetComponent<BaseAI>();
                // The plug-in's far leash comes first and its leash and follow drivers come last,
                // around the survivor's own drivers, which stay in their existing order.
                Assert.Equal(new[]
                {
                    "FakeFriend.FarLeash", "UseSpecial", "UseSecondary", "UseUtility", "UsePrimary", "ChaseEnemy",
                    "Special", "Secondary", "Utility", "Shoot", "FakeFriend.Leash", "FakeFriend.Follow",
                }, ai.skillDrivers.Select(d => d.customName));
                // 80 here, with the leash set to 40 in the config text.
                Assert.Equal(80f, ai.skillDrivers[0].minDistance);

                // After half a second the AI follows the host's current body, stays in Combat, and
                // both its navigator frustration and its state's update timer are held at zero.
                StubEngine.Wait(0.5f);
                Assert.Same(Host.HostBody.gameObject, ai.leader.gameObject);
                Assert.IsType<EntityStates.AI.Walker.Combat>(ai.stateMachine.state);
                Assert.Equal(0f, PrivateField(ai.localNavigator, "walkFrustration"));
                Assert.Equal(0f, PrivateField(ai.stateMachine.state, "aiUpdateTimer"));

                CharacterBody first = bot.GetBody();
                AssertHuntressOverrides(first);
                // A new stage gives the bot a new body, which must get the overrides again.
                StubGame.BeginStage();
                // Five frames are enough for the new stage body to exist and to receive the
                // overrides again.
                StubEngine.Wait(0.1f);
                Assert.NotSame(first, bot.GetBody());
                AssertHuntressOverrides(bot.GetBody());
            }
        }

        [Fact]
        public void BotTeleportsBesideHostWhenFarExceptWhileRidingAndOnBringToMe()
        {
            using (new Host())
            {
                Host.StartRun();
                CharacterBody host = Host.HostBody, bot = Host.Bot(1).GetBody();
                // While the host has a current vehicle, a bot 300 metres away must not be
                // teleported, even after 4 s.
                host.currentVehicle = new GameObject("Seat").AddComponent<VehicleSeat>();
                bot.transform.position = new Vector3(300f, 0f, 0f);
                StubEngine.Wait(4f);
                Assert.True(Vector3.Distance(bot.footPosition, host.footPosition) > 200f, "teleported while the host rides");

                host.currentVehicle = null;
                StubEngine.Wait(2.5f);
                // The far-distance timer starts only once the host is out of the vehicle: still
                // far at 2.5 s, and beside the host by about 3.2 s.
                Assert.True(Vector3.Distance(bot.footPosition, host.footPosition) > 200f, "teleported before 3 s");
                StubEngine.Wait(0.7f);
                Assert.InRange(Vector3.Distance(bot.footPosition, host.footPosition), 3f, 15f);

                // 80 metres is within the automatic range tested above, so only the panel's Bring
                // to me button can explain the move.
                bot.transform.position = new Vector3(0f, 0f, 80f);
                Host.OpenPanel();
                // Host.Click runs two frames, one carrying the mouse-down and one for the queued
                // teleport.
                Host.Click("Bring to me");
                Assert.InRange(Vector3.Distance(bot.footPosition, host.footPosition), 3f, 15f);
            }
        }

        [Fact]
        public void DeadBotReturnsAfterDelayOrNextStageAndWaitsForExtraLife()
        {
            // A 5 s delay: the death message appears at once, the bot is still dead at 4.5 s and
            // alive again by 5.2 s.
            using (new Host("[General]\nRespawn delay = 5\n"))
            {
                Host.StartRun();
                CharacterMaster bot = Host.Bot(1);
                StubGame.Kill(bot.GetBody());
                StubEngine.Wait(4.5f);
                Assert.Contains("FakeFriend 1 (Commando) died. Back in 5 s.", ChatText());
                Assert.False(BotManager.IsAlive(bot.GetBody()));
                StubEngine.Wait(0.7f);
                Assert.True(BotManager.IsAlive(bot.GetBody()));

                // A second death followed by a new stage brings the bot back after 0.2 s, long
                // before the delay ends.
                StubGame.Kill(bot.GetBody());
                StubEngine.Wait(0.1f);
                StubGame.BeginStage();
                StubEngine.Wait(0.1f);
                Assert.True(BotManager.IsAlive(bot.GetBody()));

                // With an ExtraLife the game's own revive is pending and the plug-in must not
                // respawn the bot; it comes back at the same spot, and that death gets no chat
                // message, so "died" appears only twice.
                bot.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex("ExtraLife"));
                Vector3 spot = bot.GetBody().footPosition;
                StubGame.Kill(bot.GetBody());
                StubEngine.Wait(1f);
                Assert.True(bot.IsExtraLifePendingServer());
                Assert.Null(bot.GetBody());
                StubEngine.Wait(1.2f);
                Assert.Equal(spot, bot.GetBody().footPosition);
                Assert.Equal(2, Regex.Matches(ChatText(), "died").Count);
            }
        }

        [Fact]
        public void ItemsFollowTheHostPerMode()
        {
            // Bot 1 copies the host, Bot 2 keeps the default item mode and Bot 3 takes none; the
            // extra 0.7 s lets the later bots join first.
            using (new Host("[Bot 1]\nItems = CopyHost\n\n[Bot 2]\nActive = true\n\n[Bot 3]\nActive = true\nItems = None\n"))
            {
                Host.StartRun();
                StubEngine.Wait(0.7f);
                Inventory host = Host.HostMaster.inventory, copy = Host.Bot(1).inventory;
                Inventory random = Host.Bot(2).inventory, none = Host.Bot(3).inventory;
                host.GiveItemPermanent(ItemCatalog.FindItemIndex("Syringe"), 2);
                host.GiveItemPermanent(ItemCatalog.FindItemIndex("Missile"));
                host.GiveItemPermanent(ItemCatalog.FindItemIndex("Pearl"));
                // An item given straight to the None bot is expected to be taken away at the next
                // sync.
                none.GiveItemPermanent(ItemCatalog.FindItemIndex("Crowbar"));
                StubEngine.Wait(0.6f);

                // The copy bot gets exact counts, and the random bot gets the same number of items
                // in each tier, so 2, 1 and no boss-tier item; Pearl is copied to neither bot.
                Assert.Equal(new[] { 2, 1, 0 }, new[] { "Syringe", "Missile", "Pearl" }.Select(n => copy.GetItemCountPermanent(ItemCatalog.FindItemIndex(n))));
                Assert.Equal(new[] { 2, 1, 0 }, new[] { ItemTier.Tier1, ItemTier.Tier2, ItemTier.Boss }.Select(t => Host.TierCount(random, t)));
                Assert.Equal(0, Enum.GetValues(typeof(ItemTier)).Cast<ItemTier>().Sum(t => Host.TierCount(none, t)));

                // Removing a host item lowers the copy too: Syringe goes from 2 to 1.
                host.RemoveItemPermanent(ItemCatalog.FindItemIndex("Syringe"));
                StubEngine.Wait(0.6f);
                Assert.Equal(1, copy.GetItemCountPermanent(ItemCatalog.FindItemIndex("Syringe")));

                // Copied items count as matched after a switch to random, so nothing is drawn on top.
                BotSettings.Slots[0].Items.Value = ItemMode.RandomSameTier;
                StubEngine.Wait(0.6f);
                // After the switch the copy bot still holds exactly the one Syringe and the one
                // Missile, so they fill the tier counts.
                Assert.Equal(new[] { 1, 1 }, new[] { ItemTier.Tier1, ItemTier.Tier2 }.Select(t => Host.TierCount(copy, t)));
            }
        }

        [Fact]
        public void SwitchingOffDespawnsBots()
        {
            using (new Host("[Bot 2]\nActive = true\n"))
            {
                Host.StartRun();
                StubEngine.Wait(0.4f);
                Assert.NotNull(Host.Bot(2));
                Host.OpenPanel();
                // The master switch: ON turns to OFF, and within 2 s every bot is despawned.
                ClickRightOf("ON");
                StubEngine.Wait(2f);
                Assert.Null(Host.Bot(1));
                Assert.Null(Host.Bot(2));

                ClickRightOf("OFF");
                StubEngine.Wait(1.5f);
                Assert.NotNull(Host.Bot(1));
                // Selecting FakeFriend 2 in the panel and removing it despawns only that bot.
                Host.Click("FakeFriend 2");
                Host.Click("Remove");
                StubEngine.Wait(0.1f);
                Assert.Null(Host.Bot(2));
                Assert.NotNull(Host.Bot(1));
            }
        }

        [Fact]
        public void PanelOpensByKeyOrButtonHoldsTheCursorAndClosesWithTheRun()
        {
            using (new Host())
            {
                // cursorOpenerCount counts holds on the cursor; the lobby keeps one of its own.
                MPEventSystem events = MPEventSystem.readOnlyInstancesList[0];
                LocalUser user = LocalUserManager.GetFirstLocalUser();
                StubGame.OpenLobby();
                StubEngine.Wait(0.6f);
                Host.Click("FakeFriend");
                Assert.True(Host.Shows("×"));
                // Only the lobby's own hold: outside a run the panel takes none.
                Assert.Equal(1, events.cursorOpenerCount);
                Host.Click("×");
                Assert.False(Host.Shows("×"));
                // As a client the FakeFriend button is not drawn at all.
                StubGame.SetClient(true);
                StubEngine.Frame();
                Assert.False(Host.Shows("FakeFriend"));
                StubGame.SetClient(false);

                Host.StartRun();
                // During a run the button is drawn only while paused; the panel opened from the
                // pause menu must stay open after resuming.
                Assert.False(Host.Shows("FakeFriend"));
                StubGame.Pause();
                StubEngine.Frame();
                Host.Click("FakeFriend");
                StubGame.Resume();
                StubEngine.Frame();
                Assert.True(Host.Shows("×"));
                // Now the panel holds the cursor itself, focuses the UI, and places its input
                // blocker over its own close button.
                Assert.Equal(1, events.cursorOpenerCount);
                Assert.True(user.isUIFocused);
                Assert.True(Blocked(Host.Drawn("×").Rect.center));

                // F6 toggles the panel: closing it releases the cursor hold and the UI focus, and
                // ending the run closes it the same way.
                Host.OpenPanel();
                Assert.False(Host.Shows("×"));
                Assert.Equal(0, events.cursorOpenerCount);
                Assert.False(user.isUIFocused);
                Host.OpenPanel();
                Assert.True(Host.Shows("×"));
                StubGame.EndRun();
                StubEngine.Frame();
                Assert.False(Host.Shows("×"));
                Assert.Equal(0, events.cursorOpenerCount);
                Assert.False(user.isUIFocused);
            }
        }

        [Fact]
        public void PanelEditsTeammatesAndAppliesChanges()
        {
            using (var host = new Host())
            {
                Host.StartRun();
                Host.OpenPanel();
                Assert.True(Host.Shows("Alive · 100% health · level 1"));
                Assert.True(Host.Shows("Hover over something to see what it is."));
                // Hover needs no click: moving the mouse and drawing one frame changes the help
                // text.
                StubEngine.MousePosition = Host.Drawn("Huntress").Rect.center;
                StubEngine.Frame();
                Assert.True(Host.Shows("Huntress   Eagle Eye"));
                Assert.True(Host.Shows("Uses the AI that came with this survivor's mod."));

                // The slot still reads Commando after the locked Railgunner is clicked.
                Host.Click("Railgunner");
                Assert.Contains("Survivor = Commando", Section(host.Config, "Bot 1"));
                Host.Click("Huntress");
                Host.Click("Arctic");
                Host.Click("Flurry");
                Host.Click("None");
                string slot = Section(host.Config, "Bot 1");
                foreach (string line in new[] { "Survivor = Huntress", "Skin = 1", "Skills = 1", "Items = None" })
                {
                    Assert.Contains(line, slot);
                }
                // Panel edits are saved at once, but the live bot keeps its Commando body until
                // Apply changes.
                Assert.Equal("CommandoBody(Clone)", Host.Bot(1).GetBody().name);
                Host.Click("Apply changes");
                CharacterBody body = Host.Bot(1).GetBody();
                Assert.Equal("HuntressBody(Clone)", body.name);
                Assert.Equal(1u, body.skinIndex);
                Assert.Equal("HuntressFlurry", body.skillLocator.primary.skillDef.skillName);
                Assert.True(Host.Shows("Up to date"));
                // Rebuilding the bot on Apply does not post a second join message.
                Assert.Single(Regex.Matches(ChatText(), "joined"));

                // Adding a bot sets Bot 2 active and selects it, so the panel header reads
                // FAKEFRIEND 2.
                Host.Click("+  Add FakeFriend");
                Assert.True(Host.Shows("FAKEFRIEND 2"));
                Assert.Contains("Active = true", Section(host.Config, "Bot 2"));
                Host.Click("FakeFriend 1");
                Assert.True(Host.Shows("FAKEFRIEND 1"));
                // Removing the selected Bot 1 sets it inactive and moves the selection to the
                // remaining bot.
                Host.Click("Remove");
                Assert.Contains("Active = false", Section(host.Config, "Bot 1"));
                Assert.True(Host.Shows("FAKEFRIEND 2"));

                ClickRightOf("ON");
                Assert.True(Host.Shows("OFF"));
                Assert.Contains("Enabled = false", Section(host.Config, "General"));
                StubGame.SetClient(true);
                StubEngine.Frame();
                Assert.True(Host.Shows("You are a client in someone else's lobby: only the host's FakeFriends join, so these settings do nothing here."));
            }
        }

        [Fact]
        public void UnloadUndoesEverything()
        {
            using (var host = new Host())
            {
                Host.StartRun();
                Host.OpenPanel();
                MethodInfo getter = typeof(LocalUser).GetProperty("isUIFocused").GetGetMethod();
                // While the panel is open, exactly one Harmony prefix sits on the isUIFocused
                // getter.
                Assert.Equal(1, Harmony.GetPatchInfo(getter)?.Prefixes.Count ?? 0);
                Assert.Equal("FakeFriendInputBlocker", UnityEngine.Object.FindObjectOfType<GraphicRaycaster>().gameObject.name);

                // Destroy is deferred to the end of the frame, where the plug-in's OnDestroy runs;
                // five frames are enough for all teardown.
                UnityEngine.Object.Destroy(host.Loader);
                StubEngine.Wait(0.1f);
                Assert.Equal(0, Harmony.GetPatchInfo(getter)?.Prefixes.Count ?? 0);
                // A field-like event's backing field is null once no handler is left, so these
                // show the plug-in unsubscribed.
                Assert.Null(StaticEvent(typeof(Run), "onRunStartGlobal"));
                Assert.Null(StaticEvent(typeof(Run), "onRunDestroyGlobal"));
                Assert.Null(StaticEvent(typeof(Stage), "onServerStageBegin"));
                Assert.False(LocalUserManager.GetFirstLocalUser().isUIFocused);
                Assert.Null(Host.Bot(1));
                Assert.Null(UnityEngine.Object.FindObjectOfType<GraphicRaycaster>());
            }
        }

        [Fact]
        public void PhysicsStepExceptionIsLoggedOncePerDistinctText()
        {
            using (var host = new Host())
            {
                // No path of the stand-in game makes a physics step throw, so its content is
                // broken for a while: Commando loses its body prefab, then its primary skill family
                // its variants. Both are shared content and are restored.
                SurvivorDef commando = SurvivorCatalog.FindSurvivorDef("Commando");
                GameObject prefab = commando.bodyPrefab;
                SkillFamily family = prefab.GetComponent<GenericSkill>().skillFamily;
                SkillFamily.Variant[] variants = family.variants;
                try
                {
                    // The host plays Huntress, so the Commando content broken below is used only
                    // by the default bot's join.
                    StubGame.StartRun("Huntress");
                    commando.bodyPrefab = null;
                    StubEngine.Wait(2.5f);
                    // The join fails on every physics step for 2.5 s, yet the error is logged
                    // once.
                    Assert.Single(Regex.Matches(host.Log, @"\[Error  : FakeFriend\]"));
                    commando.bodyPrefab = prefab;
                    // The second break throws another NullReferenceException whose text differs,
                    // so it is logged once more, making two in all.
                    family.variants = null;
                    StubEngine.Wait(2.5f);
                }
                finally
                {
                    commando.bodyPrefab = prefab;
                    family.variants = variants;
                }
                Assert.Equal(2, Regex.Matches(host.Log, @"\[Error  : FakeFriend\] System.NullReferenceException").Count);
                // Both failures kept the bot from joining.
                Assert.Null(Host.Bot(1));
            }
        }

        /// <summary>
        /// Chat lines may hold rich-text tags, which are stripped so the tests can match plain
        /// sentences.
        /// </summary>
        private static string ChatText() => Regex.Replace(string.Join("\n", Chat.readOnlyLog), "<[^>]*>", "");

        private static string Section(string config, string name)
        {
            // Example: in "[A]\nx\n[B]" section A starts at 0 and "\n[" is found at 5, giving
            // "[A]\nx"; the last section runs to the end. A missing section gives start -1, and
            // Substring then throws, failing the test.
            int start = config.IndexOf("[" + name + "]", StringComparison.Ordinal);
            int end = config.IndexOf("\n[", start + 1, StringComparison.Ordinal);
            return end < 0 ? config.Substring(start) : config.Substring(start, end - start);
        }

        /// <summary>
        /// Only the object's own runtime type is searched, so a private field declared on a base
        /// class is not found.
        /// </summary>
        private static object PrivateField(object owner, string name) =>
            owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        private static object StaticEvent(Type type, string name) =>
            type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private static void AssertHuntressOverrides(CharacterBody body)
        {
            // Both slots are expected to hold these Huntress skills on every body the bot gets.
            Assert.Equal("HuntressGlaiveVolley", body.skillLocator.secondary.skillDef.skillName);
            Assert.Equal("HuntressBallista", body.skillLocator.special.skillDef.skillName);
        }

        // The master switch is drawn without text, right of its ON/OFF label.
        private static void ClickRightOf(string label)
        {
            Rect rect = Host.Drawn(label).Rect;
            // The switch is hit 25 pixels past the label's right edge; the second frame applies
            // the change queued by the mouse-down.
            StubEngine.Click(new Vector2(rect.xMax + 25f, rect.center.y));
            StubEngine.Frame();
            StubEngine.Frame();
        }

        // Whether an active area of the UI blocker covers this screen point (uGUI counts y up).
        private static bool Blocked(Vector2 point)
        {
            // Passing false to GetComponentsInChildren leaves out inactive images, so only areas
            // that block right now count.
            var images = new List<Image>();
            UnityEngine.Object.FindObjectOfType<GraphicRaycaster>().GetComponentsInChildren(false, images);
            // Each image's anchoredPosition is taken as the bottom-left corner and sizeDelta as
            // the size. The point's y is flipped: with a height of 1080, y = 100 from the top
            // becomes 980 from the bottom.
            return images.Select(i => i.rectTransform).Any(r =>
                new Rect(r.anchoredPosition.x, r.anchoredPosition.y, r.sizeDelta.x, r.sizeDelta.y).Contains(new Vector2(point.x, Screen.height - point.y)));
        }
    }
}
