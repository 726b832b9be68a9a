// Stand-in for the game's catalogs of survivors, bodies, skins, AI masters, loadouts and language
// strings (RoR2.SurvivorCatalog, BodyCatalog, SkinCatalog, MasterCatalog, Loadout, Language): they
// answer from the fixed content in StubContent.
using System.Collections.Generic;
using UnityEngine;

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
        // The local user owns none, so no run enables one.
        internal string requiredExpansion;

        public bool CheckRequiredExpansionEnabled(NetworkUser networkUser)
        {
            return requiredExpansion == null;
        }

        public bool CheckLocalUserHasRequiredEntitlement()
        {
            return requiredExpansion == null;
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
        public static BodyIndex FindBodyIndex(GameObject bodyPrefab)
        {
            CharacterBody body = bodyPrefab ? bodyPrefab.GetComponent<CharacterBody>() : null;
            return body ? body.bodyIndex : BodyIndex.None;
        }

        public static string GetBodyName(BodyIndex index) => StubContent.Bodies[(int)index].name;

        public static GenericSkill[] GetBodyPrefabSkillSlots(BodyIndex index) => StubContent.Bodies[(int)index].GetComponents<GenericSkill>();
    }

    public class SkinDef : Object
    {
        public string nameToken;
        public Sprite icon;
    }

    public static class SkinCatalog
    {
        public static SkinDef[] GetBodySkinDefs(BodyIndex index) => StubContent.Skins[index];

        public static int GetBodySkinCount(BodyIndex index) => GetBodySkinDefs(index).Length;
    }

    public static class MasterCatalog
    {
        public struct MasterIndex
        {
            internal readonly int value;

            internal MasterIndex(int value)
            {
                this.value = value;
            }

            public static MasterIndex none => new MasterIndex(-1);

            public static bool operator ==(MasterIndex a, MasterIndex b) => a.value == b.value;

            public static bool operator !=(MasterIndex a, MasterIndex b) => a.value != b.value;
        }

        // Null for MasterIndex.none, the index of a body without an AI master of its own.
        public static GameObject GetMasterPrefab(MasterIndex index)
        {
            return index.value >= 0 ? StubContent.Masters[index.value] : null;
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
                if (BodyCatalog.FindBodyIndex(body) == index)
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
            return StubContent.Strings.TryGetValue(token, out string text) ? text : token;
        }
    }
}
