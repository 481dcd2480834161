// The settings panel of the main menu scene: the PC panel's tabs (audio, game, controls) and their controls.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.UI.ControllerIcon;
using VeldeFen.Highwater.UI.Settings;
using VeldeFen.Library.UI;
using static Example.Scenes.Kit;

namespace Example.Scenes
{
    public static class Settings
    {
        /// <summary>Builds the (hidden) settings panel; returns its root object.</summary>
        public static GameObject Build(InputActionAsset input)
        {
            var root = Go("SettingsPanel", null, false);
            var mobile = Go("Mobile", root, false);
            var console = Go("Console", root, false);
            var pc = Go("PC", root);

            var audio = Go("Audio", pc);
            var volume = Go("Master Volume", audio);
            var slider = Add<Slider>(volume, "m_MaxValue", 10f);
            var control = Add<VolumeControl>(volume, "label", "volume_master", "labelAndValue", Text(volume, ""), "slider", slider,
                "bussType", VolumeControl.VolumeControlBuss.Master, "isPC", true);
            slider.onValueChanged.AddListener(control.OnValueChange);

            var game = Go("Game", pc);
            var subtitles = Toggle(game, "Subtitles");
            subtitles.onValueChanged.AddListener(Add<ShowSubtitles>(subtitles.gameObject, "toggle", subtitles).OnValueChange);
            var shake = Toggle(game, "Camera Shake");
            shake.onValueChanged.AddListener(Add<CameraShakeToggle>(shake.gameObject, "toggle", shake).OnValueChange);
            var fullScreen = Toggle(game, "Full Screen");
            fullScreen.onValueChanged.AddListener(Add<FullScreenToggle>(fullScreen.gameObject, "toggle", fullScreen).OnValueChange);
            var resolution = Go("Resolution", game);
            Add<ResolutionSettingsPC>(resolution, "valueLabel", Text(resolution, ""));
            var quality = Go("Quality", game);
            Add<QualitySettingsDropDownPC>(quality, "valueLabel", Text(quality, ""));

            var controls = Go("Controls", pc);
            var keyboard = Go("Keyboard", controls);
            var scroll = keyboard.AddComponent<MoveScrollRect>();
            var pair = new KeyboardBindBlockingActions.ActionPair { actionPairs = new List<InputActionReference>() };
            var blocking = ScriptableObject.CreateInstance<KeyboardBindBlockingActions>();
            blocking.Set("explorationActionPairs", new List<KeyboardBindBlockingActions.ActionPair> { pair });
            blocking.Set("combatActionPairs", new List<KeyboardBindBlockingActions.ActionPair>());
            var rows = new List<KeyBidingUI>();
            foreach (var name in new[] { "Interact", "Pause" })
            {
                var rowGo = Go(name, keyboard);
                var row = Add<KeyBidingUI>(rowGo, "label", Text(rowGo, ""), "blockingActions", blocking);
                row.Set("button", rowGo.AddComponent<Button>());
                var action = input["Player/" + name];
                pair.actionPairs.Add(row.actionReference = InputActionReference.Create(action));
                row.bindingId = action.bindings[0].id.ToString();
                rows.Add(row);
            }
            var prompt = Go("KeyBindPrompt", controls, false);
            Add<KeyBindUIPanel>(prompt, "label", Text(prompt, ""));
            var bindings = Add<KeyBindings>(controls, "firstToSelect", rows[0].gameObject, "firstToSelectGamepad", rows[0].gameObject,
                "keyboardBindings", keyboard, "gamepadBindings", Go("Gamepad", controls, false), "moveScrollRect", scroll);
            Button(controls, "Reset Controls", bindings.ResetAllControls);

            var tabs = new[] { Tab(pc, "Audio Tab"), Tab(pc, "Game Tab"), Tab(pc, "Controls Tab") };
            var holder = Add<TabHolder>(Go("Tabs", pc), "tabs", tabs, "selectedColor", Color.white, "notSelectedColor", new Color(0.5f, 0.5f, 0.5f));
            Add<SettingsPanelPlatform>(pc, "tabHolder", holder, "settingsTabs", new System.Collections.Generic.List<SettingsTab>
            {
                Add<SettingsTab>(audio, "firstToSelect", volume), Add<SettingsTab>(game, "firstToSelect", subtitles.gameObject), bindings
            });
            Add<SettingsPanelPlatform>(mobile);
            Add<SettingsPanelPlatform>(console);
            Add<SettingsPanel>(root, "mobilePlatform", mobile.GetComponent<SettingsPanelPlatform>(), "pcPlatform", pc.GetComponent<SettingsPanelPlatform>(),
                "consolePlatform", console.GetComponent<SettingsPanelPlatform>());
            return root;
        }

        private static Toggle Toggle(GameObject parent, string label)
        {
            var go = Go(label, parent);
            Text(go, label);
            return go.AddComponent<Toggle>();
        }

        private static UiTabButton Tab(GameObject parent, string label)
        {
            var go = Go(label, parent);
            var tab = Add<UiTabButton>(go, "label", go.AddComponent<Image>(), "selectedImage", Add<Image>(Go("Selected", go)));
            go.AddComponent<Button>().onClick.AddListener(tab.OnClick);
            Text(go, label);
            return tab;
        }
    }
}
