/*
 * Shows the current binding of one input action as controller sprites or keyboard key labels, and
 * rebuilds that display when the component is enabled or the active input user or device changes.
 * RefreshImage first hides the label, template objects and earlier clones. Then, following
 * InputManager's controller and keyboard flags, it calls SetControllerImages, SetUpKeyboardText or
 * both. Each of those finds a binding by its id string, expands a composite into its part
 * bindings, and clones a template per part, recording the clones in imageList so a later refresh
 * can destroy them. When isForBinding is set, AddButton attaches a KeyBidingUI rebinding control
 * to each clone.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.UI.Settings;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.ControllerIcon
{
    public class ControllerIconHint : MonoBehaviour
    {
        /// <summary>
        /// Handed to every rebinding control that AddButton creates, through SetScrollIndex.
        /// </summary>
        [SerializeField] private int bindingScrollIndex;
        /// <summary>
        /// When true, AddButton attaches rebinding controls, a single controller binding gets a
        /// clone instead of reusing imagePrefab, and composite sprite lookups receive false as
        /// their second argument.
        /// </summary>
        [SerializeField] private bool isForBinding;
        [SerializeField] private KeyBidingUI _keyBidingUI;
        [SerializeField] private List<Image> disableImageList;
        [CanBeNull] private const string KEYBOARD_PREFIX = "<Keyboard>/";
        [CanBeNull] private const string GAMEPAD_PREFIX = "<Gamepad>/";
        [CanBeNull] private const string GAMEPAD_PREFIX_DUAL_SENSE = "<DualSenseGamepadHID>/";
        [SerializeField] private Image imagePrefab;
        [SerializeField] private TextMeshProUGUI textPrefab;
        [SerializeField] private InputActionReference inputActionReference;
        /// <summary>
        /// Compared with InputBinding.id.ToString() to pick the controller binding;
        /// inputBindingKeyboard plays the same role for the keyboard binding.
        /// </summary>
        [SerializeField] private string inputBinding;
        [SerializeField] private string inputBindingKeyboard;
        [SerializeField] private ControllerIconMap controllerIconMap;
        [SerializeField] private ControllerIconMap controllerIconMapSony;
        [SerializeField] private KeyboardIconMap keyboardIconMap;
        [SerializeField] private InputBinding.DisplayStringOptions m_DisplayStringOptions;
        [SerializeField] private bool showForKeyboard;
        [SerializeField] private TextMeshProUGUI labelHint;
        /// <summary>
        /// Clones created by this component. Controller refreshes destroy them and clear the list
        /// before building new ones.
        /// </summary>
        private List<Image> imageList = new();
        

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so the static event holds no handler
            // for a destroyed hint.
            InputUser.onChange += OnInputUserChanged;
        }

        private void OnDestroy()
        {
            InputUser.onChange -= OnInputUserChanged;
        }

        private void OnEnable()
        {
            RefreshImage();
        }

        private void OnInputUserChanged(InputUser user, InputUserChange change, InputDevice arg3)
        {
            RefreshImage();
        }

        private void RefreshImage()
        {
            textPrefab.text = "";
            if (labelHint != null)
            {
                labelHint.gameObject.SetActive(false);
            }
            if (showForKeyboard)
            {
                // Only with showForKeyboard: disableImageList is hidden while either device is in
                // use and shown when neither is.
                if (InputManager.IsControllerInUse || InputManager.IsKeyboardInUse)
                {
                    disableImageList.ForEach((p) => p.enabled = false );
                }
                else
                {
                    disableImageList.ForEach((p) => p.enabled = true );
                }
            }
            if (!InputManager.IsControllerInUse)
            {
                imagePrefab.gameObject.SetActive(false);
                imageList.ForEach((p) => Destroy(p.gameObject));
                imageList.Clear();
            }
            if (!InputManager.IsKeyboardInUse || !showForKeyboard)
            {
                textPrefab.text = "";
                textPrefab.transform.parent.gameObject.SetActive(false);
            }

            // With neither device in use, the hint stays hidden and nothing is rebuilt.
            if (!InputManager.IsKeyboardInUse && !InputManager.IsControllerInUse)
            {
                return;
            }
            if (labelHint != null)
            {
                labelHint.gameObject.SetActive(true);
            }

            if (InputManager.IsControllerInUse)
            {
                SetControllerImages();
            }

            if (InputManager.IsKeyboardInUse && showForKeyboard )
            {
                SetUpKeyboardText();
            }
        }

        private void SetUpKeyboardText()
        {
            var bindings = inputActionReference.action.bindings;
            // Looks up the keyboard binding by id. The match must exist, because the result
            // indexes bindings directly.
            var bindingIndex = bindings.IndexOf(
                (x) => x.id.ToString() == inputBindingKeyboard
            );

            var binding = bindings[bindingIndex];

            textPrefab.transform.parent.gameObject.SetActive(true);
            if (binding.isComposite)
            {
                var bindingNames = new List<string>();

                // Composite parts directly follow their composite entry. For a composite at index
                // 2 with parts at 3–6, the loop collects four names and stops at index 7.
                var i = (bindingIndex + 1);
                while (i < bindings.Count &&
                       bindings[i].isPartOfComposite)
                {
                    bindingNames.Add(GetBindingName(bindings[i]));
                    i++;
                }

                for (int j = 0; j < bindingNames.Count; j++)
                {
                    // The template's parent is cloned so each copy carries both the Image
                    // background and the TextMeshPro label.
                    var go = Instantiate(textPrefab.transform.parent.gameObject, transform);
                    var shortString = keyboardIconMap.GetShortString(bindingNames[j]);
                    go.GetComponentInChildren<TextMeshProUGUI>().text = shortString;
                    var image = go.GetComponent<Image>();
                    // An empty short string means the key is shown as a sprite from the keyboard
                    // map instead of text.
                    if (shortString == "")
                    {
                        image.sprite = keyboardIconMap.GetSprite(bindingNames[j]);
                    }
                    // Only the first four composite parts receive a rebinding control; later parts
                    // are display only.
                    if (j < 4)
                    {
                        AddButton(go.gameObject, bindings, bindingNames[j]);
                    }

                    imageList.Add(image);
                }
                
                // The template is hidden again after cloning, so only the clones remain visible.
                textPrefab.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                // A single keyboard binding is shown only while the template's text component is
                // enabled.
                if (textPrefab.enabled)
                {
                    var go = Instantiate(textPrefab.transform.parent.gameObject, transform);
                    var bindingName = GetBindingName(binding);
                    var shortString = keyboardIconMap.GetShortString(bindingName);
                    go.GetComponentInChildren<TextMeshProUGUI>().text = shortString;
                    var image = go.GetComponent<Image>();
                    if (shortString == "")
                    {
                        image.sprite = keyboardIconMap.GetSprite(bindingName);
                    }

                    AddButton(go.gameObject, bindings, bindingName);
                    
                    imageList.Add(image);
                    textPrefab.transform.parent.gameObject.SetActive(false);
                }
            }
        }

        private void AddButton(GameObject gameObject, ReadOnlyArray<InputBinding> bindings, string bindingName)
        {
            if (!isForBinding)
            {
                return;
            }

            var button = Instantiate(_keyBidingUI, gameObject.transform, false);
            button.actionReference = inputActionReference;
            // Finds the binding again by comparing stripped names. If several bindings strip to
            // the same name, the first one in the action is used.
            var index = bindings.IndexOf(
                (x) => GetBindingName(x) == bindingName
            );
            button.bindingId = bindings[index].id.ToString();
            button.gameObject.SetActive(true);
            button.SetScrollIndex(bindingScrollIndex);
        }

        private void SetControllerImages()
        {
            // Any DualShockGamepad as the current gamepad selects the Sony icon map; every other
            // gamepad uses controllerIconMap.
            var bIsDualSense = Gamepad.current is DualShockGamepad;

            var bindings = inputActionReference.action.bindings;
            var bindingIndex = bindings.IndexOf(
                (x) => x.id.ToString() == inputBinding
            );

            var binding = bindings[bindingIndex];

            if (binding.isComposite) //DPad
            {
                var bindingNames = new List<string>();



                var i = bindingIndex + 1;
                while (i < bindings.Count &&
                       bindings[i].isPartOfComposite)
                {
                    bindingNames.Add(GetBindingName(bindings[i]));
                    i++;
                }

                // The returned sprite list drives the loop, and bindingNames is indexed in step
                // with it. Sprite j is therefore paired with the part name at position j.
                var sprites = (bIsDualSense? controllerIconMapSony : controllerIconMap).GetSprite(bindingNames, !isForBinding);
                imagePrefab.gameObject.SetActive(false);
                imageList.ForEach((p) => Destroy(p.gameObject));
                imageList.Clear();
                for (var j = 0; j < sprites.Count; j++)
                {
                    var image = Instantiate(imagePrefab, transform);
                    image.sprite = sprites[j];
                    image.gameObject.SetActive(true);
                    AddButton(image.gameObject, bindings, bindingNames[j]);
                    imageList.Add(image);
                }
                
            }
            else //Just one button
            {
                // Without rebinding, the template image itself shows the sprite and any clones are
                // destroyed.
                if (!isForBinding)
                {
                    imagePrefab.sprite = (bIsDualSense ? controllerIconMapSony : controllerIconMap).GetSprite(GetBindingName(binding));
                    imagePrefab.gameObject.SetActive(true);
                    imageList.ForEach((p) => Destroy(p.gameObject));
                    imageList.Clear();
                    return;
                }

                var sprite = (bIsDualSense? controllerIconMapSony : controllerIconMap).GetSprite(GetBindingName(binding));
                imagePrefab.gameObject.SetActive(false);
                imageList.ForEach((p) => Destroy(p.gameObject));
                imageList.Clear();
                var image = Instantiate(imagePrefab, transform);
                image.sprite = sprite;
                image.gameObject.SetActive(true);
                AddButton(image.gameObject, bindings, GetBindingName(binding));
                imageList.Add(image);
            }
        }

        public static string GetBindingName(InputBinding binding)
        {
            // Strips the device prefixes so paths match icon map keys. For example,
            // "<Gamepad>/buttonSouth" becomes "buttonSouth" and "<Keyboard>/space" becomes
            // "space".
            return binding.effectivePath.Replace(KEYBOARD_PREFIX, "").Replace(GAMEPAD_PREFIX, "").Replace(GAMEPAD_PREFIX_DUAL_SENSE, "");
        }
    }
}
