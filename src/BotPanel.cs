/*
 * Draws an IMGUI panel from OnGUI and carries out what it asks for in Update. Clicks inside the
 * drawing code only queue actions, and the next Update runs them outside IMGUI's layout and
 * repaint passes. Update also checks twice a second whether the character select screen is up, and
 * closes the panel when the run state changes under it. It builds the survivor list on the first
 * open and rebuilds a slot's cached skins and skill rows whenever that slot's stored survivor
 * changes. OnGUI scales everything from a 1080-pixel-high design, draws the top button and the
 * draggable window, and hands the screen rects they cover to the blocker on each repaint. While
 * the panel is open during a run, it raises the game's cursor counters and draws the game's cursor
 * images itself on top of the panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FakeFriend.AI;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace FakeFriend
{
    /// <summary>
    /// The FakeFriend panel.  A button at the top right while the game is paused or in the lobby, or
    /// a key, opens a window where the host adds up to four AI teammates.  For each one it picks the
    /// character, skin, skills and items.  A row of tabs picks which teammate the window is for and
    /// shows how it is doing.
    /// </summary>
    sealed class BotPanel
    {
        /// <summary>
        /// Window id handed to GUILayout.Window; it only has to differ from the ids of other IMGUI
        /// windows drawn in the same frame.
        /// </summary>
        private const int WindowId = 17990;
        private const float WindowWidth = 548f;
        /// <summary>
        /// The layout widths follow from the window: 548 - 28 gives 520 for the content, and 520 -
        /// 24 gives 496 for the survivor and skin grids.
        /// </summary>
        private const float ContentWidth = WindowWidth - 28f;
        private const float SheetWidth = ContentWidth - 24f;
        /// <summary>
        /// Width kept free for a vertical scrollbar when a grid works out its columns, even for
        /// grids that never scroll.
        /// </summary>
        private const float ScrollbarWidth = 12f;
        private const float ButtonWidth = 172f;
        private const float ButtonHeight = 38f;
        private const float Margin = 16f;

        /// <summary>
        /// True only between Open and Close of a panel opened during a run; a panel opened in the
        /// lobby leaves it false.
        /// </summary>
        public static bool CapturesInput { get; private set; }

        private readonly BotManager manager;

        // One entry per character the panel can show.  Built the first time it opens, when the
        // survivor list exists, and read only on the main thread afterwards.
        private List<SurvivorIcon> survivors;

        /// <summary>
        /// Given the screen-pixel rects of the button and the window on each repaint, between a
        /// Begin and an End.
        /// </summary>
        private readonly UiBlocker blocker = new UiBlocker();
        /// <summary>
        /// Actions from the drawing code, run and emptied by the next Update.
        /// </summary>
        private readonly List<Action> queued = new List<Action>();
        /// <summary>
        /// Event systems whose cursorOpenerCount Open raised, so Close lowers exactly those and no
        /// others.
        /// </summary>
        private readonly List<MPEventSystem> cursorHolders = new List<MPEventSystem>();
        /// <summary>
        /// Reused buffers for DrawGameCursor, so drawing the cursor on each repaint does not
        /// allocate new arrays.
        /// </summary>
        private readonly List<Image> cursorImages = new List<Image>();
        private readonly Vector3[] cursorCorners = new Vector3[4];
        /// <summary>
        /// Maps each listed survivor to its icon, so BuildView reuses the icon instead of building
        /// another.
        /// </summary>
        private readonly Dictionary<SurvivorDef, SurvivorIcon> survivorByDef = new Dictionary<SurvivorDef, SurvivorIcon>();
        /// <summary>
        /// One cached view per bot slot, indexed by slot.Index like manager.Bots.
        /// </summary>
        private readonly SlotView[] views = new SlotView[BotSettings.MaxBots];

        private bool open;
        // The panel is the pause menu's button in a run, and the character select's in the lobby.
        private bool openedInRun;
        private bool inLobby;
        /// <summary>
        /// Counts down in unscaled seconds; when it reaches zero, the lobby check runs and the
        /// timer is reset to half a second.
        /// </summary>
        private float lobbyCheckTimer;
        /// <summary>
        /// Index of the slot the window shows; Update moves it to the first active slot whenever
        /// the slot it names is switched off.
        /// </summary>
        private int selected;

        private Rect windowRect;
        /// <summary>
        /// The rect handed to GUILayout.Window in this pass. DrawWindow reads it rather than
        /// windowRect, which the returned and clamped result replaces.
        /// </summary>
        private Rect drawnWindowRect;
        /// <summary>
        /// Cleared by each Open, so the window starts below the button again.
        /// </summary>
        private bool positioned;
        /// <summary>
        /// Window height from the previous pass, zero until the window has been drawn once; OnGUI
        /// uses it to shrink the scale so the window fits the screen.
        /// </summary>
        private float lastHeight;
        /// <summary>
        /// Scale used in the last OnGUI; DrawGameCursor needs it to turn screen pixels into GUI
        /// units.
        /// </summary>
        private float guiScale = 1f;
        /// <summary>
        /// Scroll positions kept across frames, so the grids do not jump back to the top on each
        /// redraw.
        /// </summary>
        private Vector2 survivorScroll;
        private Vector2 skinScroll;
        /// <summary>
        /// Set by DrawGrid when the mouse is over a cell, and read by DrawFooter later in the same
        /// pass.
        /// </summary>
        private Icon hovered;
        private Texture2D logo;
        /// <summary>
        /// Indexed by the int value of ItemMode, in the order the toolbar shows them; ItemModeHelp
        /// follows the same order.
        /// </summary>
        private static readonly string[] ItemModeNames = { "Copy mine", "Random, same rarity", "None" };
        private static readonly string[] ItemModeHelp =
        {
            "Has the same items as you, kept in sync.",
            "Whenever you get an item, it gets a random one of the same rarity.",
            "Gets no items.",
        };

        /// <summary>
        /// Fills every slot view up front, so views[i] is never null; each view stays empty until
        /// EnsureCatalog builds it.
        /// </summary>
        public BotPanel(BotManager manager)
        {
            this.manager = manager;
            for (int i = 0; i < views.Length; i++)
                views[i] = new SlotView();
        }

        /// <summary>
        /// True on a server, and also when no client is running at all, as in an offline game or
        /// the menus. A client connected to someone else's server is the only case that is false.
        /// </summary>
        private static bool IsHost => NetworkServer.active || !NetworkClient.active;

        /// <summary>
        /// The button shows only to the host: in the character select lobby, or during a run while
        /// the panel is already open or a pause screen exists.
        /// </summary>
        private bool ButtonVisible => IsHost &&
            (inLobby || Run.instance && (open || PauseScreenController.instancesList.Count > 0));

        /// <summary>
        /// Unlike the button, the key needs no pause screen, but it does nothing outside a run or
        /// the lobby.
        /// </summary>
        public void OnKey()
        {
            if (inLobby || Run.instance)
                Toggle();
        }

        private void Toggle()
        {
            if (open) Close(); else Open();
        }

        /// <summary>
        /// Only a panel opened during a run takes input and holds up the game cursor; in the lobby
        /// the cursor is left as it is.
        /// </summary>
        private void Open()
        {
            if (open) return;
            open = true;
            // Records whether a run existed at opening, so Update can close the panel once that
            // changes.
            openedInRun = Run.instance;
            positioned = false;
            if (openedInRun)
            {
                CapturesInput = true;
                foreach (MPEventSystem system in MPEventSystem.readOnlyInstancesList)
                {
                    if (!system) continue;
                    // Bring the real game cursor up and hold it up, so the panel is used the same way
                    // the rest of the game is: with the cursor.
                    system.cursorOpenerCount++;
                    cursorHolders.Add(system);
                }
            }
        }

        /// <summary>
        /// Decrements only the systems Open incremented, and skips any destroyed since then, so
        /// each counter ends where it started; a second Close returns at once.
        /// </summary>
        private void Close()
        {
            if (!open) return;
            open = false;
            CapturesInput = false;
            foreach (MPEventSystem system in cursorHolders)
                if (system) system.cursorOpenerCount--;
            cursorHolders.Clear();
        }

        /// <summary>
        /// Releases the cursor counters through Close before the blocker is destroyed.
        /// </summary>
        public void Destroy()
        {
            Close();
            blocker.Destroy();
        }

        public void Update()
        {
            // Unscaled time keeps the timer running while a pause holds the game's time scale at
            // zero.
            lobbyCheckTimer -= Time.unscaledDeltaTime;
            if (lobbyCheckTimer <= 0f)
            {
                lobbyCheckTimer = 0.5f;
                // The scene search runs at most twice a second, and only outside a run, because
                // FindObjectOfType walks every loaded object.
                inLobby = !Run.instance && Object.FindObjectOfType<CharacterSelectController>();
            }
            // Closes the panel when a run has started or ended since it was opened, or when it is
            // neither in a run nor in the lobby.
            if (open && (openedInRun != (bool)Run.instance || (!Run.instance && !inLobby)))
                Close();

            if (queued.Count > 0)
            {
                // Copying and clearing first means an action that queues another adds it for the
                // next Update instead of changing the list being walked. The try keeps one failing
                // action from skipping the rest.
                Action[] actions = queued.ToArray();
                queued.Clear();
                foreach (Action apply in actions)
                {
                    try { apply(); }
                    catch (Exception exception) { FakeFriendPlugin.Log.LogError(exception); }
                }
            }

            if (open)
            {
                // The catalog is built on the first Update after opening; until then OnGUI skips
                // the window because survivors is still null.
                EnsureCatalog();
                if (!BotSettings.Slots[selected].Active.Value)
                    selected = FirstActiveSlot();
            }

            // OnGUI returns early in this case without touching the blocker, so the blocker gets
            // an empty Begin and End here on each frame.
            if (!open && !ButtonVisible)
            {
                blocker.Begin();
                blocker.End();
            }
        }

        /// <summary>
        /// Drawing code only queues changes. Changing settings between an IMGUI layout pass and its
        /// repaint pass would change which controls are laid out, and would break that frame's
        /// GUILayout groups.
        /// </summary>
        private void Queue(Action action) => queued.Add(action);

        /// <summary>
        /// Falls back to slot 0 when no slot is active, which DrawWindow then shows as the empty
        /// state.
        /// </summary>
        private static int FirstActiveSlot()
        {
            for (int i = 0; i < BotSettings.MaxBots; i++)
                if (BotSettings.Slots[i].Active.Value) return i;
            return 0;
        }

        /// <summary>
        /// Fills the first inactive slot, or does nothing when every slot is active. Each active
        /// slot's stored survivor value is compared with cachedName. If every unlocked survivor is
        /// taken, the slot keeps whatever survivor it had stored.
        /// </summary>
        private void AddBot()
        {
            foreach (BotSlot slot in BotSettings.Slots)
            {
                if (slot.Active.Value) continue;
                // A new teammate takes the first character no other one has.
                HashSet<string> taken = new HashSet<string>();
                foreach (BotSlot other in BotSettings.Slots)
                    if (other.Active.Value) taken.Add(other.Survivor.Value);
                foreach (SurvivorIcon icon in survivors)
                    if (!icon.Locked && !taken.Contains(icon.Def.cachedName))
                    {
                        slot.SelectSurvivor(icon.Def);
                        break;
                    }
                // The slot is activated and selected even when no survivor was picked for it.
                slot.Active.Value = true;
                selected = slot.Index;
                return;
            }
        }

        private void RemoveBot(BotSlot slot)
        {
            slot.Active.Value = false;
            // Moves the window to another slot right away, so it does not wait for Update to
            // notice the removal.
            selected = FirstActiveSlot();
        }

        /// <summary>
        /// The survivor list is built once, in catalog order, skipping hidden defs and the ones
        /// BotSettings.IsUsable rejects. Each view is compared against its slot's survivor value,
        /// so a new character for a slot rebuilds that slot's skins and skills. A view starts with
        /// a null survivor, so each slot is built on the first pass.
        /// </summary>
        private void EnsureCatalog()
        {
            if (survivors == null)
            {
                survivors = new List<SurvivorIcon>();
                foreach (SurvivorDef def in SurvivorCatalog.orderedSurvivorDefs)
                    if (def && !def.hidden && BotSettings.IsUsable(def))
                    {
                        SurvivorIcon icon = MakeSurvivorIcon(def);
                        survivors.Add(icon);
                        survivorByDef[def] = icon;
                    }
            }
            foreach (BotSlot slot in BotSettings.Slots)
            {
                SlotView view = views[slot.Index];
                if (view.Survivor != slot.Survivor.Value)
                    BuildView(slot, view);
            }
        }

        private static SurvivorIcon MakeSurvivorIcon(SurvivorDef def)
        {
            CharacterBody body = def.bodyPrefab.GetComponent<CharacterBody>();
            // A survivor whose required entitlement the local user lacks stays listed but is
            // marked Locked, and DrawSurvivors ignores clicks on it.
            bool owned = def.CheckLocalUserHasRequiredEntitlement();

            // Tuned when there is a skill helper for the body, Mod when the body comes with an AI
            // master of its own, Generic otherwise.
            AiKind ai = AiSkillHelperCatalog.Has(BodyCatalog.GetBodyName(body.bodyIndex)) ? AiKind.Tuned
                : MasterCatalog.FindAiMasterIndexForBody(body.bodyIndex) != MasterCatalog.MasterIndex.none ? AiKind.Mod
                : AiKind.Generic;

            // portraitIcon is a texture, not a sprite, so Uv keeps its full default. A primary
            // colour with zero alpha falls back to the accent colour.
            return new SurvivorIcon
            {
                Def = def,
                Ai = ai,
                Name = Helpers.Lang(def.displayNameToken, def.cachedName),
                Subtitle = Helpers.Lang(body.subtitleNameToken, ""),
                Description = !owned ? "You don't own the DLC for this survivor."
                    : AiDescription(ai),
                Texture = body.portraitIcon,
                Color = def.primaryColor.a > 0f ? def.primaryColor : Styles.Accent,
                Locked = !owned,
            };
        }

        private static string AiDescription(AiKind ai) => ai switch
        {
            AiKind.Tuned => "Hand-tuned AI for this survivor (from PlayerBots): knows when to use every skill.",
            AiKind.Mod => "Uses the AI that came with this survivor's mod.",
            _ => "No AI was made for this survivor, so the bot uses a generic one and plays simpler.",
        };

        private void BuildView(BotSlot slot, SlotView view)
        {
            // The lists are cleared and refilled in catalog order, so each skin's index is the
            // value stored in slot.Skin, and each variant's index is the value passed to SetSkill.
            view.Survivor = slot.Survivor.Value;
            view.Skins.Clear();
            view.Skills.Clear();

            SurvivorDef def = slot.ResolveSurvivor();
            // With no survivor to resolve, the view has no icon and empty lists. The tabs and the
            // hero then show "?", and the skin and skill sections are hidden.
            if (!def) { view.Icon = null; return; }
            // A survivor missing from the list, such as a hidden one, still gets an icon; it is
            // built here and is not cached.
            view.Icon = survivorByDef.TryGetValue(def, out SurvivorIcon icon) ? icon : MakeSurvivorIcon(def);

            CharacterBody body = def.bodyPrefab.GetComponent<CharacterBody>();
            BodyIndex bodyIndex = body.bodyIndex;

            foreach (SkinDef skin in SkinCatalog.GetBodySkinDefs(bodyIndex))
            {
                Icon entry = new Icon
                {
                    Name = Helpers.Lang(skin ? skin.nameToken : null, skin ? skin.name : "?"),
                    Subtitle = "Skin",
                    Color = view.Icon.Color,
                };
                SetSprite(entry, skin ? skin.icon : null);
                view.Skins.Add(entry);
            }

            // A null slot array is treated as empty, so the body simply has no skill rows.
            GenericSkill[] slots = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex) ?? Array.Empty<GenericSkill>();
            SkillLocator locator = body.GetComponent<SkillLocator>();
            for (int i = 0; i < slots.Length; i++)
            {
                GenericSkill generic = slots[i];
                // Only slots with more than one skill to choose from are listed.
                if (!generic || generic.hideInLoadoutSelect || !generic.skillFamily
                    || generic.skillFamily.variants.Length <= 1) continue;

                // Slot keeps the index into the full slot array, gaps included. For example, with
                // slots 0 to 4 and slot 1 hidden, the rows carry 0, 2, 3 and 4.
                SkillRow row = new SkillRow { Slot = i, Title = SlotTitle(generic, locator) };
                foreach (SkillFamily.Variant variant in generic.skillFamily.variants)
                {
                    SkillDef skill = variant.skillDef;
                    Icon entry = new Icon { Subtitle = row.Title, Color = view.Icon.Color };
                    if (skill)
                    {
                        entry.Name = Helpers.Lang(skill.skillNameToken, skill.skillName);
                        entry.Description = Helpers.StripTags(Helpers.Lang(skill.skillDescriptionToken, ""));
                        SetSprite(entry, skill.icon);
                    }
                    else entry.Name = "?";
                    row.Variants.Add(entry);
                }
                view.Skills.Add(row);
            }
        }

        /// <summary>
        /// The name a skill slot carries in the loadout: its own title token, or else the name of the
        /// kind of slot it is.
        /// </summary>
        private static string SlotTitle(GenericSkill slot, SkillLocator locator)
        {
            if (!string.IsNullOrWhiteSpace(slot.loadoutTitleToken))
                return Helpers.Lang(slot.loadoutTitleToken, "Skill");
            // Without a SkillLocator the kind is None, and the title falls through to Misc.
            SkillSlot kind = locator ? locator.FindSkillSlot(slot) : SkillSlot.None;
            return kind switch
            {
                SkillSlot.Primary => Helpers.Lang("LOADOUT_SKILL_PRIMARY", "Primary"),
                SkillSlot.Secondary => Helpers.Lang("LOADOUT_SKILL_SECONDARY", "Secondary"),
                SkillSlot.Utility => Helpers.Lang("LOADOUT_SKILL_UTILITY", "Utility"),
                SkillSlot.Special => Helpers.Lang("LOADOUT_SKILL_SPECIAL", "Special"),
                _ => Helpers.Lang("LOADOUT_SKILL_MISC", "Misc"),
            };
        }

        /// <summary>
        /// Leaves Texture null when there is no sprite or no texture, and DrawCell then prints the
        /// name in the cell instead.
        /// </summary>
        private static void SetSprite(Icon icon, Sprite sprite)
        {
            if (sprite && sprite.texture)
            {
                icon.Texture = sprite.texture;
                icon.Uv = Helpers.SpriteUv(sprite);
            }
        }

        /// <summary>Draws the button and, while the panel is open, its window.</summary>
        public void OnGUI()
        {
            bool buttonVisible = ButtonVisible;
            // With nothing to draw, the skin, the logo and the matrix are left alone.
            if (!buttonVisible && !open) return;

            Styles.Init();
            if (!logo) logo = LoadLogo();

            // Everything is laid out for a 1080-pixel-high screen, then limited by the screen
            // width and by the last window height. On 2560x1440 with UiScale 1 and a 700-high
            // window, the three values are 1440/1080 = 1.33, 2560/580 = 4.41 and 1440/786 = 1.83,
            // so the scale is 1.33.
            float scale = Screen.height / 1080f * BotSettings.UiScale.Value;
            scale = Mathf.Min(scale, Screen.width / (WindowWidth + Margin * 2f));
            // The open window has to fit the screen's height too.
            if (lastHeight > 0f)
                scale = Mathf.Min(scale, Screen.height / (lastHeight + ButtonHeight + Margin * 3f));
            // The scale never drops below 0.3, even if the window then no longer fits.
            scale = Mathf.Max(scale, 0.3f);
            guiScale = scale;

            Matrix4x4 saved = GUI.matrix;
            GUISkin savedSkin = GUI.skin;
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            GUI.skin = Styles.Skin;
            // View size in scaled GUI units, which all the layout below uses.
            float width = Screen.width / scale;
            float height = Screen.height / scale;

            // The blocker is fed only on repaint, once per frame, with rects converted back to
            // screen pixels by Scaled.
            bool repaint = Event.current.type == EventType.Repaint;
            if (repaint) blocker.Begin();

            if (buttonVisible)
            {
                Rect button = DrawTopButton(width);
                if (repaint) blocker.Add(Scaled(button, scale));
            }

            if (open && survivors != null)
            {
                if (!positioned)
                {
                    // First placement after each Open: right-aligned like the button, and 8 units
                    // below it.
                    windowRect = new Rect(width - WindowWidth - Margin, Margin + ButtonHeight + 8f, WindowWidth, 0f);
                    positioned = true;
                }
                drawnWindowRect = windowRect;
                // A height of 0 lets GUILayout size the window to its content on every pass; the
                // returned rect carries drags and the new height.
                windowRect = GUILayout.Window(WindowId, new Rect(windowRect.x, windowRect.y, WindowWidth, 0f),
                    DrawWindow, GUIContent.none, GUILayout.Width(WindowWidth));
                // Clamping keeps a dragged window on screen. The Max stops the limit going
                // negative when the window is larger than the view, which pins the window at 0.
                windowRect.x = Mathf.Clamp(windowRect.x, 0f, Mathf.Max(0f, width - windowRect.width));
                windowRect.y = Mathf.Clamp(windowRect.y, 0f, Mathf.Max(0f, height - windowRect.height));
                lastHeight = windowRect.height;
                if (repaint) blocker.Add(Scaled(windowRect, scale));
            }

            // IMGUI windows are drawn over the rest of OnGUI, so the cursor drawn here covers the
            // button, and DrawWindow draws it again over the window.
            if (buttonVisible)
                DrawGameCursor(Vector2.zero);

            if (repaint) blocker.End();
            // The matrix and skin are restored so that other IMGUI drawing is not scaled or
            // restyled.
            GUI.matrix = saved;
            GUI.skin = savedSkin;
        }

        private static Rect Scaled(Rect rect, float scale) =>
            new Rect(rect.x * scale, rect.y * scale, rect.width * scale, rect.height * scale);

        /// <summary>
        /// The button at the top right.  Its badge shows how many teammates are active while the mod
        /// is switched on, and clicking it opens or closes the panel.
        /// </summary>
        private Rect DrawTopButton(float viewWidth)
        {
            Rect rect = new Rect(viewWidth - ButtonWidth - Margin, Margin, ButtonWidth, ButtonHeight);
            Event input = Event.current;
            bool hover = rect.Contains(input.mousePosition);
            // The click is used so no other control handles it, and Toggle is queued for the next
            // Update.
            if (hover && input.type == EventType.MouseDown && input.button == 0)
            {
                input.Use();
                Queue(Toggle);
            }

            if (input.type == EventType.Repaint)
            {
                Color fill = open ? Styles.Accent : hover ? Styles.CellHover : Styles.WindowBg;
                // The fill inset by 1 unit over the outer fill leaves a border in the outer
                // colour.
                Styles.Fill(rect, 10, open ? Styles.Accent : (Color)new Color32(44, 52, 68, 255));
                Styles.Fill(Helpers.Inset(rect, 1f), 10, fill);

                if (logo)
                {
                    Rect mark = new Rect(rect.x + 4f, rect.y + 4f, 30f, 30f);
                    GUI.DrawTexture(mark, logo);
                    // Rounds the logo's corners with the button's current fill colour.
                    Styles.Mask(mark, 7, fill);
                }
                Color text = open ? Styles.TextDark : Color.white;
                GUI.Label(new Rect(rect.x + 41f, rect.y, 100f, rect.height),
                    $"<b><color=#{ColorUtility.ToHtmlStringRGB(text)}>FakeFriend</color></b>", Styles.Label);

                // The badge shows 0 while the master switch is off, even when teammates are
                // active.
                int count = BotSettings.Enabled.Value ? BotSettings.ActiveCount : 0;
                Rect badge = new Rect(rect.xMax - 31f, rect.y + 8f, 22f, 22f);
                Styles.Circle(badge, open ? Styles.TextDark : count > 0 ? Styles.Accent : Styles.CellHover);
                GUI.Label(badge, $"<b><color=#{ColorUtility.ToHtmlStringRGB(open ? Styles.Accent : Styles.TextDark)}>{count}</color></b>",
                    Styles.Center);
            }
            return rect;
        }

        private void DrawWindow(int id)
        {
            // Cleared on each pass, so the footer shows only what DrawGrid finds under the mouse
            // in this same pass; the footer is drawn after the grids for that reason.
            hovered = null;

            DrawHeader();

            if (!IsHost)
                GUILayout.Label("You are a client in someone else's lobby: only the host's FakeFriends join, so these settings do nothing here.",
                    Styles.Banner);

            DrawTabs();
            BotSlot slot = BotSettings.Slots[selected];
            // An inactive selected slot shows the empty state instead of the editor.
            if (!slot.Active.Value)
            {
                DrawEmptyState();
            }
            else
            {
                GUILayout.BeginVertical(Styles.Card);
                DrawHero(slot);
                DrawSurvivors(slot);
                DrawSkins(slot);
                DrawSkills(slot);
                DrawItems(slot);
                GUILayout.EndVertical();
            }

            DrawFooter();
            // Inside the window, GUI coordinates are relative to the window, so the cursor is
            // offset by the window's position.
            DrawGameCursor(drawnWindowRect.position);

            // The drag handle covers the top 52 units and the left 428, leaving the right end of
            // the header to the switch and the close button.
            GUI.DragWindow(new Rect(0f, 0f, 428f, 52f));
        }

        private void DrawHeader()
        {
            GUILayout.BeginHorizontal(GUILayout.Height(40f));

            Rect logoRect = GUILayoutUtility.GetRect(ButtonHeight, ButtonHeight, GUILayout.Width(ButtonHeight), GUILayout.Height(ButtonHeight));
            if (logo && Event.current.type == EventType.Repaint)
            {
                GUI.DrawTexture(logoRect, logo);
                Styles.Mask(logoRect, 9, Styles.WindowBg);
            }
            GUILayout.Space(8f);

            GUILayout.BeginVertical();
            GUILayout.Label("FakeFriend", Styles.Title, GUILayout.Height(Margin + 8f));
            int active = BotSettings.ActiveCount;
            GUILayout.Label(active == 0
                ? "No AI teammates yet"
                : $"{active} of {BotSettings.MaxBots} AI teammates" + (BotSettings.Enabled.Value ? "" : " · switched off"),
                Styles.Subtitle);
            GUILayout.EndVertical();

            GUILayout.FlexibleSpace();

            // The master switch, with its state in words beside it.
            GUILayout.BeginVertical();
            GUILayout.Space(6f);
            GUILayout.BeginHorizontal();
            GUILayout.Label(BotSettings.Enabled.Value ? "<b>ON</b>" : "<b>OFF</b>", Styles.Small,
                GUILayout.Height(26f));
            // Switch only reports a click; the flip is queued, so the label and the switch show
            // the same state through all of this frame's passes.
            if (Switch(BotSettings.Enabled.Value))
                Queue(() => BotSettings.Enabled.Value = !BotSettings.Enabled.Value);
            GUILayout.Space(10f);
            if (GUILayout.Button("×", Styles.Close, GUILayout.Width(28f), GUILayout.Height(28f)))
                Queue(Close);
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
            GUILayout.Space(6f);
        }

        /// <summary>
        /// Draws a toggle for the given state and returns true only on a left mouse down over it;
        /// it never changes the state itself.
        /// </summary>
        private bool Switch(bool on)
        {
            Rect rect = GUILayoutUtility.GetRect(50f, 26f, GUILayout.Width(50f), GUILayout.Height(26f));
            Event input = Event.current;
            bool hover = rect.Contains(input.mousePosition);
            if (input.type == EventType.Repaint)
            {
                Color fill = on ? Styles.Green : (Color)new Color32(58, 64, 80, 255);
                if (hover) fill = Color.Lerp(fill, Color.white, 0.15f);
                Styles.Fill(rect, 10, fill);
                // The knob sits 3 units from the right end when on, and 3 units from the left end
                // when off.
                Styles.Circle(new Rect(on ? rect.xMax - 23f : rect.x + 3f, rect.y + 3f, 20f, 20f), Color.white);
            }
            if (hover && input.type == EventType.MouseDown && input.button == 0)
            {
                input.Use();
                return true;
            }
            return false;
        }

        private void DrawTabs()
        {
            // Four tabs of 125.5 with three 6-unit gaps add up to 520, exactly ContentWidth.
            const float width = 125.5f;
            Rect area = GUILayoutUtility.GetRect(ContentWidth, 54f, GUILayout.Width(ContentWidth), GUILayout.Height(54f));
            Event input = Event.current;
            int visible = 0;
            bool shownAdd = false;
            foreach (BotSlot slot in BotSettings.Slots)
            {
                bool add = !slot.Active.Value;
                // Only the first inactive slot gets a tab, and it is shown as the add tab; clients
                // see no add tab. With slots 0 and 2 active, the tabs read slot 0, add, slot 2.
                if (add && (shownAdd || !IsHost)) continue;
                shownAdd |= add;

                Rect rect = new Rect(area.x + visible * (width + 6f), area.y, width, area.height);
                visible++;
                bool hover = rect.Contains(input.mousePosition);
                if (hover && input.type == EventType.MouseDown && input.button == 0)
                {
                    input.Use();
                    // The index is captured in a local so the queued lambda selects this tab's
                    // slot.
                    int index = slot.Index;
                    if (add) Queue(AddBot); else Queue(() => selected = index);
                }
                // Clicks are handled on every event, but drawing happens only on repaint.
                if (input.type != EventType.Repaint) continue;
                if (add) DrawAddTab(rect, hover); else DrawBotTab(rect, slot, hover);
            }
            GUILayout.Space(4f);
        }

        private void DrawBotTab(Rect rect, BotSlot slot, bool hover)
        {
            bool isSelected = slot.Index == selected;
            Color fill = isSelected ? Styles.CardBg : hover ? Styles.CellHover : Styles.CellBg;
            Styles.Fill(rect, 10, fill);
            if (isSelected) Styles.Ring(rect, 10, Styles.Accent);

            SurvivorIcon survivor = views[slot.Index].Icon;
            Rect badge = new Rect(rect.x + 8f, rect.y + 8f, ButtonHeight, ButtonHeight);
            if (survivor != null && survivor.Texture)
                GUI.DrawTextureWithTexCoords(badge, survivor.Texture, survivor.Uv, true);
            Styles.Mask(badge, 8, fill);

            float x = badge.xMax + 8f;
            float innerWidth = rect.xMax - x - 6f;
            GUI.Label(new Rect(x, rect.y + 9f, innerWidth, 18f), slot.Name, Styles.TabName);
            GUI.Label(new Rect(x, rect.y + 27f, innerWidth, 16f), survivor != null ? survivor.Name : "?", Styles.TabSub);

            // Health bar, while the bot is in the run.
            FakeBot bot = manager.Bots[slot.Index];
            // The bar shows only while a run exists and the bot has a master; a dead bot shows an
            // empty bar.
            if (Run.instance && bot.Master)
            {
                Rect bar = new Rect(x, rect.yMax - 9f, innerWidth, 3f);
                Color saved = GUI.color;
                GUI.color = new Color(0f, 0f, 0f, 0.5f);
                GUI.DrawTexture(bar, Texture2D.whiteTexture);
                float fraction = bot.IsAlive ? bot.Body.healthComponent.combinedHealthFraction : 0f;
                // Over half health is green, over a quarter is gold, anything else is red: 0.3 is
                // gold and 0.25 is red.
                GUI.color = fraction > 0.5f ? Styles.Green : fraction > 0.25f ? Styles.Gold : Styles.Red;
                GUI.DrawTexture(new Rect(bar.x, bar.y, bar.width * fraction, bar.height), Texture2D.whiteTexture);
                GUI.color = saved;
            }
        }

        private static void DrawAddTab(Rect rect, bool hover)
        {
            Styles.Fill(rect, 10, hover ? Styles.CellHover : (Color)new Color32(18, 22, 30, 255));
            Styles.Ring(rect, 10, hover ? Styles.Accent : (Color)new Color32(44, 52, 68, 255));
            GUI.Label(rect, hover ? "<b><color=#6ec8f5>+  Add FakeFriend</color></b>" : "<b><color=#8a94a6>+  Add FakeFriend</color></b>",
                Styles.Center);
        }

        private void DrawEmptyState()
        {
            GUILayout.BeginVertical(Styles.Card, GUILayout.Height(150f));
            GUILayout.FlexibleSpace();
            GUILayout.Label("<b>No FakeFriends in your team.</b>", Styles.Center);
            GUILayout.Label("Add up to four AI teammates and pick who each of them plays.", Styles.DimCenter);
            GUILayout.Space(8f);
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            // Greys out the button for clients, and restores enabled right after so later controls
            // stay clickable.
            GUI.enabled = IsHost;
            if (GUILayout.Button("+  Add FakeFriend", GUILayout.Width(190f), GUILayout.Height(34f)))
                Queue(AddBot);
            GUI.enabled = true;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
        }

        private void DrawHero(BotSlot slot)
        {
            SurvivorIcon survivor = views[slot.Index].Icon;
            FakeBot bot = manager.Bots[slot.Index];

            GUILayout.BeginHorizontal(GUILayout.Height(88f));
            Rect portrait = GUILayoutUtility.GetRect(84f, 84f, GUILayout.Width(84f), GUILayout.Height(84f));
            if (Event.current.type == EventType.Repaint)
            {
                Styles.Fill(portrait, 12, Styles.CellBg);
                if (survivor != null && survivor.Texture)
                    GUI.DrawTextureWithTexCoords(portrait, survivor.Texture, survivor.Uv, true);
                Styles.Mask(portrait, 12, Styles.CardBg);
                Styles.Ring(portrait, 12, survivor != null ? survivor.Color : Styles.Accent);
            }
            GUILayout.Space(12f);

            GUILayout.BeginVertical();
            GUILayout.Label(slot.Name.ToUpperInvariant(), Styles.Section);
            GUILayout.Label(survivor != null ? survivor.Name : "?", Styles.HeroName, GUILayout.Height(24f));
            GUILayout.BeginHorizontal();
            if (survivor != null)
            {
                DrawAiChip(survivor.Ai);
                if (!string.IsNullOrEmpty(survivor.Subtitle))
                    GUILayout.Label(survivor.Subtitle, Styles.Dim, GUILayout.Height(18f));
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            // The bot's status line is shown only during a run.
            if (Run.instance)
                GUILayout.Label(bot.Status(), Styles.Dim);
            GUILayout.EndVertical();

            GUILayout.BeginVertical(GUILayout.Width(130f));
            if (IsHost)
            {
                if (Run.instance)
                {
                    // Apply is clickable only while the bot is outdated, and Bring to me only
                    // while it is alive; enabled is restored before Remove.
                    GUI.enabled = bot.IsOutdated;
                    if (GUILayout.Button(bot.IsOutdated ? "Apply changes" : "Up to date", GUILayout.Height(26f)))
                        Queue(bot.Apply);
                    GUI.enabled = bot.IsAlive;
                    if (GUILayout.Button("Bring to me", GUILayout.Height(26f)))
                        Queue(bot.BringToMe);
                    GUI.enabled = true;
                }
                else GUILayout.Space(30f);
                // Remove is queued with the slot captured, and RemoveBot then moves the selection
                // to the first active slot.
                if (GUILayout.Button("Remove", Styles.DangerButton, GUILayout.Height(26f)))
                    Queue(() => RemoveBot(slot));
            }
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// What kind of AI the bot comes with, so the two kinds that actually play are not told apart
        /// only by how much a description says.
        /// </summary>
        private static void DrawAiChip(AiKind ai)
        {
            string text;
            Color color;
            switch (ai)
            {
                case AiKind.Tuned:
                    text = "TUNED AI";
                    color = Styles.Green;
                    break;
                case AiKind.Mod:
                    text = "MOD AI";
                    color = Styles.Gold;
                    break;
                default:
                    text = "GENERIC AI";
                    color = new Color32(150, 158, 174, 255);
                    break;
            }
            Color saved = GUI.backgroundColor;
            // Tints the chip's background, and restores the colour for later controls.
            GUI.backgroundColor = color;
            GUILayout.Label(text, Styles.Chip, GUILayout.Height(18f));
            GUI.backgroundColor = saved;
        }

        private void DrawSurvivors(BotSlot slot)
        {
            GUILayout.Label("CHARACTER", Styles.Section);
            SurvivorDef current = slot.ResolveSurvivor();
            // A click chooses: the footer carries the name and what the bot's AI knows.
            int pick = DrawGrid(survivors.Count, i => survivors[i], i => survivors[i].Def == current,
                64f, 64f, 2.5f, ref survivorScroll, SheetWidth);
            // Locked survivors show in the grid and in the footer on hover, but a click on one
            // does nothing.
            if (pick >= 0 && !survivors[pick].Locked)
            {
                SurvivorDef def = survivors[pick].Def;
                Queue(() => slot.SelectSurvivor(def));
            }
        }

        private void DrawSkins(BotSlot slot)
        {
            List<Icon> skins = views[slot.Index].Skins;
            // There is no skin section when the body has one skin or none.
            if (skins.Count <= 1) return;

            // A stored skin outside the list is shown as skin 0.
            int selectedSkin = slot.Skin.Value >= 0 && slot.Skin.Value < skins.Count ? slot.Skin.Value : 0;
            GUILayout.Label("SKIN   <color=#eaeef4>" + skins[selectedSkin].Name + "</color>", Styles.Section);
            int pick = DrawGrid(skins.Count, i => skins[i], i => i == selectedSkin,
                48f, 48f, 2f, ref skinScroll, SheetWidth);
            if (pick >= 0)
                Queue(() => slot.Skin.Value = pick);
        }

        private void DrawSkills(BotSlot slot)
        {
            List<SkillRow> rows = views[slot.Index].Skills;
            if (rows.Count == 0) return;
            GUILayout.Label("SKILLS", Styles.Section);

            foreach (SkillRow row in rows)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(row.Title, Styles.Dim, GUILayout.Width(92f), GUILayout.Height(44f));
                uint chosen = slot.GetSkill(row.Slot);
                // An out-of-range choice is shown as the first variant.
                if (chosen >= (uint)row.Variants.Count) chosen = 0;
                // maxRows 0 means the row never scrolls, so a throwaway scroll position is enough.
                // With a width of 400, (400 - 12) / 44 gives 8 columns before the variants wrap.
                Vector2 scroll = Vector2.zero;
                int pick = DrawGrid(row.Variants.Count, i => row.Variants[i], i => i == chosen,
                    44f, 44f, 0f, ref scroll, 400f);
                GUILayout.EndHorizontal();
                if (pick >= 0)
                {
                    // The slot index is copied so each queued lambda sets the row it was clicked
                    // in.
                    int skillSlot = row.Slot;
                    Queue(() => slot.SetSkill(skillSlot, (uint)pick));
                }
            }
        }

        private void DrawItems(BotSlot slot)
        {
            GUILayout.Label("ITEMS", Styles.Section);
            int mode = (int)slot.Items.Value;
            GUILayout.BeginHorizontal();
            // Toolbar takes the mode as an index into ItemModeNames and returns the clicked index.
            int newMode = GUILayout.Toolbar(mode, ItemModeNames, Styles.Segment);
            GUILayout.EndHorizontal();
            if (newMode != mode) Queue(() => slot.Items.Value = (ItemMode)newMode);
            // The text follows the stored mode until the queued change runs in the next Update;
            // the clamp covers a mode value outside the three names.
            GUILayout.Label(ItemModeHelp[Mathf.Clamp(mode, 0, ItemModeHelp.Length - 1)], Styles.Dim);
        }

        private void DrawFooter()
        {
            // Reserves its own height so the window does not grow as the text changes.
            string name, help;
            if (hovered != null)
            {
                string subtitle = string.IsNullOrEmpty(hovered.Subtitle) ? "" : "   <size=12><color=#8a94a6>" + hovered.Subtitle + "</color></size>";
                name = "<b><color=#" + ColorUtility.ToHtmlStringRGB(hovered.Color) + ">" + hovered.Name + "</color></b>" + subtitle;
                help = string.IsNullOrEmpty(hovered.Description) ? " " : hovered.Description;
            }
            else
            {
                name = "<color=#8a94a6>Hover over something to see what it is.</color>";
                help = Run.instance
                    ? $"{BotSettings.PanelKey.Value} or the FakeFriend button (in the pause menu) opens this menu. Changes to a bot's character apply with Apply changes."
                    : $"Your FakeFriends join next to you when the run starts. In the run, {BotSettings.PanelKey.Value} opens this menu.";
            }
            GUILayout.Space(4f);
            // The fixed 58-unit height is what keeps the window's size steady as the hover text
            // changes.
            GUILayout.BeginVertical(GUILayout.Height(58f));
            GUILayout.Label(name, Styles.Small);
            GUILayout.Label(help, Styles.Dim);
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Lays icons out in a wrapping grid, inside a scroll view once there are more than maxRows
        /// rows. Returns the index clicked this frame, or -1.
        /// </summary>
        private int DrawGrid(int count, Func<int, Icon> iconAt, Func<int, bool> isSelected,
            float cellWidth, float cellHeight, float maxRows, ref Vector2 scroll, float width)
        {
            Event input = Event.current;
            int pick = -1;
            // Columns fill the width minus the scrollbar, with at least one. In the survivor grid,
            // (496 - 12) / 64 = 7.56 gives 7 columns, so 20 survivors make 3 rows; 3 exceeds 2.5,
            // so the grid scrolls inside a 160-high view.
            int columns = Mathf.Max(1, Mathf.FloorToInt((width - ScrollbarWidth) / cellWidth));
            int rows = (count + columns - 1) / columns;
            // At least 1, so an empty grid still reserves a rect.
            float fullHeight = Mathf.Max(rows * cellHeight, 1f);
            bool scrolling = maxRows > 0f && rows > maxRows;
            float visible = scrolling ? maxRows * cellHeight : fullHeight;

            if (scrolling)
                scroll = GUILayout.BeginScrollView(scroll, false, true,
                    GUILayout.Height(visible), GUILayout.Width(width));

            Rect area = GUILayoutUtility.GetRect(columns * cellWidth, fullHeight, GUILayout.ExpandWidth(false));

            // Only the cells that can be seen through the scroll view are drawn and clicked.
            float top = scrolling ? scroll.y : float.NegativeInfinity;
            float bottom = scrolling ? scroll.y + visible : float.PositiveInfinity;
            // Inside the scroll view, positions are in content coordinates, so the visible band
            // runs from scroll.y down by the view height. A mouse outside that band hovers
            // nothing, even over a cell that is clipped there.
            bool inScroll = input.mousePosition.y >= top && input.mousePosition.y <= bottom;

            for (int i = 0; i < count; i++)
            {
                int row = i / columns, column = i % columns;
                // Each cell is inset 3 units on every side within its grid square, leaving 6-unit
                // gaps between icons.
                Rect cell = new Rect(area.x + column * cellWidth + 3f, area.y + row * cellHeight + 3f,
                    cellWidth - 6f, cellHeight - 6f);
                if (cell.yMax < top || cell.y > bottom) continue;

                Icon icon = iconAt(i);
                bool hover = inScroll && cell.Contains(input.mousePosition);
                if (hover)
                {
                    // Hovering alone sets the footer text; only a left mouse down also picks the
                    // cell.
                    hovered = icon;
                    if (input.type == EventType.MouseDown && input.button == 0)
                    {
                        pick = i;
                        input.Use();
                    }
                }
                if (input.type == EventType.Repaint)
                    DrawCell(cell, icon, isSelected(i), hover);
            }

            if (scrolling) GUILayout.EndScrollView();
            return pick;
        }

        /// <summary>
        /// A grid cell: the icon masked to a rounded shape, dimmed and marked when locked, and ringed
        /// when chosen or hovered.
        /// </summary>
        private static void DrawCell(Rect rect, Icon icon, bool selected, bool hover)
        {
            Styles.Fill(rect, 8, hover ? Styles.CellHover : Styles.CellBg);

            Color saved = GUI.color;
            if (icon.Texture)
            {
                // Locked icons are drawn at quarter alpha, and a DLC mark goes over them below.
                GUI.color = icon.Locked ? new Color(1f, 1f, 1f, 0.25f) : Color.white;
                GUI.DrawTextureWithTexCoords(rect, icon.Texture, icon.Uv, true);
                GUI.color = saved;
            }
            else GUI.Label(rect, $"<size=10>{icon.Name}</size>", Styles.Center);

            // The mask drawn over the texture rounds the corners in the card colour; the ring is
            // drawn last so it sits on top.
            Styles.Mask(rect, 8, Styles.CardBg);
            if (icon.Locked)
                GUI.Label(rect, "<size=10><b><color=#8a94a6>DLC</color></b></size>", Styles.Center);

            if (selected) Styles.Ring(rect, 8, Styles.Accent);
            else if (hover) Styles.Ring(rect, 8, new Color(1f, 1f, 1f, 0.4f));
        }

        /// <summary>
        /// Draws the game's own cursor images through IMGUI, so the cursor shows on top of the panel.
        /// offset is the window's position when it is drawn inside the window.
        /// </summary>
        private void DrawGameCursor(Vector2 offset)
        {
            if (Event.current.type != EventType.Repaint) return;

            Color saved = GUI.color;
            foreach (MPEventSystem system in MPEventSystem.readOnlyInstancesList)
            {
                // Only event systems with a visible cursor are drawn, so nothing shows while the
                // cursor is hidden.
                if (!system || !system.isCursorVisible) continue;
                CursorIndicatorController indicator = system.GetComponentInChildren<CursorIndicatorController>();
                if (!indicator) continue;

                indicator.GetComponentsInChildren(false, cursorImages);
                foreach (Image image in cursorImages)
                {
                    if (!image.enabled || !image.sprite) continue;
                    Canvas canvas = image.canvas;
                    // Overlay canvases convert without a camera; the others convert through their
                    // worldCamera.
                    Camera cam = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
                    image.rectTransform.GetWorldCorners(cursorCorners);
                    // Corners 0 and 2 are bottom-left and top-right, in screen pixels with y up.
                    // IMGUI has y down and is scaled, so y becomes Screen.height minus the top,
                    // and both axes are divided by guiScale. A top edge at y 900 on a 1080 screen
                    // with scale 1.33 lands at 135.
                    Vector2 bottomLeft = RectTransformUtility.WorldToScreenPoint(cam, cursorCorners[0]);
                    Vector2 topRight = RectTransformUtility.WorldToScreenPoint(cam, cursorCorners[2]);
                    Rect rect = new Rect(bottomLeft.x / guiScale - offset.x,
                        (Screen.height - topRight.y) / guiScale - offset.y,
                        (topRight.x - bottomLeft.x) / guiScale,
                        (topRight.y - bottomLeft.y) / guiScale);
                    // Draws with the image's own colour and its sprite's UVs; GUI.color is
                    // restored once after the loop.
                    GUI.color = image.color;
                    GUI.DrawTextureWithTexCoords(rect, image.sprite.texture,
                        Helpers.SpriteUv(image.sprite), true);
                }
            }
            GUI.color = saved;
        }

        /// <summary>
        /// Returns null when the resource is missing, and OnGUI then tries again on its next pass.
        /// </summary>
        private static Texture2D LoadLogo()
        {
            using Stream stream = typeof(BotPanel).Assembly.GetManifestResourceStream("FakeFriend.logo.png");
            if (stream == null) return null;
            byte[] data = new byte[stream.Length];
            // Read can return fewer bytes than asked for, so the loop runs until the buffer is
            // full or the stream ends.
            for (int offset = 0; offset < data.Length;)
            {
                int read = stream.Read(data, offset, data.Length - offset);
                if (read <= 0) break;
                offset += read;
            }
            // LoadImage replaces the 2x2 size with the image's own size. The pixels are then
            // copied into a mipmapped texture with trilinear filtering, so the logo stays smooth
            // when drawn small.
            Texture2D raw = new Texture2D(2, 2, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            ImageConversion.LoadImage(raw, data);
            Texture2D texture = new Texture2D(raw.width, raw.height, TextureFormat.RGBA32, true)
                { hideFlags = HideFlags.HideAndDontSave, filterMode = FilterMode.Trilinear, wrapMode = TextureWrapMode.Clamp };
            texture.SetPixels32(raw.GetPixels32());
            // Apply builds the mipmaps and makes the texture no longer readable; the temporary
            // texture is destroyed.
            texture.Apply(true, true);
            Object.Destroy(raw);
            return texture;
        }

        /// <summary>
        /// One cell's text and picture, also shown in the footer on hover. Uv selects the sprite's
        /// part of its texture, and covers the full texture by default.
        /// </summary>
        private class Icon
        {
            public string Name;
            public string Subtitle;
            public string Description;
            public Texture Texture;
            public Rect Uv = new Rect(0f, 0f, 1f, 1f);
            public Color Color = Styles.TextDim;
            /// <summary>
            /// Set only for survivors whose entitlement is missing, through MakeSurvivorIcon.
            /// </summary>
            public bool Locked;
        }

        private sealed class SurvivorIcon : Icon
        {
            public SurvivorDef Def;
            public AiKind Ai;
        }

        /// <summary>
        /// Which kind of AI plays a survivor.
        /// </summary>
        private enum AiKind
        {
            /// <summary>A skill helper covers the character: it knows when to use each of its skills.</summary>
            Tuned,

            /// <summary>The character comes with an AI its mod wrote.</summary>
            Mod,

            /// <summary>A generic AI plays it.</summary>
            Generic,
        }

        /// <summary>
        /// One loadout slot with more than one variant; Variants keeps the skill family's order, so
        /// a clicked index is the variant index.
        /// </summary>
        private sealed class SkillRow
        {
            public string Title;
            public int Slot;
            public readonly List<Icon> Variants = new List<Icon>();
        }

        private sealed class SlotView
        {
            /// <summary>
            /// The slot's survivor value this view was built from; EnsureCatalog rebuilds the view
            /// whenever the two differ.
            /// </summary>
            public string Survivor;
            public SurvivorIcon Icon;
            public readonly List<Icon> Skins = new List<Icon>();
            public readonly List<SkillRow> Skills = new List<SkillRow>();
        }
    }
}
