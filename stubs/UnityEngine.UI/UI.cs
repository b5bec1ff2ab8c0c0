// Plain stand-in for the Unity engine's UI: selectables, graphics, legacy text and the layout components.
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        protected virtual void OnEnable()
        {
            SetVerticesDirty();
        }

        /// <summary>
        /// Both dirty calls do nothing here. Unity's Graphic registers itself with the canvas
        /// update registry for a rebuild, so nothing is ever redrawn in this stub.
        /// </summary>
        public virtual void SetMaterialDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        private Font _font;
        private FontStyle _fontStyle;
        private string _text = "";

        public Font font
        {
            get => _font;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _font = value;
                SetVerticesDirty();
            }
        }

        public FontStyle fontStyle
        {
            get => _fontStyle;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _fontStyle = value;
                SetVerticesDirty();
            }
        }

        public string text
        {
            get => _text;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _text = value;
                SetVerticesDirty();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEnable()
        {
            base.OnEnable();
        }
    }

    public class LayoutElement : MonoBehaviour
    {
        public float minHeight { get; set; }
        public float preferredHeight { get; set; }
        public float flexibleWidth { get; set; }
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; }
        public Vector2 effectDistance { get; set; }
        public bool useGraphicAlpha { get; set; } = true;
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public enum Corner
        {
            UpperLeft,
            UpperRight,
            LowerLeft,
            LowerRight
        }

        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public Vector2 spacing { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public static class LayoutRebuilder
    {
        // A fitted grid takes the size of its cells; the rest of the layout isn't drawn here.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            var grid = layoutRoot.GetComponent<GridLayoutGroup>();
            var fit = layoutRoot.GetComponent<ContentSizeFitter>();
            if (grid == null || fit == null || fit.horizontalFit != ContentSizeFitter.FitMode.PreferredSize) return;
            int count = layoutRoot.childCount;
            int columns = System.Math.Max(1, System.Math.Min(grid.constraintCount, count));
            int rows = (count + columns - 1) / columns;
            layoutRoot.sizeDelta = new Vector2(
                grid.padding.left + grid.padding.right + columns * grid.cellSize.x + (columns - 1) * grid.spacing.x,
                grid.padding.top + grid.padding.bottom + rows * grid.cellSize.y + System.Math.Max(0, rows - 1) * grid.spacing.y);
        }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var canvas = t.GetComponent<Canvas>();
                    if (canvas != null) root = canvas;
                }
                return root;
            }
        }

        /// <summary>
        /// Empty here. Unity's runs all pending canvas layout and graphic updates.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }
}
