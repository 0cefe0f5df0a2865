/*
 * Builds and drives an in-game window that lists items found in chests near the player, filtered
 * by typed words, and marks the chosen chests. Finder builds its canvas on the first Open. After
 * that, each Update runs Tick, which handles keys, rescans nearby chests about once a second
 * through Rebuild, and redraws a fixed pool of row views in Render. Rebuild groups matching stacks
 * by item name into Group objects, with one Entry per chest, and flattens them into m_flat, the
 * list that selection, scrolling, expanding and picking all index into. InputGuard records when
 * the window is open or a registered search field is focused, and the Harmony patches read it to
 * hold back player input and keep the cursor free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GUIFramework;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ValheimMods.Shared;

namespace SearchEverything
{
    /// <summary>
    /// The nearby-chest search: a hotkey opens a window that filters every chest
    /// within range as you type, then marks what you pick.
    /// </summary>
    internal class Finder : MonoBehaviour
    {
        /// <summary>
        /// Size of the row-view pool and the step used by PageUp and PageDown; Build creates
        /// exactly this many RowView objects, so no more rows than this are ever shown at once.
        /// </summary>
        private const int VisibleRows = 10;
        /// <summary>
        /// Vertical pitch of each row: BuildRow places row i at RowsTop + i * RowHeight and makes
        /// it 2 units shorter, which leaves a small gap between rows.
        /// </summary>
        private const float RowHeight = 36f;
        private const float PanelWidth = 640f;
        /// <summary>
        /// Distance from the panel top to the first row, below the title, search box and status
        /// line; with the other constants the panel is 132 + 36 * 10 + 12 + 34 = 538 units tall.
        /// </summary>
        private const float RowsTop = 132f;
        /// <summary>
        /// Seconds between chest rescans while open; every Rebuild pushes m_nextScan forward by
        /// this, including rebuilds caused by typing or expanding.
        /// </summary>
        private const float RescanSeconds = 1f;

        public static Finder Instance { get; private set; }
        /// <summary>
        /// False before Build has run, and false once m_root is destroyed, since Unity object
        /// checks treat a destroyed object as false.
        /// </summary>
        public bool IsOpen => m_root && m_root.activeSelf;

        private void Awake()
        {
            Instance = this;
            m_guard = new FrameGuard(this, "the nearby search");
        }

        public void Open()
        {
            // Does nothing when the feature is off, there is no local player, or the window is
            // already up, so a repeated hotkey cannot reset the query.
            if (!Settings.Finder.Value || !Player.m_localPlayer || IsOpen) return;
            // The UI is built on first use; if Build fails because the HUD or inventory is not
            // ready yet, the window stays closed and the next Open tries again.
            if (!m_root && !Build()) return;

            // Moves the window to the end of its siblings under the root canvas so it draws after
            // them.
            m_root.transform.SetAsLastSibling();
            m_root.SetActive(true);
            InputGuard.WindowOpen = true;
            // Setting the text without notify skips OnQueryChanged, so the word list is reset by
            // hand on the next line to match the now empty box.
            m_field.SetTextWithoutNotify("");
            m_words = Array.Empty<string>();
            // Each opening starts with every group collapsed and the first row selected.
            m_expanded.Clear();
            m_selected = m_scroll = 0;
            Rebuild();
            m_focusNextFrame = true;
        }

        public void Close()
        {
            // Works before Build has run: the root is hidden only if it exists, but the open flag
            // is always cleared.
            if (m_root) m_root.SetActive(false);
            InputGuard.WindowOpen = false;
            // Restarting the grace window keeps InputGuard.Active true for this frame and the
            // next, so the input patches go on blocking game input just after the window closes.
            InputGuard.MarkActive();
            if (m_field) m_field.DeactivateInputField();
        }

        private void Update()
        {
            // Any exception from Tick is handed to the frame guard instead of escaping Update.
            try { Tick(); }
            catch (Exception e) { m_guard.Report(e); }
        }

        /// <summary>
        /// Disabling the component closes the window, which also clears InputGuard.WindowOpen.
        /// </summary>
        private void OnDisable() => Close();

        private void Tick()
        {
            // While closed, each frame clears the open flag and polls the hotkey; CanOpenNow keeps
            // the hotkey from firing while the player types elsewhere or another game screen is
            // up.
            if (!IsOpen)
            {
                InputGuard.WindowOpen = false;
                if (Settings.Finder.Value && Player.m_localPlayer && CanOpenNow()
                    && Hotkeys.Pressed(Settings.FinderKey))
                    Open();
                return;
            }

            // The window closes itself when the local player is gone or dead, when the feature is
            // turned off, or when the game menu is showing.
            if (!Player.m_localPlayer || Player.m_localPlayer.IsDead()
                || !Settings.Finder.Value || Menu.IsVisible())
            {
                Close();
                return;
            }

            if (SearchKeys.Down(KeyCode.Escape))
            {
                Close();
                return;
            }

            if (m_focusNextFrame)
            {
                m_focusNextFrame = false;
                // Focus requested by Open, by Enter with no match, or by a toggle click is applied
                // here, one Tick after the request.
                m_field.ActivateInputField();
            }

            // Arrow and page keys move the selection through m_flat. Right and Left expand or
            // collapse the group of the selected row, and this also works on a chest row, since
            // SetExpanded uses the row's group.
            if (SearchKeys.Down(KeyCode.DownArrow)) MoveSelection(1);
            if (SearchKeys.Down(KeyCode.UpArrow)) MoveSelection(-1);
            if (SearchKeys.Down(KeyCode.PageDown)) MoveSelection(VisibleRows);
            if (SearchKeys.Down(KeyCode.PageUp)) MoveSelection(-VisibleRows);
            if (SearchKeys.Down(KeyCode.RightArrow)) SetExpanded(m_selected, true);
            if (SearchKeys.Down(KeyCode.LeftArrow)) SetExpanded(m_selected, false);

            if (SearchKeys.Down(KeyCode.Return) || SearchKeys.Down(KeyCode.KeypadEnter))
            {
                if (m_flat.Count > 0)
                {
                    // Pick marks chests and closes the window, so the early return skips
                    // scrolling, rescanning and rendering for this frame.
                    Pick(m_selected);
                    return;
                }
                // Enter with no match cannot mark anything: keep the box focused so
                // the player can fix the text instead of having to click back into it.
                m_focusNextFrame = true;
            }

            // Wheel up scrolls three rows toward the top and wheel down three toward the bottom,
            // but only while the pointer is over the panel.
            float wheel = ZInput.GetMouseScrollWheel();
            if (wheel != 0f && IsPointerOver(m_panel)) Scroll(wheel > 0f ? -3 : 3);

            // The rescan keeps the list current as chests come into or leave range, while Render
            // runs every frame so hover and selection colours stay up to date.
            if (Time.time >= m_nextScan) Rebuild();
            Render();
        }

        private void OnDestroy()
        {
            InputGuard.WindowOpen = false;
            // m_root is parented under the game's canvas, not under this object, so it has to be
            // destroyed explicitly.
            if (m_root) Destroy(m_root);
        }

        private static bool CanOpenNow()
        {
            // Typing hotkey characters into Valheim's own chat or a sign would
            // otherwise pop the window open under the player.
            return !SearchKeys.IsTyping()
                && !Minimap.IsOpen()
                && !StoreGui.IsVisible()
                && !Hud.InRadial()
                && !Hud.IsPieceSelectionVisible()
                && !GameCamera.InFreeFly();
        }

        private void Rebuild()
        {
            m_nextScan = Time.time + RescanSeconds;
            // Taken before the lists are replaced, so the same row can be found again in the new
            // list.
            var selectedKey = SelectedKey();

            // The row shows how high each chest sits relative to the player.
            NearbyChests.Scan();
            // Groups are keyed by the item's shared name token, so matching stacks of one item
            // from every chest merge into one group.
            var groups = new Dictionary<string, Group>();
            foreach ((Container chest, float distance) in NearbyChests.Found)
            {
                // Recreated for each chest, so a chest adds at most one Entry per group. Example:
                // chest A with stacks of 50 and 30 wood and chest B with 20 wood give one wood
                // group with Total 100 and two entries counting 80 and 20.
                var seen = new Dictionary<string, Entry>();
                foreach (ItemDrop.ItemData item in chest.GetInventory().GetAllItems())
                {
                    if (!Matcher.Matches(item, m_words)) continue;
                    string key = item.m_shared.m_name;
                    if (!groups.TryGetValue(key, out Group group))
                    {
                        // Name and Rank are computed once, when the first matching stack creates
                        // the group, from the localized item name and the current words.
                        string name = Matcher.Localize(key);
                        group = new Group
                        {
                            Key = key,
                            Name = name,
                            Icon = item.GetIcon(),
                            Rank = Matcher.NameRank(name, m_words)
                        };
                        groups[key] = group;
                    }
                    group.Total += item.m_stack;

                    // One row per (type, chest), holding the stacks together.
                    if (!seen.TryGetValue(key, out Entry entry))
                    {
                        // Distance comes from the scan; Height is the chest's y offset from
                        // NearbyChests.Origin, which Render turns into an up or down note.
                        entry = new Entry
                        {
                            Chest = chest,
                            Name = Matcher.Localize(chest.GetInventory().GetName()),
                            Distance = distance,
                            Height = chest.transform.position.y - NearbyChests.Origin.y
                        };
                        seen[key] = entry;
                        // Because this runs for the same stack that created the group, every group
                        // holds at least one Entry.
                        group.Chests.Add(entry);
                    }
                    entry.Count += item.m_stack;
                }
            }

            m_groups.Clear();
            // Sorted by Rank ascending, then by name ignoring case in the current culture, so
            // groups with equal ranks read alphabetically.
            m_groups.AddRange(groups.Values.OrderBy(g => g.Rank)
                .ThenBy(g => g.Name, StringComparer.CurrentCultureIgnoreCase));

            // m_flat holds one header row (Entry null) per group, each followed by its chest rows
            // only when the group's key is in m_expanded.
            m_flat.Clear();
            foreach (Group group in m_groups)
            {
                m_flat.Add((group, null));
                if (m_expanded.Contains(group.Key))
                    foreach (Entry entry in group.Chests) m_flat.Add((group, entry));
            }

            // Keep the selection on the same row when the results shift around,
            // rather than jumping to whatever now sits at that index.
            int found = m_flat.FindIndex(row => row.Group.Key == selectedKey.key
                && (row.Entry != null) == selectedKey.isEntry
                && (!selectedKey.isEntry || row.Entry.Chest == selectedKey.chest));
            // If the old row no longer exists, the old index is clamped into the new list; an
            // empty list leaves the selection at 0.
            m_selected = found >= 0 ? found : Mathf.Clamp(m_selected, 0,
                Mathf.Max(0, m_flat.Count - 1));
            KeepSelectionVisible();
        }

        private (string key, bool isEntry, Container chest) SelectedKey()
        {
            // An out-of-range selection, as with an empty list, yields a null key that no row
            // matches.
            if (m_selected < 0 || m_selected >= m_flat.Count) return (null, false, null);
            (Group group, Entry entry) = m_flat[m_selected];
            return (group.Key, entry != null, entry?.Chest);
        }

        private void OnQueryChanged(string text)
        {
            m_words = Matcher.Parse(text);
            m_selected = m_scroll = 0;
            // Rebuild may move the selection to wherever the old first row landed and scroll to
            // it, which is why both values are zeroed again afterwards.
            Rebuild();
            // The selection and scroll reset so typing always shows the best match first.
            m_selected = m_scroll = 0;
        }

        private void MoveSelection(int delta)
        {
            if (m_flat.Count == 0) return;
            // Clamped at both ends, so PageDown near the bottom stops on the last row rather than
            // wrapping.
            m_selected = Mathf.Clamp(m_selected + delta, 0, m_flat.Count - 1);
            KeepSelectionVisible();
        }

        private void Scroll(int delta)
        {
            // The first visible row runs from 0 to Count - VisibleRows. With 25 rows it can be 0
            // through 15; with 10 or fewer rows it stays 0. The selection is then pulled into the
            // visible range.
            m_scroll = Mathf.Clamp(m_scroll + delta, 0, Mathf.Max(0, m_flat.Count - VisibleRows));
            // Follow the wheel: the list must not snap back to the selection.
            m_selected = Mathf.Clamp(m_selected, m_scroll,
                Mathf.Min(m_flat.Count - 1, m_scroll + VisibleRows - 1));
        }

        private void KeepSelectionVisible()
        {
            // Scrolls just enough to bring the selection into view: selecting row 12 with scroll 0
            // gives scroll 12 - 10 + 1 = 3, showing rows 3 through 12.
            if (m_selected < m_scroll) m_scroll = m_selected;
            if (m_selected >= m_scroll + VisibleRows) m_scroll = m_selected - VisibleRows + 1;
            // The final clamp keeps the view from running past the end when the list has shrunk.
            m_scroll = Mathf.Clamp(m_scroll, 0, Mathf.Max(0, m_flat.Count - VisibleRows));
        }

        private void SetExpanded(int index, bool expanded)
        {
            if (index < 0 || index >= m_flat.Count) return;
            Group group = m_flat[index].Group;
            // Returns early when the group is already in the requested state, so no rebuild
            // happens.
            if (expanded == m_expanded.Contains(group.Key)) return;
            if (expanded) m_expanded.Add(group.Key);
            else m_expanded.Remove(group.Key);

            // Keep the row under the cursor, so the list does not scroll away on expand.
            m_selected = m_flat.FindIndex(row => row.Group == group && row.Entry == null);
            // The index above was found in the old m_flat, where the header row still exists;
            // Rebuild reads it through SelectedKey and finds the same header in the new list.
            Rebuild();
        }

        private void Pick(int index)
        {
            // Row clicks compute the index from the scroll offset, so an index past the list is
            // ignored here.
            if (index < 0 || index >= m_flat.Count) return;
            (Group group, Entry entry) = m_flat[index];
            // A chest row marks only that chest, while a header row marks every chest holding the
            // item.
            var chests = entry != null ? new List<Container> { entry.Chest }
                : group.Chests.Select(e => e.Chest).ToList();

            Markers.Mark(chests, group.Icon);
            Close();

            string where = chests.Count == 1 ? "1 chest" : $"{chests.Count} chests";
            // The hint about clearing the marks is added only when a dismiss key is bound.
            string clears = Settings.DismissKey.Value.MainKey != KeyCode.None
                ? $" ({Settings.DismissKey.Value} clears)" : "";
            if (Player.m_localPlayer)
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft,
                    $"{group.Name}: marked {where}{clears}");
        }

        private void Render()
        {
            // The pool of VisibleRows views is reused: view i shows m_flat[m_scroll + i], and
            // views past the end of the list are hidden.
            for (int i = 0; i < m_rows.Count; i++)
            {
                RowView view = m_rows[i];
                int index = m_scroll + i;
                bool used = index < m_flat.Count;
                // Active state is only changed when it differs from what is wanted.
                if (view.Rect.gameObject.activeSelf != used) view.Rect.gameObject.SetActive(used);
                if (!used) continue;

                (Group group, Entry entry) = m_flat[index];
                bool hover = IsPointerOver(view.Rect);
                // The selected row gets an orange tint, a hovered row a faint white one, and all
                // others stay transparent.
                view.Background.color = index == m_selected
                    ? new Color(1f, 0.63f, 0.24f, 0.28f)
                    : hover ? new Color(1f, 1f, 1f, 0.07f) : new Color(0f, 0f, 0f, 0f);

                if (entry == null)
                {
                    bool expandable = group.Chests.Count > 0;
                    view.Toggle.SetActive(expandable);
                    view.ToggleText.text = m_expanded.Contains(group.Key) ? "-" : "+";
                    view.Icon.enabled = group.Icon;
                    view.Icon.sprite = group.Icon;
                    // Header names start at 78, after the toggle (6 to 30) and the icon (38 to
                    // 70); chest rows start at 96 with neither, so they read as indented under
                    // their header.
                    view.Name.rectTransform.offsetMin = new Vector2(78f, 0f);
                    view.Name.text = group.Name;
                    view.Name.color = Ui.TextColor;
                    string chestWord = group.Chests.Count == 1 ? "1 chest"
                        : $"{group.Chests.Count} chests";
                    // Group.Chests[0] is the first chest, in NearbyChests.Found order, that held
                    // the item.
                    view.Detail.text = $"×{group.Total}  ·  {chestWord}  ·  {group.Chests[0].Distance:0} m";
                }
                else
                {
                    view.Toggle.SetActive(false);
                    view.Icon.enabled = false;
                    view.Name.rectTransform.offsetMin = new Vector2(96f, 0f);
                    view.Name.text = entry.Name;
                    view.Name.color = Ui.DimTextColor;
                    // A chest row reads for example ×20  ·  12 m  ·  4 m up; the height part is
                    // empty for chests near the player's level.
                    view.Detail.text = $"×{entry.Count}  ·  {entry.Distance:0} m{Height(entry.Height)}";
                }
            }

            // The status line counts every scanned chest, whether or not anything in it matches.
            int found = NearbyChests.Found.Count;
            string range = found == 1 ? $"1 chest within {Settings.Range.Value} m"
                : $"{found} chests within {Settings.Range.Value} m";
            // Only matters when the range reaches past what the game has loaded.
            if (NearbyChests.LoadedRadius > 0f && Settings.Range.Value > NearbyChests.LoadedRadius)
            {
                range += $"  ·  chests more than ~{NearbyChests.LoadedRadius:0} m from you"
                    + " may not be loaded";
            }
            m_status.text = range;
            // The message appears only with no rows: no chests found at all, chests found but the
            // typed words match nothing, or no words and still no rows.
            m_empty.gameObject.SetActive(m_flat.Count == 0);
            if (m_flat.Count == 0)
            {
                m_empty.text = found == 0 ? "No chests you can open nearby"
                    : m_words.Length > 0 ? "Nothing in nearby chests matches"
                    : "Nearby chests are empty";
            }
            // The position prefix appears only when the list is longer than the pool; with 25 rows
            // and scroll 3 it reads 4-13 of 25.
            m_footer.text = m_flat.Count > VisibleRows
                ? $"{m_scroll + 1}-{Mathf.Min(m_flat.Count, m_scroll + VisibleRows)} of {m_flat.Count}"
                  + "     Up/Down choose   Right/Left show chests   Enter mark   Esc close"
                : "Up/Down choose   Right/Left show chests   Enter mark   Esc close";
        }

        private static string Height(float height)
        {
            // Differences within 2.5 units either way add nothing; 3.4 gives 3 m up and -7.6 gives
            // 8 m down, since the 0 format rounds.
            if (height > 2.5f) return $"  ·  {height:0} m up";
            if (height < -2.5f) return $"  ·  {-height:0} m down";
            return "";
        }

        // --- Building ---

        private bool IsPointerOver(RectTransform rect)
        {
            if (!rect || !m_canvas) return false;
            // RectTransformUtility takes a null camera for an overlay canvas and the canvas camera
            // otherwise.
            Camera cam = m_canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : m_canvas.worldCamera;
            return RectTransformUtility.RectangleContainsScreenPoint(rect, ZInput.pointerPosition, cam);
        }

        private bool Build()
        {
            // Building needs both the HUD and the inventory screen; without them Build returns
            // false and nothing is created.
            if (!Hud.instance || !InventoryGui.instance) return false;

            // The root canvas above the Hud is shared with the game's other windows.
            var hudCanvas = Hud.instance.GetComponentInParent<Canvas>();
            var root = hudCanvas ? hudCanvas.rootCanvas : null;
            if (!root) return false;

            // Drops any row views left from an earlier Build, so the pool holds only views of this
            // root.
            m_rows.Clear();

            // Nested Canvas sorted above every other canvas under the root.
            m_root = new GameObject("SearchEverything_Finder", typeof(RectTransform));
            m_root.transform.SetParent(root.transform, false);
            Ui.Stretch((RectTransform)m_root.transform);
            m_canvas = m_root.AddComponent<Canvas>();
            m_canvas.overrideSorting = true;
            int peak = 0;
            // Looks at every canvas under the root, including inactive ones, and sorts this one
            // above the highest, so the window draws over them all.
            foreach (Canvas other in root.GetComponentsInChildren<Canvas>(true))
                if (other != m_canvas) peak = Mathf.Max(peak, other.sortingOrder);
            m_canvas.sortingOrder = peak + 1;
            m_root.AddComponent<GraphicRaycaster>();

            var scrim = Ui.AddImage(m_root.transform, "Backdrop", null, new Color(0f, 0f, 0f, 0.35f));
            Ui.Stretch(scrim.rectTransform);
            scrim.raycastTarget = true;   // a click outside the window closes it
            scrim.gameObject.AddComponent<Button>().onClick.AddListener(Close);

            // Title, box and status take RowsTop; then come the rows, a 12-unit gap and 34 units
            // for the footer.
            float height = RowsTop + RowHeight * VisibleRows + 12f + 34f;

            var panel = Ui.AddImage(m_root.transform, "Panel", null, Color.white);
            Ui.CopyPanelLook(panel);
            panel.raycastTarget = true;   // clicks on the panel must not reach the scrim
            m_panel = panel.rectTransform;
            m_panel.anchorMin = m_panel.anchorMax = new Vector2(0.5f, 0.5f);
            m_panel.pivot = new Vector2(0.5f, 0.5f);
            // Centred on screen, raised 30 units.
            m_panel.anchoredPosition = new Vector2(0f, 30f);
            m_panel.sizeDelta = new Vector2(PanelWidth, height);

            var title = Ui.AddText(m_panel, "Title", 26f, TitleColor(),
                TextAlignmentOptions.Center);
            PlaceTop(title.rectTransform, 12f, 34f, 20f);
            title.text = "Find in nearby chests";

            m_field = SearchField.Create(m_panel, "SearchEverything_FinderSearch",
                "Item name or type (bow, food...)");
            // Without a search field the half-built root is destroyed and Open gives up.
            if (!m_field) { Destroy(m_root); return false; }
            PlaceTop((RectTransform)m_field.transform, 52f, 38f, 28f);
            m_field.onValueChanged.AddListener(OnQueryChanged);

            m_status = Ui.AddText(m_panel, "Status", 16f, Ui.DimTextColor, TextAlignmentOptions.Left);
            PlaceTop(m_status.rectTransform, 98f, 24f, 28f);

            // Row views are created after the status text, so they draw above it in the panel.
            for (int i = 0; i < VisibleRows; i++) m_rows.Add(BuildRow(i));

            m_empty = Ui.AddText(m_panel, "Empty", 20f, Ui.DimTextColor, TextAlignmentOptions.Center);
            // The empty message sits at 204, over the first rows, which Render hides whenever the
            // list is empty.
            PlaceTop(m_empty.rectTransform, 204f, 30f, 20f);

            m_footer = Ui.AddText(m_panel, "Footer", 15f, Ui.DimTextColor,
                TextAlignmentOptions.Center);
            // The footer is pinned to the bottom of the panel, 14 units up, 20 units in from each
            // side.
            m_footer.rectTransform.anchorMin = new Vector2(0f, 0f);
            m_footer.rectTransform.anchorMax = new Vector2(1f, 0f);
            m_footer.rectTransform.pivot = new Vector2(0.5f, 0f);
            m_footer.rectTransform.anchoredPosition = new Vector2(0f, 14f);
            m_footer.rectTransform.sizeDelta = new Vector2(-40f, 22f);

            // Stays hidden until Open shows it.
            m_root.SetActive(false);
            SearchField.LogLayout("Nearby search box", (RectTransform)m_field.transform);
            return true;
        }

        private RowView BuildRow(int i)
        {
            var rowImage = Ui.AddImage(m_panel, "Row" + i, null, new Color(0f, 0f, 0f, 0f));
            rowImage.raycastTarget = true;
            var view = new RowView { Rect = rowImage.rectTransform, Background = rowImage };
            PlaceTop(view.Rect, RowsTop + i * RowHeight, RowHeight - 2f, 16f);
            // Copied into a local so each click handler keeps its own view number; the handler
            // adds the scroll offset at click time to reach the m_flat row.
            int row = i;
            var button = rowImage.gameObject.AddComponent<Button>();
            // With no transition and no navigation, Render alone sets the row colours, and arrow
            // keys are left to Tick.
            button.transition = Selectable.Transition.None;
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            button.onClick.AddListener(() => Pick(m_scroll + row));

            var toggle = Ui.AddImage(view.Rect, "Toggle", Ui.SlotSprite(), new Color(1f, 1f, 1f, 0.5f));
            toggle.raycastTarget = true;
            toggle.rectTransform.anchorMin = toggle.rectTransform.anchorMax = new Vector2(0f, 0.5f);
            toggle.rectTransform.pivot = new Vector2(0f, 0.5f);
            toggle.rectTransform.anchoredPosition = new Vector2(6f, 0f);
            toggle.rectTransform.sizeDelta = new Vector2(24f, 24f);
            var toggleButton = toggle.gameObject.AddComponent<Button>();
            toggleButton.navigation = new Navigation { mode = Navigation.Mode.None };
            toggleButton.onClick.AddListener(() =>
            {
                int index = m_scroll + row;
                // Flips the expansion of the clicked row's group; a click past the end of the list
                // changes nothing but still returns focus.
                if (index < m_flat.Count) SetExpanded(index, !m_expanded.Contains(m_flat[index].Group.Key));
                m_focusNextFrame = true;   // give keyboard nav back after a mouse click
            });
            view.Toggle = toggle.gameObject;
            view.ToggleText = Ui.AddText(toggle.transform, "Text", 20f, Ui.TextColor,
                TextAlignmentOptions.Center);
            Ui.Stretch(view.ToggleText.rectTransform);

            view.Icon = Ui.AddImage(view.Rect, "Icon", null, Color.white);
            view.Icon.preserveAspect = true;
            view.Icon.rectTransform.anchorMin = view.Icon.rectTransform.anchorMax = new Vector2(0f, 0.5f);
            view.Icon.rectTransform.pivot = new Vector2(0f, 0.5f);
            view.Icon.rectTransform.anchoredPosition = new Vector2(38f, 0f);
            view.Icon.rectTransform.sizeDelta = new Vector2(32f, 32f);

            view.Name = Ui.AddText(view.Rect, "Name", 19f, Ui.TextColor, TextAlignmentOptions.Left);
            view.Name.rectTransform.anchorMin = new Vector2(0f, 0f);
            view.Name.rectTransform.anchorMax = new Vector2(0.55f, 1f);
            view.Name.rectTransform.offsetMin = new Vector2(78f, 0f);
            view.Name.rectTransform.offsetMax = Vector2.zero;

            view.Detail = Ui.AddText(view.Rect, "Detail", 17f, Ui.DimTextColor,
                TextAlignmentOptions.Right);
            view.Detail.rectTransform.anchorMin = new Vector2(0.55f, 0f);
            view.Detail.rectTransform.anchorMax = new Vector2(1f, 1f);
            view.Detail.rectTransform.offsetMin = new Vector2(8f, 0f);
            view.Detail.rectTransform.offsetMax = new Vector2(-10f, 0f);
            return view;
        }

        /// <summary>Stretches across the panel, pinned <paramref name="top"/> below its top edge.</summary>
        private static void PlaceTop(RectTransform rect, float top, float height, float sideMargin)
        {
            // Example: PlaceTop(rect, 52, 38, 28) on the 640-wide panel gives a 584-wide, 38-high
            // box whose top edge is 52 below the panel top.
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.anchoredPosition = new Vector2(0f, -top);
            rect.sizeDelta = new Vector2(-2f * sideMargin, height);
        }

        // Matches the title to the container name colour of the inventory.
        private static Color TitleColor()
        {
            var inv = InventoryGui.instance;
            // Falls back to a fixed warm colour when the inventory or its container name label is
            // missing.
            return inv && inv.m_containerName ? inv.m_containerName.color : new Color(1f, 0.76f, 0.4f);
        }

        private GameObject m_root;
        private RectTransform m_panel;
        private GuiInputField m_field;
        private TMP_Text m_status;
        private TMP_Text m_empty;
        private TMP_Text m_footer;
        private Canvas m_canvas;
        /// <summary>
        /// Index into m_flat of the highlighted row.
        /// </summary>
        private int m_selected;
        /// <summary>
        /// Index into m_flat of the row shown by the first row view.
        /// </summary>
        private int m_scroll;
        /// <summary>
        /// Time.time at which Tick next calls Rebuild.
        /// </summary>
        private float m_nextScan;
        private bool m_focusNextFrame;
        private FrameGuard m_guard;

        private readonly List<RowView> m_rows = new List<RowView>();
        private string[] m_words = Array.Empty<string>();
        private readonly List<Group> m_groups = new List<Group>();
        /// <summary>
        /// Flattened display list that every index in this class refers to; a null Entry marks a
        /// group header.
        /// </summary>
        private readonly List<(Group Group, Entry Entry)> m_flat = new List<(Group Group, Entry Entry)>();
        /// <summary>
        /// Keys of expanded groups, cleared on each Open, so expansion survives rescans and typing
        /// but not reopening.
        /// </summary>
        private readonly HashSet<string> m_expanded = new HashSet<string>();

        private sealed class Group
        {
            /// <summary>
            /// Item shared name token, used as the group's identity across rebuilds.
            /// </summary>
            public string Key;
            public string Name;
            public Sprite Icon;
            /// <summary>
            /// Sum of stack sizes of this item over all listed chests.
            /// </summary>
            public int Total;
            /// <summary>
            /// Ordering value from Matcher.NameRank; lower values sort first.
            /// </summary>
            public int Rank;
            public readonly List<Entry> Chests = new List<Entry>();
        }

        private sealed class Entry
        {
            public Container Chest;
            public string Name;
            /// <summary>
            /// Sum of this item's stack sizes inside this one chest.
            /// </summary>
            public int Count;
            public float Distance;
            public float Height;
        }

        private sealed class RowView
        {
            /// <summary>
            /// Views of one pooled row, filled by Render for whichever m_flat row it shows.
            /// </summary>
            public RectTransform Rect;
            public Image Background;
            public GameObject Toggle;
            public TMP_Text ToggleText;
            public Image Icon;
            public TMP_Text Name;
            public TMP_Text Detail;
        }
    }

    /// <summary>Holds our keyboard and mouse away from Valheim while the search window is up.</summary>
    internal static class InputGuard
    {
        /// <summary>True while the search window is on screen.</summary>
        public static bool WindowOpen;

        /// <summary>Registers a search field, so the guards cover it too.</summary>
        public static void Register(GuiInputField field) => s_fields.Add(field);

        /// <summary>Restarts the grace window.</summary>
        public static void MarkActive() => s_lastActiveFrame = Time.frameCount;

        /// <summary>
        /// True while the window is open or one of our fields is focused, and for
        /// one frame after.
        /// </summary>
        public static bool Active
        {
            get
            {
                // Each check while active restamps the frame, so Active stays true for the frame
                // of the last active check and one frame after.
                if (IsActiveNow()) s_lastActiveFrame = Time.frameCount;
                // Last active at frame 100: frames 100 and 101 return true and 102 false; the
                // starting value of -10 keeps it false from the first frame.
                return Time.frameCount - s_lastActiveFrame <= 1;
            }
        }

        private static bool IsActiveNow()
        {
            if (WindowOpen) return true;
            // Walked backwards so removing a destroyed field does not skip the next one.
            for (int i = s_fields.Count - 1; i >= 0; i--)
            {
                GuiInputField field = s_fields[i];
                if (!field) { s_fields.RemoveAt(i); continue; }
                if (field.isFocused) return true;
            }
            return false;
        }

        private static readonly List<GuiInputField> s_fields = new List<GuiInputField>();
        private static int s_lastActiveFrame = -10;
    }

    /// <summary>
    /// Patches TextInput.IsVisible, leaving a true result from the game untouched.
    /// </summary>
    [HarmonyPatch(typeof(TextInput), "IsVisible")]
    internal static class TextInputIsVisiblePatch
    {
        // Reporting a visible text input keeps typing out of the game's controls.
        private static void Postfix(ref bool __result) => __result = __result || InputGuard.Active;

        /// <summary>
        /// Harmony passes any exception from the method or its postfix to this finalizer and
        /// rethrows whatever it returns; PatchGuard.Contain decides that, under the given label.
        /// </summary>
        private static Exception Finalizer(Exception __exception) =>
            PatchGuard.Contain(__exception, "search box typing");
    }

    [HarmonyPatch(typeof(Player), "TakeInput")]
    internal static class PlayerTakeInputPatch
    {
        /// <summary>
        /// Player input is refused while the guard is active, and also whenever SearchKeys reports
        /// one of this mod's keys as pressed, even with the window closed.
        /// </summary>
        private static void Postfix(ref bool __result) =>
            __result = __result && !InputGuard.Active && !SearchKeys.OurKeyPressed();

        private static Exception Finalizer(Exception __exception) =>
            PatchGuard.Contain(__exception, "search box typing");
    }

    [HarmonyPatch(typeof(PlayerController), "TakeInput")]
    internal static class PlayerControllerTakeInputPatch
    {
        /// <summary>
        /// Controller input is refused on the same grace window as player input.
        /// </summary>
        private static void Postfix(ref bool __result) => __result = __result && !InputGuard.Active;

        private static Exception Finalizer(Exception __exception) =>
            PatchGuard.Contain(__exception, "search box typing");
    }

    // While the search window is on screen the cursor is unlocked and shown.
    [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
    internal static class UpdateMouseCapturePatch
    {
        private static void Postfix()
        {
            // Runs after the game's own capture logic each time, so it overrides any lock the game
            // applies while the window is open.
            if (!InputGuard.WindowOpen) return;
            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();
        }

        private static Exception Finalizer(Exception __exception) =>
            PatchGuard.Contain(__exception, "the nearby search");
    }
}
