// Plain stand-in for the game's Options and pause menus and their carousel rows.
using System.Runtime.CompilerServices;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.SettingsMenu
{
    public class OptionsMenu : MonoBehaviour
    {
        public Selectable deleteButtonSelectable;
        public Options.CarouselOptionsInt VignetteIntensity;
        public GameObject firstSelectable;
        public Behaviour acceptButton;
        public Behaviour applyButton;
        public Behaviour cancelButton;
        public Behaviour deleteButton;
        public OverrideButtonMapWhenSelected mappedButtonOverride;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEnable()
        {
            SetButtonsActive(true);
            EventSystem.current?.SetSelectedGameObject(firstSelectable);
        }

        // Cancel closes the menu.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update()
        {
            if (ReInput.players.GetPlayer(0).GetButtonDown("UICancel")) gameObject.SetActive(false);
        }

        private void SetButtonsActive(bool active)
        {
            foreach (var button in new Behaviour[] { acceptButton, applyButton, cancelButton, deleteButton, mappedButtonOverride })
            {
                if (button != null) button.enabled = active;
            }
        }
    }

    public class OverrideButtonMapWhenSelected : MonoBehaviour
    {
        public Behaviour mapperToEnable;
    }
}

namespace PeglinUI.SettingsMenu.Options
{
    public class CarouselTextItem
    {
        public string item;
        public bool isTranslatable;
    }

    public class CarouselOptionsInt : MonoBehaviour
    {
        public delegate void IntAction(int value);

        public CarouselTextItem[] textItems;
        public IntAction changeSettingAction;
#pragma warning disable CS0649 // set from the scene, as the engine does
        private TMP_Text _optionText;
        private Button _leftArrow;
        private Button _rightArrow;
#pragma warning restore CS0649
        private int _index;

        private void Awake()
        {
            _leftArrow.onClick.AddListener(() => Step(-1));
            _rightArrow.onClick.AddListener(() => Step(1));
        }

        // The arrows step through the items, stopping at the ends.
        private void Step(int direction)
        {
            ShowOption(System.Math.Max(0, System.Math.Min(textItems.Length - 1, _index + direction)));
            changeSettingAction?.Invoke(_index);
        }

        public void ShowOption(int index)
        {
            _index = index;
            _optionText.text = textItems[index].item;
        }
    }
}

// Pause opens and closes the pause menu.
public class PauseMenu : MonoBehaviour
{
    public GameObject panel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (ReInput.players.GetPlayer(0).GetButtonDown("Pause")) panel.SetActive(!panel.activeSelf);
    }
}
