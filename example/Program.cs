// The start: does the host's part for the FakeFriend plug-in in the stand-in game. It loads the
// plug-in as the loader does, runs frames between the commands it reads from standard input,
// and prints chat lines and the plug-in's log lines as they come. It acts only through the
// stand-in game, keys and mouse, never through the plug-in's own classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using Object = UnityEngine.Object;

internal static class Program
{
    /// <summary>
    /// The one object that holds every plug-in component; destroying it in "unload" removes all the
    /// plug-ins together.
    /// </summary>
    private static GameObject loader;
    /// <summary>
    /// How many entries of Chat.readOnlyLog have already been printed; PrintChat moves it forward
    /// and pulls it back when the log gets shorter.
    /// </summary>
    private static int chatShown;

    private static void Main()
    {
        // The folder must be set and exist before any plug-in component is added, because
        // BaseUnityPlugin's constructor opens or writes <GUID>.cfg in it at once.
        Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        Directory.CreateDirectory(Paths.ConfigPath);
        // A fixed 1920x1080 screen gives the coordinate space that "screen" prints and that "click
        // X Y" and "hover X Y" take.
        Screen.width = 1920;
        Screen.height = 1080;
        StubGame.Boot();

        // The loader keeps one object for all plug-ins and adds each plug-in type it finds.
        loader = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(loader);
        // This runs outside the command loop's try, so an assembly that cannot be found ends the
        // program with Assembly.Load's FileNotFoundException.
        Assembly plugins = Assembly.Load("FakeFriend");
        foreach (Type type in plugins.GetTypes())
        {
            // The attribute check matters beyond filtering: the BaseUnityPlugin constructor reads
            // the attribute's GUID and Name, so a plug-in type without it could not be built.
            if (typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.GetCustomAttribute<BepInPlugin>() != null)
            {
                loader.AddComponent(type);
            }
        }
        StubEngine.Frame();
        Console.WriteLine("FakeFriend loaded. Commands: run [SURVIVOR], stage, end, lobby, pause, resume, client, host, wait S, key KEY, click TEXT|X Y, hover TEXT|X Y, screen, give ITEM [N], take ITEM [N], move X Y Z, vehicle on|off, kill N, bots, config, unload, quit.");

        string line;
        // Console.ReadLine gives null at the end of input, so piped input ends the loop just as
        // "quit" does.
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so "give  Hoof 3" with two spaces still splits into
            // "give", "Hoof" and "3".
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            if (words[0] == "quit")
            {
                break;
            }
            // Parse failures give FormatException, a missing args[n] gives
            // IndexOutOfRangeException, and an unknown key name from Enum.Parse gives an
            // ArgumentException whose message is printed; other exceptions are not caught.
            try
            {
                Execute(words[0], words.Skip(1).ToArray());
            }
            catch (FormatException)
            {
                Console.WriteLine($"Bad argument for '{words[0]}'.");
            }
            catch (IndexOutOfRangeException)
            {
                Console.WriteLine($"'{words[0]}' needs more arguments.");
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
            {
                Console.WriteLine(e.Message);
            }
            // This runs after every command, failed ones included, so any chat a command caused is
            // printed right after it.
            PrintChat();
        }
    }

