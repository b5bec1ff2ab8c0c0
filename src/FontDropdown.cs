using System.Collections.Generic;
using HarmonyLib;
using PeglinFonts.Core;
using PeglinUI.SettingsMenu;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinFonts;

// A dropdown list for the font row in Options, built from copies of the row
// button. The list sits on the Options menu behind a dimmed full-screen
// backdrop that closes it on a click, and its panel hangs below the row.
internal class FontDropdown : MonoBehaviour
{
    /// <summary>
    /// This name is how a leftover list under the menu is found and removed.
    /// </summary>
    private const string ListName = "PeglinFonts_Dropdown";

    public static FontDropdown Current { get; private set; }

    // Game menus stay blocked while the list is open and for two frames after
    // it closes, so the input that closed it does not reach them.
    public static bool BlocksGameMenus =>
        Current != null || Time.frameCount <= _blockUntilFrame;

    /// <summary>
    /// Starts at -1, so no frame is blocked before the first close.
    /// </summary>
    private static int _blockUntilFrame = -1;

    private OptionsMenu _menu;
    private Transform _row;
    private Button _rowButton;
    private RectTransform _panel;
    private readonly List<Button> _items = new();
    private float _openedAt;
    private bool _selectedFirst;
    private GameObject _highlighted;

    /// <summary>
    /// Kept static so Resume can hand these back after the list object has been destroyed.
    /// </summary>
    private static OptionsMenu _suspendedMenu;
    private static OverrideButtonMapWhenSelected _suspendedOverride;
    private static System.Action<OptionsMenu, bool> _setButtonsActive;
    /// <summary>
    /// The method is looked up once; when it is missing, it is not searched for again.
    /// </summary>
    private static bool _lookedUpSetButtonsActive;

    public static void Open(OptionsMenu menu, Transform row, Button rowButton)
    {
        if (menu == null || row == null || rowButton == null
            || Current != null)
        {
            Plugin.Log.LogDebug(
                $"Font list not opened: menu={menu != null} row={row != null} "
                + $"button={rowButton != null} alreadyOpen={Current != null}");
            return;
        }

        try
        {
            var stale = menu.transform.Find(ListName);
            // Removed at once rather than at the end of the frame, so the new list is the only
            // child with this name.
            if (stale != null) Object.DestroyImmediate(stale.gameObject);

            var dd = Build(menu, rowButton);
            dd._menu = menu;
            dd._row = row;
            dd._rowButton = rowButton;
            dd.Show();
        }
        catch (System.Exception ex)
        {
            // A failed build must not leave a half-made panel behind: it would sit
            // on the shared menu and make the next open a second list.
            var stale = menu != null ? menu.transform.Find(ListName) : null;
            if (stale != null) Object.DestroyImmediate(stale.gameObject);
            Plugin.Log.LogError($"Couldn't open the font list: {ex}");
        }
    }

