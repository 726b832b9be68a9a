// Stand-in for the game's own flow, driven by the host's part (example/ and tests): boot, the
// lobby, a server run with one local player, stages, pausing, deaths and client mode. There is no real game loop behind it; each call does what the game would at that moment.
using System;
using System.Collections.Generic;
using RoR2.Navigation;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RoR2
{
    public static class StubGame
    {
        private static readonly Vector3 SpawnPoint = Vector3.zero;
        private static bool client;

        static StubGame()
        {
            StubEngine.ResetStatics += () =>
            {
                client = false;
                NetworkServer.active = false;
                NetworkClient.active = false;
            };
        }

        // Host: the objects the game always has: an event system with its cursor, and the local user.
        public static void Boot()
        {
            var eventSystem = new GameObject("MPEventSystem");
            Object.DontDestroyOnLoad(eventSystem);
            eventSystem.AddComponent<MPEventSystem>();

            var indicator = new GameObject("CursorIndicator");
            indicator.transform.SetParent(eventSystem.transform, false);
            indicator.AddComponent<Canvas>();
            var cursor = indicator.AddComponent<CursorIndicatorController>();

            var pointer = new GameObject("Pointer", typeof(RectTransform));
            pointer.transform.SetParent(indicator.transform, false);
            var rect = (RectTransform)pointer.transform;
            rect.sizeDelta = new Vector2(32f, 32f);
            rect.pivot = new Vector2(0f, 1f);
            var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            pointer.AddComponent<Image>().sprite = new Sprite { texture = texture, textureRect = new Rect(0f, 0f, 32f, 32f) };
            cursor.pointer = rect;

            LocalUserManager.firstLocalUser = new LocalUser();
        }

        // Host: starts a run as the server (a client in client mode), the local player on this
        // survivor; fires Run.onRunStartGlobal, then begins the first stage.
        public static void StartRun(string survivor = "Commando")
        {
            SurvivorDef def = SurvivorCatalog.FindSurvivorDef(survivor);
            if (!def)
            {
                throw new ArgumentException("No survivor named " + survivor);
            }
            if (Run.instance)
            {
                EndRun();
            }
            StubEngine.LoadScene();

            Run run = Kept("Run").AddComponent<Run>();
            UpdateNetwork();

            GameObject player = Kept("PlayerMaster");
            var master = player.AddComponent<CharacterMaster>();
            master.bodyPrefab = def.bodyPrefab;
            player.AddComponent<Inventory>();
            player.AddComponent<PlayerCharacterMasterController>();
            LocalUserManager.firstLocalUser.cachedMaster = master;

            Run.FireRunStart(run);
            BeginStage();
        }

        // Host: a new stage of the run: the old scene goes (bodies with it, kept masters stay),
        // the stage and its node graphs come, the players' bodies spawn, Stage.onServerStageBegin.
        public static void BeginStage()
        {
            if (!Run.instance)
            {
                throw new InvalidOperationException("No run: call StartRun first.");
            }
            StubEngine.LoadScene();

            var scene = new GameObject("SceneInfo").AddComponent<SceneInfo>();
            scene.sceneDef = new SceneDef { name = "golemplains" };
            scene.groundNodes = NodeGrid("GroundNodeGraph", 0f);
            scene.airNodes = NodeGrid("AirNodeGraph", 8f);
            var stage = new GameObject("Stage").AddComponent<Stage>();

            int i = 0;
            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
            {
                player.master.Respawn(SpawnPoint + new Vector3(2f * i++, 0f, 0f), Quaternion.identity);
            }
            if (NetworkServer.active)
            {
                Stage.FireServerStageBegin(stage);
            }
        }

        // Host: ends the run: Run.onRunDestroyGlobal, then the run and every master go, and the scene.
        public static void EndRun()
        {
            Run run = Run.instance;
            if (!run)
            {
                return;
            }
            Run.FireRunDestroy(run);
            foreach (CharacterMaster master in new List<CharacterMaster>(CharacterMaster.readOnlyInstancesList))
            {
                master.DestroyBody();
                Object.DestroyImmediate(master.gameObject);
            }
            Object.DestroyImmediate(run.gameObject);
            StubEngine.LoadScene();
            UpdateNetwork();
        }

        // Host: the character select screen, outside any run.
        public static void OpenLobby()
        {
            EndRun();
            StubEngine.LoadScene();
            new GameObject("CharacterSelect").AddComponent<CharacterSelectController>();
        }

        // Host: opens the pause screen.
        public static void Pause()
        {
            new GameObject("PauseScreen").AddComponent<PauseScreenController>();
        }

        // Host: closes every pause screen.
        public static void Resume()
        {
            foreach (PauseScreenController screen in PauseScreenController.instancesList.ToArray())
            {
                Object.DestroyImmediate(screen.gameObject);
            }
        }

        // Host: true makes this game a client of someone else's server; false makes it the host again.
        public static void SetClient(bool isClient)
        {
            client = isClient;
            UpdateNetwork();
        }

        // Host: the (living) body dies. An extra life brings it back at the same spot a little
        // later; otherwise its master has lost it.
        public static void Kill(CharacterBody body)
        {
            body.healthComponent.health = 0f;
            body.master.OnBodyDeath(body);
            Object.Destroy(body.gameObject);
        }

        private static GameObject Kept(string name)
        {
            var go = new GameObject(name);
            Object.DontDestroyOnLoad(go);
            return go;
        }

        // Only a server with a run is the server; a client is a client, run or not.
        private static void UpdateNetwork()
        {
            NetworkServer.active = !client && Run.instance;
            NetworkClient.active = client;
        }

        // A square of nodes around the spawn point, 4 apart: every node fits a human hull, every
        // other one a golem; the row just north of the spawn point allows no character spawns.
        private static NodeGraph NodeGrid(string name, float height)
        {
            var graph = new NodeGraph { name = name };
            for (int x = -5; x <= 5; x++)
            {
                for (int z = -5; z <= 5; z++)
                {
                    HullMask hulls = HullMask.Human;
                    if (x % 2 == 0 && z % 2 == 0)
                    {
                        hulls |= HullMask.Golem;
                    }
                    NodeFlags flags = z == 1 ? NodeFlags.NoCharacterSpawn : NodeFlags.None;
                    graph.AddNode(SpawnPoint + new Vector3(4f * x, height, 4f * z), flags, hulls);
                }
            }
            return graph;
        }
    }
}