    private static void Execute(string command, string[] args)
    {
        switch (command)
        {
            case "run":
                StubGame.StartRun(args.Length > 0 ? args[0] : "Commando");
                StubEngine.Frame();
                break;
            case "stage":
                StubGame.BeginStage();
                StubEngine.Frame();
                break;
            case "end":
                StubGame.EndRun();
                StubEngine.Frame();
                break;
            case "lobby":
                StubGame.OpenLobby();
                StubEngine.Frame();
                break;
            case "pause":
                StubGame.Pause();
                StubEngine.Frame();
                break;
            case "resume":
                StubGame.Resume();
                StubEngine.Frame();
                break;
            case "client":
            case "host":
                // Both words share one case: "client" passes true and "host" passes false.
                StubGame.SetClient(command == "client");
                StubEngine.Frame();
                break;
            case "wait":
                StubEngine.Wait(Number(args[0]));
                break;
            case "key":
                // Names are matched ignoring case, so "f6" gives KeyCode.F6.
                StubEngine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), args[0], true));
                StubEngine.Frame();
                break;
            case "click":
            case "hover":
                // Null means the arguments were neither two numbers nor any drawn text.
                Vector2? point = Point(args);
                if (point == null)
                {
                    Console.WriteLine($"Nothing on the screen reads '{string.Join(" ", args)}'.");
                    break;
                }
                if (command == "click")
                {
                    // A click runs two frames in all (this one and the one below), while a hover
                    // only moves the mouse and runs one.
                    StubEngine.Click(point.Value);
                    StubEngine.Frame();
                }
                else
                {
                    StubEngine.MousePosition = point.Value;
                }
                StubEngine.Frame();
                break;
            case "screen":
                // Only records with text are listed, with tags stripped and the rect rounded to
                // whole pixels, e.g. Button "Start" at 860,500 200x40.
                foreach (ScreenRecord.Item item in ScreenRecord.Items.Where(i => !string.IsNullOrEmpty(i.Text)))
                {
                    Rect r = item.Rect;
                    Console.WriteLine($"{item.Kind,-7} \"{Strip(item.Text)}\" at {r.x:0},{r.y:0} {r.width:0}x{r.height:0}");
                }
                break;
            case "give":
            case "take":
                ChangeItems(command == "give", args);
                break;
            case "move":
                CharacterBody hostBody = HostBody();
                if (hostBody)
                {
                    // With no host body nothing is parsed, so bad coordinates give the no-body
                    // message rather than "Bad argument".
                    hostBody.transform.position = new Vector3(Number(args[0]), Number(args[1]), Number(args[2]));
                    StubEngine.Frame();
                }
                break;
            case "vehicle":
                SetVehicle(args[0]);
                break;
            case "kill":
                // Bots are matched by the name "FakeFriend N"; parsing first means "kill 01" still
                // finds "FakeFriend 1".
                CharacterMaster bot = Bots().FirstOrDefault(m => m.name == "FakeFriend " + int.Parse(args[0], CultureInfo.InvariantCulture));
                // Unity's bool conversion is false for a null or destroyed object, so a dead bot
                // whose body is gone lands in the else branch.
                if (bot && bot.GetBody())
                {
                    StubGame.Kill(bot.GetBody());
                    StubEngine.Frame();
                }
                else
                {
                    Console.WriteLine($"FakeFriend {args[0]} has no body to kill.");
                }
                break;
            case "bots":
                ListBots();
                break;
            case "config":
                string file = Path.Combine(Paths.ConfigPath, "FakeFriend.cfg");
                // The file is read from disk, so this shows what the plug-in's config last saved,
                // not values held only in memory.
                Console.WriteLine(File.Exists(file) ? File.ReadAllText(file) : "No config file yet.");
                break;
            case "unload":
                Object.Destroy(loader);
                StubEngine.Frame();
                break;
            default:
                Console.WriteLine($"Unknown command '{command}'.");
                break;
        }
    }

    /// <summary>
    /// Uses the invariant culture, so "1.5" parses the same under any system locale; bad text
    /// throws FormatException, which Main reports.
    /// </summary>
    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// Removes everything from "&lt;" to the next "&gt;", e.g. "&lt;color=red&gt;Go&lt;/color&gt;"
    /// becomes "Go".
    /// </summary>
    private static string Strip(string text) => Regex.Replace(text, "<[^>]*>", "");

    // A screen point "X Y", or the centre of the drawn text: an equal one first, else the first
    // that contains it.
    private static Vector2? Point(string[] args)
    {
        // Only exactly two numeric words count as a point, so "click 3" looks for the text "3"
        // instead.
        if (args.Length == 2 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
        {
            return new Vector2(x, y);
        }
        string wanted = string.Join(" ", args);
        List<ScreenRecord.Item> texts = ScreenRecord.Items.Where(i => !string.IsNullOrEmpty(i.Text)).ToList();
        // An exact match anywhere wins over an earlier partial one: with "Run again" drawn before
        // "Run", wanted "Run" picks "Run".
        int index = texts.FindIndex(i => Strip(i.Text).Trim() == wanted);
        if (index < 0)
        {
            // Contains compares ordinally and case-sensitively, so "run" does not match "Run".
            index = texts.FindIndex(i => Strip(i.Text).Contains(wanted));
        }
        return index < 0 ? (Vector2?)null : texts[index].Rect.center;
    }

    /// <summary>
    /// Null when there is no local user, or when that user has no master.
    /// </summary>
    private static CharacterMaster HostMaster() => LocalUserManager.GetFirstLocalUser()?.cachedMaster;

    private static CharacterBody HostBody()
    {
        CharacterMaster host = HostMaster();
        CharacterBody body = host ? host.GetBody() : null;
        if (!body)
        {
            Console.WriteLine("The host has no body (start a run first).");
        }
        return body;
    }

    private static void ChangeItems(bool give, string[] args)
    {
        ItemIndex item = ItemCatalog.FindItemIndex(args[0]);
        // The count defaults to 1 when it is left out.
        int count = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 1;
        CharacterMaster host = HostMaster();
        // The item name is checked first, so an unknown item is reported even before a run has
        // started.
        if (item == ItemIndex.None || !host)
        {
            Console.WriteLine(item == ItemIndex.None ? $"No item named '{args[0]}'." : "The host has no master (start a run first).");
            return;
        }
        if (give)
        {
            host.inventory.GiveItemPermanent(item, count);
        }
        else
        {
            host.inventory.RemoveItemPermanent(item, count);
        }
        StubEngine.Frame();
    }

    private static void SetVehicle(string state)
    {
        CharacterBody body = HostBody();
        if (!body)
        {
            return;
        }
        if (state == "on")
        {
            body.currentVehicle = new GameObject("Vehicle").AddComponent<VehicleSeat>();
        }
        else if (state == "off")
        {
            if (body.currentVehicle)
            {
                Object.Destroy(body.currentVehicle.gameObject);
            }
            body.currentVehicle = null;
        }
        else
        {
            // Any word other than "on" or "off" is reported as "Bad argument for 'vehicle'".
            throw new FormatException();
        }
        StubEngine.Frame();
    }

    // Every master in the world that no player controls.
    private static IEnumerable<CharacterMaster> Bots() =>
        CharacterMaster.readOnlyInstancesList.Where(m => m && !m.GetComponent<PlayerCharacterMasterController>());

    private static void ListBots()
    {
        // Null when there is no host master or body; the distance part below is then left out.
        CharacterBody hostBody = HostMaster() ? HostMaster().GetBody() : null;
        int shown = 0;
        foreach (CharacterMaster master in Bots())
        {
            shown++;
            CharacterBody body = master.GetBody();
            BodyIndex bodyIndex = BodyCatalog.FindBodyIndex(master.bodyPrefab);
            var manager = master.loadout.bodyLoadoutManager;
            // A body with no skill slots gets an empty array, so its skills print as an empty
            // list.
            GenericSkill[] slots = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex) ?? new GenericSkill[0];
            // One variant index per slot, in slot order, e.g. "0,1,0,0".
            string skills = string.Join(",", slots.Select((s, i) => manager.GetSkillVariant(bodyIndex, i)));
            Console.WriteLine($"{master.name}: {BodyCatalog.GetBodyName(bodyIndex)}, skin {manager.GetSkinIndex(bodyIndex)}, skills {skills}");
            if (body && body.healthComponent.alive)
            {
                string distance = hostBody ? $", {Vector3.Distance(body.footPosition, hostBody.footPosition):0.0} m from the host" : "";
                // The fraction is scaled to percent, e.g. 0.75 prints as "75%".
                Console.WriteLine($"  alive, {body.healthComponent.combinedHealthFraction * 100f:0}% health, at {body.footPosition}{distance}");
            }
            else
            {
                Console.WriteLine("  dead" + (master.IsExtraLifePendingServer() ? " (extra life pending)" : ""));
            }
            var items = new List<string>();
            // Every item index is visited, and only permanent stacks above zero are listed.
            for (ItemIndex i = 0; (int)i < ItemCatalog.itemCount; i++)
            {
                int count = master.inventory.GetItemCountPermanent(i);
                if (count > 0)
                {
                    items.Add($"{ItemCatalog.GetItemDef(i).name} x{count}");
                }
            }
            Console.WriteLine("  items: " + (items.Count > 0 ? string.Join(", ", items) : "none"));
            BaseAI ai = master.GetComponent<BaseAI>();
            if (ai)
            {
                GameObject leader = ai.leader?.gameObject;
                // The "d => d" filter drops drivers that have been destroyed.
                Console.WriteLine("  drivers: " + string.Join(", ", ai.skillDrivers.Where(d => d).Select(d => d.customName)));
                Console.WriteLine("  leader: " + (leader ? leader.name : "none"));
            }
        }
        if (shown == 0)
        {
            Console.WriteLine("No bots in the world.");
        }
    }

    private static void PrintChat()
    {
        IReadOnlyList<string> log = Chat.readOnlyLog;
        // Prints only the entries added since the last call, e.g. with 3 shown and 5 in the log,
        // entries 3 and 4.
        for (; chatShown < log.Count; chatShown++)
        {
            Console.WriteLine("[Chat] " + Strip(log[chatShown]));
        }
        // A new run starts a new log.
        if (chatShown > log.Count)
        {
            chatShown = log.Count;
        }
    }
}
