using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using RoR2;
using UnityEngine;
using Xunit;

// The stand-in game, the plug-in's settings and the detour are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FakeFriend.Tests
{
    /// <summary>
    /// The loader's and the player's part, as example/ does it: a fresh stand-in game, a config
    /// folder of its own, the plug-in on a kept GameObject, and the log read from the console.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "ff-" + Guid.NewGuid().ToString("N"));
        public readonly GameObject Loader;
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter console = Console.Out;

        public Host(string configText = null)
        {
            StubEngine.Reset();
            UnityEngine.Random.InitState(1);
            Directory.CreateDirectory(ConfigFolder);
            Paths.ConfigPath = ConfigFolder;
            if (configText != null)
            {
                File.WriteAllText(ConfigPath, configText);
            }
            Console.SetOut(log);
            StubGame.Boot();
            Loader = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(Loader);
            Loader.AddComponent<FakeFriendPlugin>();
            StubEngine.Frame();
        }

        public string ConfigPath => Path.Combine(ConfigFolder, "FakeFriend.cfg");

        public string Config => File.ReadAllText(ConfigPath);

        public string Log => log.ToString();

        public static CharacterMaster HostMaster => LocalUserManager.GetFirstLocalUser().cachedMaster;

        public static CharacterBody HostBody => HostMaster.GetBody();

        public static CharacterMaster Bot(int number) =>
            CharacterMaster.readOnlyInstancesList.FirstOrDefault(m => m && m.name == "FakeFriend " + number);

        /// <summary>A run with the plug-in's first bot joined (1 s after the host is ready).</summary>
        public static void StartRun(string survivor = "Commando")
        {
            StubGame.StartRun(survivor);
            StubEngine.Wait(1.1f);
        }

        /// <summary>How many items of this tier the inventory holds.</summary>
        public static int TierCount(Inventory inventory, ItemTier tier) =>
            Enumerable.Range(0, ItemCatalog.itemCount).Select(i => (ItemIndex)i)
                .Where(i => ItemCatalog.GetItemDef(i).tier == tier).Sum(inventory.GetItemCountPermanent);

        public static ScreenRecord.Item Drawn(string text) =>
            ScreenRecord.Items.FirstOrDefault(i => i.Text != null && Regex.Replace(i.Text, "<[^>]*>", "").Trim() == text);

        public static bool Shows(string text) => Drawn(text) != null;

        /// <summary>A mouse-down on the drawn text, then a frame for the queued change.</summary>
        public static void Click(string text)
        {
            ScreenRecord.Item item = Drawn(text);
            Assert.True(item != null, "Nothing on the screen reads " + text);
            StubEngine.Click(item.Rect.center);
            StubEngine.Frame();
            StubEngine.Frame();
        }

        public static void OpenPanel()
        {
            StubEngine.PressKey(KeyCode.F6);
            StubEngine.Frame();
            StubEngine.Frame();
        }

        public void Dispose()
        {
            StubEngine.Reset();
            Console.SetOut(console);
            Directory.Delete(ConfigFolder, true);
        }
    }
}
