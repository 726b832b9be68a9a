// Stand-in for the game's catalogs of survivors, bodies, skins, AI masters, loadouts and language
// strings (RoR2.SurvivorCatalog, BodyCatalog, SkinCatalog, MasterCatalog, Loadout, Language): they
// answer from the fixed content in StubContent.
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1,
    }

    public class SurvivorDef : Object
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public string displayNameToken;
        public Color primaryColor;
        public bool hidden;
        // The expansion (DLC) a player must own and the run must enable; null for the base game.
        internal string requiredExpansion;

        public bool CheckRequiredExpansionEnabled(NetworkUser networkUser = null)
        {
            return requiredExpansion == null || (Run.instance && Run.instance.IsExpansionEnabled(requiredExpansion));
        }

        public bool CheckLocalUserHasRequiredEntitlement()
        {
            return requiredExpansion == null || StubGame.IsOwned(requiredExpansion);
        }
    }

    public static class SurvivorCatalog
    {
        public static SurvivorDef[] orderedSurvivorDefs => StubContent.Survivors.ToArray();

        public static SurvivorDef defaultSurvivor => StubContent.Survivors[0];

        public static SurvivorDef FindSurvivorDef(string cachedName)
        {
            return StubContent.Survivors.Find(def => def.cachedName == cachedName);
        }
    }

    public static class BodyCatalog
    {
        private static GameObject Prefab(BodyIndex index)
        {
            int i = (int)index;
            return i >= 0 && i < StubContent.Bodies.Count ? StubContent.Bodies[i] : null;
        }

        public static BodyIndex FindBodyIndex(GameObject bodyPrefab)
        {
            CharacterBody body = bodyPrefab ? bodyPrefab.GetComponent<CharacterBody>() : null;
            return body ? body.bodyIndex : BodyIndex.None;
        }

        public static string GetBodyName(BodyIndex index)
        {
            GameObject prefab = Prefab(index);
            return prefab ? prefab.name : null;
        }

        public static GenericSkill[] GetBodyPrefabSkillSlots(BodyIndex index)
        {
            GameObject prefab = Prefab(index);
            return prefab ? prefab.GetComponents<GenericSkill>() : null;
        }
    }

    public class SkinDef : Object
    {
        public string nameToken;
        public Sprite icon;
    }

    public static class SkinCatalog
    {
        public static SkinDef[] GetBodySkinDefs(BodyIndex index)
        {
            return StubContent.Skins.TryGetValue(index, out SkinDef[] skins) ? skins : new SkinDef[0];
        }

        public static int GetBodySkinCount(BodyIndex index) => GetBodySkinDefs(index).Length;
    }

    public static class MasterCatalog
    {
        public struct MasterIndex
        {
            private readonly int value;

            internal MasterIndex(int value)
            {
                this.value = value;
            }

            public static MasterIndex none => new MasterIndex(-1);

            internal int index => value;

            public static bool operator ==(MasterIndex a, MasterIndex b) => a.value == b.value;

            public static bool operator !=(MasterIndex a, MasterIndex b) => a.value != b.value;
        }

        public static GameObject GetMasterPrefab(MasterIndex index)
        {
            return index.index >= 0 && index.index < StubContent.Masters.Count ? StubContent.Masters[index.index] : null;
        }

        public static GameObject FindMasterPrefab(string name)
        {
            return StubContent.Masters.Find(prefab => prefab.name == name);
        }

        // The first AI master whose body is this one.
        public static MasterIndex FindAiMasterIndexForBody(BodyIndex index)
        {
            for (int i = 0; i < StubContent.Masters.Count; i++)
            {
                GameObject body = StubContent.Masters[i].GetComponent<CharacterMaster>().bodyPrefab;
                if (BodyCatalog.FindBodyIndex(body) == index && index != BodyIndex.None)
                {
                    return new MasterIndex(i);
                }
            }
            return MasterIndex.none;
        }
    }

    public class Loadout
    {
        public class BodyLoadoutManager
        {
            private readonly Dictionary<BodyIndex, uint> skins = new Dictionary<BodyIndex, uint>();
            private readonly Dictionary<(BodyIndex, int), uint> variants = new Dictionary<(BodyIndex, int), uint>();

            public void SetSkinIndex(BodyIndex body, uint skinIndex)
            {
                skins[body] = skinIndex;
            }

            public void SetSkillVariant(BodyIndex body, int skillSlot, uint variant)
            {
                variants[(body, skillSlot)] = variant;
            }

            // Host: the skin chosen for the body (0 = default).
            public uint GetSkinIndex(BodyIndex body) => skins.TryGetValue(body, out uint skin) ? skin : 0;

            // Host: the variant chosen for the body's skill slot (0 = default).
            public uint GetSkillVariant(BodyIndex body, int skillSlot) => variants.TryGetValue((body, skillSlot), out uint variant) ? variant : 0;
        }

        public readonly BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();
    }

    public static class Language
    {
        // The token itself when there is no translation, as the game does.
        public static string GetString(string token)
        {
            return token != null && StubContent.Strings.TryGetValue(token, out string text) ? text : token;
        }
    }
}