    // The list is the menu's last child, so it draws on top of the page.
    private static FontDropdown Build(OptionsMenu menu, Button rowButton)
    {
        // A dimmed backdrop covering the whole screen.
        var go = new GameObject(ListName, typeof(RectTransform), typeof(Image));
        var rect = (RectTransform)go.transform;
        rect.SetParent(menu.transform, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        // The offsets reach far past the menu's edges, so the backdrop covers the screen even when
        // the menu's rectangle is smaller.
        rect.offsetMin = new Vector2(-4000f, -4000f);
        rect.offsetMax = new Vector2(4000f, 4000f);
        rect.SetAsLastSibling();
        go.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.25f);
        go.AddComponent<KeepFont>();

        var dd = go.AddComponent<FontDropdown>();

        // The backdrop is a plain button with no transition and no navigation.
        // It catches a click outside the panel so the page under the list is not
        // clicked, and closes the list on that click.
        var backdrop = go.AddComponent<Button>();
        backdrop.transition = Selectable.Transition.None;
        backdrop.navigation = new Navigation { mode = Navigation.Mode.None };
        backdrop.onClick.AddListener(dd.Close);

        var row = (RectTransform)rowButton.transform;

        // The frame behind the items. Its cells take the row's size, scaled
        // into the panel's space.
        var panelGo = new GameObject("List",
            typeof(RectTransform), typeof(Image), typeof(GridLayoutGroup),
            typeof(ContentSizeFitter));
        dd._panel = (RectTransform)panelGo.transform;
        dd._panel.SetParent(rect, false);
        dd._panel.pivot = new Vector2(1f, 1f);
        dd._panel.anchorMin = dd._panel.anchorMax = new Vector2(0.5f, 0.5f);
        panelGo.GetComponent<Image>().color = UiCopy.Frame;
        // A click on the frame would otherwise reach the backdrop and close the
        // list, so the click is taken here.
        panelGo.AddComponent<SwallowClicks>();

        // Converts the row's size into the panel's space: a row with world scale 2 under a panel
        // with scale 1 and 200 wide gives 400-wide cells. The floor keeps a zero panel scale from
        // dividing by zero.
        float scale = row.lossyScale.x
            / Mathf.Max(0.0001f, dd._panel.lossyScale.x);
        // Cells are never narrower than 330 or shorter than 34.
        float width = Mathf.Max(row.rect.width * scale, 330f);
        float height = Mathf.Max(row.rect.height * scale, 34f);

        int count = FontCatalog.All.Count;
        int columns = MenuLayout.Columns(count);
        var grid = panelGo.GetComponent<GridLayoutGroup>();
        grid.padding = new RectOffset(6, 6, 6, 6);
        grid.spacing = new Vector2(6f, 4f);
        grid.cellSize = new Vector2(width, height);
        grid.startCorner = GridLayoutGroup.Corner.UpperLeft;
        // Items fill down a column before starting the next one.
        grid.startAxis = GridLayoutGroup.Axis.Vertical;
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = columns;

        var fit = panelGo.GetComponent<ContentSizeFitter>();
        fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        // The game's own font, shown by the default choice.
        var gameFont = FontSwapper.GameFontOf(rowButton.GetComponentInChildren<TMP_Text>(true));
        var current = Plugin.Current;
        foreach (var choice in FontCatalog.All)
        {
            // The current font is matched by reference, not by its Id.
            var item = dd.MakeItem(rowButton, choice, ReferenceEquals(choice, current), gameFont, height);
            dd._items.Add(item);
        }

        // The arrows follow the grid, so the items line up no matter how many
        // columns there are.
        for (int i = 0; i < dd._items.Count; i++)
        {
            var item = dd._items[i];
            item.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = dd._items[MenuLayout.Move(i, 0, -1, count, columns)],
                selectOnDown = dd._items[MenuLayout.Move(i, 0, 1, count, columns)],
                selectOnLeft = dd._items[MenuLayout.Move(i, -1, 0, count, columns)],
                selectOnRight = dd._items[MenuLayout.Move(i, 1, 0, count, columns)]
            };
        }

