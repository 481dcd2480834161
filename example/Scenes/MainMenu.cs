// The main menu scene: the menu with its buttons, panels, savers, input and localization, as the scene holds them.
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Scenes;
using VeldeFen.Highwater.Sound.Banks;
using VeldeFen.Highwater.UI;
using VeldeFen.Library.Localization;
using VeldeFen.Library.UI;
using static Example.Scenes.Kit;
using Menu = VeldeFen.Highwater.UI.MainMenu;

namespace Example.Scenes
{
    public static class MainMenu
    {
        public static void Build()
        {
            Add<EventSystem>(Go("EventSystem"));
            Add<PixelCrushers.SaveSystem>(Go("Save System"));
            var loader = Add<SceneLoader>(Go("SceneLoader"), "banksMap", EmptyBanks());
            var input = Actions();

            var menuGo = Go("MainMenu", null, false);
            menuGo.AddComponent<CanvasGroup>();
            menuGo.AddComponent<Animator>();
            Add<MainMenuLookSwitcher>(menuGo, "defaultMenuLookInfo", Look(), "arkMenuLookInfo", Look(), "aftermathMenuLookInfo", Look());
            Add<PlayerInput>(menuGo, "m_Actions", input, "m_DefaultActionMap", "UI");
            var menu = Add<Menu>(menuGo);
            input["UI/Cancel"].performed += menu.OnCancelPressed;
            input["UI/SecondaryMove"].performed += menu.SecondaryMove;

            var confirmation = Go("ConfirmationPanel", null, false);
            var confirm = Add<ConfirmationPanel>(confirmation);
            Button(confirmation, "Yes", confirm.Confirm);
            Button(confirmation, "No", confirm.OnCancelPressed);

            var chapters = Go("ChaptersMenu", null, false);
            var chaptersRect = chapters.AddComponent<RectTransform>();
            var list = Go("Chapters", chapters);
            var listRect = list.AddComponent<RectTransform>();
            var prefab = Button(list, "Chapter", null, false);
            Add<UITextLocalization>(prefab.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).gameObject);
            prefab.gameObject.AddComponent<ScrollMoveButton>();
            var chaptersMenu = Add<ChaptersMenu>(chapters, "mainMenu", menu, "buttonPrefab", prefab,
                "buttonParent", listRect, "moveScrollRect", Add<MoveScrollRect>(Go("Scroll", chapters)),
                "parentRect", chaptersRect);
            Button(chapters, "Close", chaptersMenu.OnCancelPressed);

            var settings = Settings.Build(input);

            var buttons = Go("Buttons", menuGo);
            var extra = Button(buttons, "Extra Stories", menu.OnExtraStory);
            menu.Set("sceneLoader", loader);
            menu.Set("loadingScreen", Go("LoadingScreen", menuGo, false));
            menu.Set("localization", Languages());
            menu.Set("buttonParent", buttons);
            menu.Set("continueButton", Button(buttons, "Continue", menu.ContinueGame));
            menu.Set("newGameButton", Button(buttons, "New Game", menu.StartGame));
            menu.Set("ChaptersButton", Button(buttons, "Chapters", () => chapters.SetActive(true)));
            menu.Set("CollectablesButton", Button(buttons, "Collectables", null));
            Button(buttons, "Settings", () => settings.SetActive(true));
            menu.Set("creditsButton", Button(buttons, "Credits", null));
            menu.Set("extraStoryButton", extra);
            menu.Set("extraStoryAnim", Add<Image>(Go("Highlight", extra.gameObject)));
            var stories = Go("Stories", extra.gameObject);
            Button(stories, "Ark", menu.OnArk);
            Button(stories, "Aftermath", menu.OnAftermath);
            menu.Set("backToMainButton", Button(buttons, "Back", menu.OnBackToMain));
            Button(buttons, "Quit", menu.QuitGame);
            menu.Set("dialogueSystemSaver", Add<DialogueSystemSaver>(Go("Dialogue Manager", menuGo), "_internalKeyValue", "dialogue"));
            menu.Set("observableSaver", Add<ObservableSaver>(Go("Observables", menuGo), "_internalKeyValue", "observables"));
            var info = Go("ObservableInfo", menuGo, false);
            menu.Set("observableInfoMainMenu", Add<ObservableInfoMainMenu>(info, "title", Text(info, ""), "lore", Text(info, ""), "background", info.AddComponent<Image>()));
            menu.Set("dlcInfoPopupPanel", Add<DlcInfoPopupPanel>(Go("DlcInfoPopup", menuGo, false)));
            menu.Set("inputActionAsset", input);
            menu.Set("confirmationPanel", confirm);
            menuGo.SetActive(true);
        }

        /// <summary>The game's input actions, as its action asset lists them (the ones the menus and settings use).</summary>
        public static InputActionAsset Actions()
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            var ui = asset.AddActionMap("UI");
            Bind(ui.AddAction("Cancel", InputActionType.Button), 1, "<Keyboard>/escape");
            Bind(ui.AddAction("SecondaryMove"), 2, "<Keyboard>/tab");
            var player = asset.AddActionMap("Player");
            Bind(player.AddAction("Interact", InputActionType.Button), 3, "<Keyboard>/e");
            Bind(player.AddAction("Pause", InputActionType.Button), 4, "<Keyboard>/escape");
            return asset;
        }

        /// <summary>A binding keeps the id the asset gave it, so saved overrides find it again.</summary>
        private static void Bind(InputAction action, int id, string path)
        {
            action.AddBinding(new InputBinding(path) { id = new System.Guid(id, 0, 0, new byte[8]) });
        }

        /// <summary>The languages offered; a language without a file reads the one shipped with the game.</summary>
        public static LocalizationSettings Languages()
        {
            var settings = ScriptableObject.CreateInstance<LocalizationSettings>();
            settings.languageList.Add(new Language { languageID = SystemLanguage.English });
            return settings;
        }

        public static BanksMap EmptyBanks()
        {
            var banks = ScriptableObject.CreateInstance<BanksMap>();
            banks.Set("map", new List<BanksMap.SceneBanks>());
            return banks;
        }

        private static MainMenuLookInfo Look()
        {
            var look = new MainMenuLookInfo();
            look.Set("switchingObjects", new List<GameObject>());
            return look;
        }
    }
}
