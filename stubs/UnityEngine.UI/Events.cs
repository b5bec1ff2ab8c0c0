// Plain stand-in for the Unity engine's events and the UI event system (selection, navigation, pointer events).
using System.Collections.Generic;
using Rewired;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void Invoke()
        {
            foreach (var call in _listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    // Moves the selection along Navigation and submits the selected button on the controller's UI actions.
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == this) current = null;
        }

        /// <summary>
        /// Unity's EventSystem leaves input to an input module. This one reads player 0's UISubmit,
        /// UIHorizontal and UIVertical actions itself, and submits only Buttons.
        /// </summary>
        private void Update()
        {
            var player = ReInput.players.GetPlayer(0);
            var selected = currentSelectedGameObject != null ? currentSelectedGameObject.GetComponent<Selectable>() : null;
            if (selected == null) return;
            if (player.GetButtonDown("UISubmit") && selected is Button button)
            {
                button.OnPointerClick(new PointerEventData(this));
                return;
            }
            float x = player.GetAxis("UIHorizontal"), y = player.GetAxis("UIVertical");
            var nav = selected.navigation;
            var next = y > 0.5f ? nav.selectOnUp : y < -0.5f ? nav.selectOnDown : x > 0.5f ? nav.selectOnRight : x < -0.5f ? nav.selectOnLeft : null;
            if (next != null && next.isActiveAndEnabled && next.interactable) SetSelectedGameObject(next.gameObject);
        }

        // The pointer: a click goes to the nearest handler up the hierarchy, entering to every one.
        public void Click(GameObject target)
        {
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handler = t.GetComponent<IPointerClickHandler>();
                if (handler is Behaviour { isActiveAndEnabled: true })
                {
                    handler.OnPointerClick(new PointerEventData(this));
                    return;
                }
            }
        }

        public void Hover(GameObject target)
        {
            for (var t = target.transform; t != null; t = t.parent)
            {
                foreach (var handler in t.GetComponents<IPointerEnterHandler>()) handler.OnPointerEnter(new PointerEventData(this));
            }
        }
    }
}