        return dd;
    }

    private Button MakeItem(Button template, FontChoice choice, bool selected,
        TMP_FontAsset gameFont, float height)
    {
        var go = Instantiate(template.gameObject, _panel, instantiateInWorldSpace: false);
        go.name = $"Font_{choice.Id}";

        // The row's arrow is not wanted on the items.
        var arrow = go.transform.Find(UiCopy.ArrowName);
        if (arrow != null) Object.DestroyImmediate(arrow.gameObject);

        // Only the look, the button and the layout are kept from the copy.
        foreach (var script in go.GetComponentsInChildren<MonoBehaviour>(true))
        {
            // Every other script copied from the row is removed at once, so none of them runs on
            // an item. TMP text is a Graphic, so the text survives.
            if (script is Graphic || script is Button || script is LayoutElement) continue;
            Object.DestroyImmediate(script);
        }

        // Sized by the grid cell rather than the template's own height:
        // stretched to the grid width and locked to the row height.
        var layout = go.GetComponent<LayoutElement>() ?? go.AddComponent<LayoutElement>();
        layout.minHeight = layout.preferredHeight = height;
        layout.flexibleWidth = 1f;

        if (go.TryGetComponent<Image>(out var image))
        {
            image.color = selected ? UiCopy.Green : UiCopy.Tan;
        }

        // The selection highlight, switched on while the item is selected.
        var outline = go.AddComponent<Outline>();
        outline.effectColor = UiCopy.Highlight;
        // Offsets the outline five units right and five down.
        outline.effectDistance = new Vector2(5f, -5f);
        outline.useGraphicAlpha = false;
        outline.enabled = false;

        // Hovering an item selects it, so the highlight follows the pointer.
        go.AddComponent<SelectOnHover>();

        var button = go.GetComponent<Button>();
        button.transition = Selectable.Transition.None;
        // A fresh event drops the listeners copied from the row, so a click only chooses this
        // font.
        button.onClick = new Button.ButtonClickedEvent();
        button.onClick.AddListener(() => Choose(choice));

        // Each item shows the font's name in that font.
        var font = choice.IsDefault ? gameFont : FontLibrary.Tmp(choice, gameFont);
        foreach (var txt in go.GetComponentsInChildren<TMP_Text>(true))
        {
            txt.text = choice.DisplayName;
            // With no font available, the item keeps the row's own font and only its text changes.
            if (font != null)
            {
                txt.font = font;
                txt.fontSharedMaterial = choice.IsDefault
                    ? gameFont.material
                    : FontSwapper.PreviewMaterial(font) ?? font.material;
            }
        }

        return button;
    }

    private void Show()
    {
        Current = this;
        // Unscaled time, so the half-second follow in LateUpdate still runs while the game's time
        // scale is zero.
        _openedAt = Time.unscaledTime;
        Suspend(_menu, _row);
        Reposition();
        // Nothing is selected at first; Update selects the current font's item once the submit
        // press is released.
        EventSystem.current?.SetSelectedGameObject(null);
    }

    // Below its row, right edges lined up; where that does not fit, the panel
    // is nudged back onto the screen.
    private void Reposition()
    {
        if (_rowButton == null) return;

        // The panel's size comes from its ContentSizeFitter, so layout is rebuilt before its
        // corners are read.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(_panel);

        var corners = new Vector3[4];
        ((RectTransform)_rowButton.transform).GetWorldCorners(corners);
        // World corners run clockwise from the bottom left, so the bottom right
        // corner of the row's rectangle is index 3.
        _panel.position = corners[3];

        var root = _panel.GetComponentInParent<Canvas>()?.rootCanvas;
        if (root == null) return;

        var panelCorners = new Vector3[4];
        var rootCorners = new Vector3[4];
        _panel.GetWorldCorners(panelCorners);
        ((RectTransform)root.transform).GetWorldCorners(rootCorners);
        // A small margin in from the screen edge, so the panel never sits flush
        // against the edge of the display.
        float margin = (rootCorners[1].y - rootCorners[0].y) * 0.02f;
        _panel.position += new Vector3(
            MenuLayout.ShiftInto(panelCorners[0].x, panelCorners[2].x,
                rootCorners[0].x + margin, rootCorners[2].x - margin, false),
            MenuLayout.ShiftInto(panelCorners[0].y, panelCorners[1].y,
                rootCorners[0].y + margin, rootCorners[1].y - margin, true),
            0f);
    }

    private void Update()
    {
        // Cancel or Pause closes the list.
        var player = ReInput.isReady ? ReInput.players.GetPlayer(0) : null;
        if (player != null)
        {
            if (player.GetButtonDown("UICancel")
                || player.GetButtonDown("Pause"))
            {
                Close();
                return;
            }
        }

        var es = EventSystem.current;
        if (es == null) return;

        var selected = es.currentSelectedGameObject;
        bool inList = selected != null && selected.transform.IsChildOf(transform);
        // The highlight follows the selection, and an arrow pressed while no
        // item is selected selects the current font's item.
        ShowHighlight(inList ? selected : null);

        if (!_selectedFirst)
        {
            // Wait until the submit press that opened the list is released, so
            // it does not pick an item at once.
            if (player == null || !player.GetButton("UISubmit"))
            {
                _selectedFirst = true;
                es.SetSelectedGameObject(_items[FontCatalog.IndexOf(Plugin.Current)].gameObject);
            }
        }
        else if (!inList && player != null)
        {
            // Halfway along the axis counts as an arrow, so slight stick drift does not select
            // anything.
            bool arrow = Mathf.Abs(player.GetAxis("UIVertical")) > 0.5f
                         || Mathf.Abs(player.GetAxis("UIHorizontal")) > 0.5f;
            if (arrow)
            {
                es.SetSelectedGameObject(_items[FontCatalog.IndexOf(Plugin.Current)].gameObject);
            }
        }
    }

    // One item carries the highlight at a time: a brighter frame and a glow.
    private void ShowHighlight(GameObject selected)
    {
        if (selected == _highlighted) return;

        SetHighlight(_highlighted, false);
        SetHighlight(selected, true);
        _highlighted = selected;
    }

    private static void SetHighlight(GameObject item, bool on)
    {
        if (item == null) return;

        if (item.TryGetComponent<Outline>(out var outline)) outline.enabled = on;
        if (item.TryGetComponent<Image>(out var image))
        {
            // The current font's item is found by the same "Font_" name that MakeItem gives it.
            var idle = item.name == $"Font_{Plugin.Current.Id}"
                ? UiCopy.Green : UiCopy.Tan;
            // Brightened 35% toward white: a channel at 0.5 becomes 0.675.
            image.color = on ? Color.Lerp(idle, Color.white, 0.35f) : idle;
        }
    }

    // The Options shortcuts are kept off while the list is open.
    private void LateUpdate()
    {
        KeepOptionsShortcutsOff(_menu);

        // For the first half second the row's layout may still settle, so the
        // panel follows it.
        if (Time.unscaledTime - _openedAt < 0.5f) Reposition();
    }

    private void Choose(FontChoice choice)
    {
        Plugin.Choose(choice);
        OptionsMenuPatch.UpdateLabel(_row);
        Close();
    }

    private void Close()
    {
        // The backdrop, an item and Cancel can all reach Close, as can a second call in one frame;
        // only the first one acts.
        if (Current != this) return;

        Current = null;
        // Two frames of blocking after the close: closing on frame 100 keeps game menus blocked
        // through frame 102.
        _blockUntilFrame = Time.frameCount + 2;

        // The selection goes back to the font row.
        if (_row != null && EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(_row.gameObject);
        }

        // The buttons are handed back a moment later, off the frame the list is
        // destroyed in.
        if (FontHost.Instance != null)
        {
            // The coroutine runs on the host because this object is destroyed just below, which
            // would stop a coroutine started on it.
            FontHost.Instance.StartCoroutine(ResumeSoon());
        }
        else
        {
            Resume();
        }
        Destroy(gameObject);
    }

    // A list disabled by the game itself must still clear the brake and hand
    // the buttons back.
    private void OnDisable()
    {
        // Close clears Current before its Destroy, so the disable that follows does not run Resume
        // a second time.
        if (Current == this)
        {
            Current = null;
            Resume();
            Destroy(gameObject);
        }
    }

    private static void Suspend(OptionsMenu menu, Transform row)
    {
        _suspendedMenu = menu;
        SetOptionsButtonsActive(menu, false);

        // The row's own override turns its button map on whenever that row is
        // selected, so both the override and its map are off for the list.
        _suspendedOverride = row != null ? row.GetComponent<OverrideButtonMapWhenSelected>() : null;
        if (_suspendedOverride != null)
        {
            _suspendedOverride.enabled = false;
            if (_suspendedOverride.mapperToEnable != null)
            {
                _suspendedOverride.mapperToEnable.enabled = false;
            }
        }
    }

    private static System.Collections.IEnumerator ResumeSoon()
    {
        yield return new WaitForSecondsRealtime(0.1f);
        // If another list opened during the wait, its buttons stay suspended and this resume is
        // skipped.
        if (Current == null) Resume();
    }

    internal static void Resume()
    {
        if (_suspendedMenu != null) SetOptionsButtonsActive(_suspendedMenu, true);

        if (_suspendedOverride != null)
        {
            // The map stays off; the override turns it on again when its row is
            // selected.
            if (_suspendedOverride.mapperToEnable != null)
            {
                // The map is switched off again here because Suspend switched it off too.
                _suspendedOverride.mapperToEnable.enabled = false;
            }
            _suspendedOverride.enabled = true;
        }

        _suspendedMenu = null;
        _suspendedOverride = null;
    }

    private static void KeepOptionsShortcutsOff(OptionsMenu menu)
    {
        if (menu == null) return;

        // Only switched off when something has switched them on.
        foreach (var button in new Behaviour[]
        {
            menu.acceptButton, menu.applyButton, menu.cancelButton, menu.deleteButton
        })
        {
            // Only enabled buttons are written, so a button that is already off is left untouched.
            if (button != null && button.enabled) button.enabled = false;
        }
    }

    private static void SetOptionsButtonsActive(OptionsMenu menu, bool active)
    {
        if (!_lookedUpSetButtonsActive)
        {
            _lookedUpSetButtonsActive = true;
            var set = AccessTools.Method(typeof(OptionsMenu), "SetButtonsActive",
                new[] { typeof(bool) });
            // The delegate takes the menu as its first argument and calls the method on it.
            if (set != null) _setButtonsActive = AccessTools.MethodDelegate<System.Action<OptionsMenu, bool>>(set);
            else Plugin.Log.LogWarning("OptionsMenu.SetButtonsActive not found; the font list "
                                       + "switches the Options shortcuts off directly.");
        }
        if (menu == null) return;

        if (_setButtonsActive != null)
        {
            _setButtonsActive(menu, active);
            return;
        }

        // Fallback: switch the Options shortcuts directly.
        if (!active)
        {
            KeepOptionsShortcutsOff(menu);
            return;
        }
        foreach (var button in new Behaviour[]
        {
            menu.acceptButton, menu.applyButton, menu.cancelButton, menu.deleteButton,
            menu.mappedButtonOverride
        })
        {
            // This fallback also turns mappedButtonOverride back on, though switching off leaves
            // it alone.
            if (button != null) button.enabled = true;
        }
    }
}

// A hovered item carries the selection itself, so the highlight moves with the
// pointer.
internal class SelectOnHover : MonoBehaviour, IPointerEnterHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        EventSystem.current?.SetSelectedGameObject(gameObject);
    }
}

// Takes clicks on the list's frame so they do nothing.
internal class SwallowClicks : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData) { }
}
