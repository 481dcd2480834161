// Stand-in for Pixel Crushers Dialogue System: StandardDialogueUI, StandardUISubtitlePanel, StandardUIResponseButton, UITextField, UITools.
using System;
using System.Collections;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>A text element: a uGUI Text or a TextMeshProUGUI (or only its values when it has neither).</summary>
    [System.Serializable]
    public class UITextField
    {
        public Text uiText;
        public TextMeshProUGUI textMeshProUGUI;
        private string m_text = string.Empty;
        private Color m_color = Color.white;

        public string text
        {
            get => textMeshProUGUI != null ? textMeshProUGUI.text : uiText != null ? uiText.text : m_text;
            set
            {
                if (textMeshProUGUI != null) textMeshProUGUI.text = value;
                else if (uiText != null) uiText.text = value;
                else m_text = value;
            }
        }

        public Color color
        {
            get => textMeshProUGUI != null ? textMeshProUGUI.color : uiText != null ? uiText.color : m_color;
            set
            {
                if (textMeshProUGUI != null) textMeshProUGUI.color = value;
                else if (uiText != null) uiText.color = value;
                else m_color = value;
            }
        }

        public GameObject gameObject => textMeshProUGUI != null ? textMeshProUGUI.gameObject : uiText != null ? uiText.gameObject : null;
    }

    public static class UITools
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static string GetUIFormattedText(FormattedText formattedText)
        {
            return formattedText?.text ?? string.Empty;
        }

        public static void SendTextChangeMessage(UITextField textField)
        {
            var go = textField?.gameObject;
            if (go != null && Array.Exists(go.GetComponents<MonoBehaviour>(), b => b.GetType().GetMethod("OnTextChange", Flags) != null))
            {
                go.SendMessage("OnTextChange", textField);
            }
        }
    }

    public class StandardUISubtitlePanel : MonoBehaviour
    {
        /// <summary>
        /// There are only three states here. The Pixel Crushers UI panel also has Opening and
        /// Closing for while its show and hide animations play, but this stub's Open and Close
        /// switch at once.
        /// </summary>
        public enum PanelState
        {
            Uninitialized,
            Open,
            Closed
        }

        public UITextField subtitleText = new UITextField();
        public UITextField portraitName = new UITextField();
        public Image portraitImage;
        public bool onlyShowNPCPortraits;
        public bool waitForOpen;

        protected Subtitle currentSubtitle;
        protected int lastActorID = -1;
        protected string portraitActorName;
        protected int frameLastSetContent;
        protected bool haveSavedOriginalColor;
        protected Color originalColor;

        public PanelState panelState { get; protected set; } = PanelState.Uninitialized;

        protected virtual void Awake()
        {
        }

        public virtual void Open()
        {
            gameObject.SetActive(true);
            panelState = PanelState.Open;
        }

        public virtual void Close()
        {
            panelState = PanelState.Closed;
            gameObject.SetActive(false);
        }

        /// <summary>A closed panel opens with the line; an open one closes first and reopens with it.</summary>
        public virtual void ShowSubtitle(Subtitle subtitle)
        {
            if (panelState == PanelState.Uninitialized || panelState == PanelState.Closed)
            {
                Open();
                SetContent(subtitle);
            }
            else
            {
                MonoBehaviour runner = DialogueManager.instance;
                (runner != null ? runner : this).StartCoroutine(ShowSubtitleAfterClosing(subtitle));
            }
        }

        protected virtual IEnumerator ShowSubtitleAfterClosing(Subtitle subtitle)
        {
            Close();
            yield return null;
            if (!DialogueManager.isConversationActive) yield break;
            Open();
            SetContent(subtitle);
        }

        public virtual void HideSubtitle(Subtitle subtitle)
        {
            if (panelState != PanelState.Closed) Close();
        }

        public virtual void SetContent(Subtitle subtitle)
        {
            if (subtitle == null) return;
            currentSubtitle = subtitle;
            lastActorID = subtitle.speakerInfo.id;
            CheckSubtitleAnimator(subtitle);
            if (!onlyShowNPCPortraits || subtitle.speakerInfo.isNPC)
            {
                if (portraitImage != null) SetPortraitImage(subtitle.GetSpeakerPortrait());
                portraitActorName = subtitle.speakerInfo.nameInDatabase;
                portraitName.text = subtitle.speakerInfo.Name;
                UITools.SendTextChangeMessage(portraitName);
            }
            if (waitForOpen && panelState != PanelState.Open) StartCoroutine(SetSubtitleTextContentAfterOpen(subtitle));
            else SetSubtitleTextContent(subtitle);
            frameLastSetContent = Time.frameCount;
        }

        /// <summary>Switches the panel's animator for the speaker; animations don't play here.</summary>
        protected virtual void CheckSubtitleAnimator(Subtitle subtitle)
        {
        }

        protected virtual void SetPortraitImage(Sprite sprite)
        {
            portraitImage.sprite = sprite;
            portraitImage.enabled = sprite != null;
        }

        protected virtual void SetSubtitleTextContent(Subtitle subtitle)
        {
            SetFormattedText(subtitleText, string.Empty, subtitle.formattedText);
        }

        protected virtual IEnumerator SetSubtitleTextContentAfterOpen(Subtitle subtitle)
        {
            while (panelState != PanelState.Open) yield return null;
            SetSubtitleTextContent(subtitle);
        }

        protected virtual void SetFormattedText(UITextField textField, string previousText, FormattedText formattedText)
        {
            textField.text = previousText + UITools.GetUIFormattedText(formattedText);
            UITools.SendTextChangeMessage(textField);
        }
    }

    public class StandardUIResponseButton : MonoBehaviour
    {
        public Button button;
        public UITextField label = new UITextField();
        public Color defaultColor = Color.white;
        public Response response;
        public StandardDialogueUI target;

        public string text
        {
            get => label.text;
            set
            {
                label.text = value;
                UITools.SendTextChangeMessage(label);
            }
        }

        protected virtual void Start()
        {
            if (button != null) button.onClick.AddListener(OnClick);
        }

        public virtual void SetFormattedText(FormattedText formattedText)
        {
            if (formattedText == null) return;
            text = UITools.GetUIFormattedText(formattedText);
            SetColor(formattedText.emphases.Length > 0 ? formattedText.emphases[0].color : defaultColor);
        }

        public void SetColor(Color color)
        {
            label.color = color;
        }

        public virtual void OnClick()
        {
            if (target != null) target.OnClick(response);
        }
    }

    /// <summary>Shows the running conversation: NPC and PC lines on the subtitle panels, choices on the response buttons.</summary>
    public class StandardDialogueUI : MonoBehaviour
    {
        public StandardUISubtitlePanel npcSubtitlePanel;
        public StandardUISubtitlePanel pcSubtitlePanel;
        public StandardUIResponseButton[] responseButtons = new StandardUIResponseButton[0];

        public bool isOpen { get; private set; }

        /// <summary>
        /// This only sets the flag. The Dialogue System's dialogue UI also opens its main panel
        /// here.
        /// </summary>
        public virtual void Open()
        {
            isOpen = true;
        }

        public virtual void Close()
        {
            HideResponses();
            if (npcSubtitlePanel != null) npcSubtitlePanel.HideSubtitle(null);
            if (pcSubtitlePanel != null) pcSubtitlePanel.HideSubtitle(null);
            isOpen = false;
        }

        public virtual void ShowSubtitle(Subtitle subtitle)
        {
            var panel = GetPanel(subtitle);
            var other = panel == npcSubtitlePanel ? pcSubtitlePanel : npcSubtitlePanel;
            if (other != null && other != panel) other.HideSubtitle(subtitle);
            if (panel != null) panel.ShowSubtitle(subtitle);
        }

        /// <summary>
        /// The timeout is ignored here. In the Dialogue System, a positive timeout starts the
        /// response menu's timer.
        /// </summary>
        public virtual void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
        {
            for (int i = 0; i < responseButtons.Length; i++)
            {
                var responseButton = responseButtons[i];
                responseButton.gameObject.SetActive(i < responses.Length);
                if (i >= responses.Length) continue;
                responseButton.response = responses[i];
                responseButton.target = this;
                responseButton.SetFormattedText(responses[i].formattedText);
            }
        }

        public virtual void HideResponses()
        {
            foreach (var responseButton in responseButtons) responseButton.gameObject.SetActive(false);
        }

        /// <summary>A response button was clicked: the conversation goes on with its response.</summary>
        public virtual void OnClick(object data)
        {
            if (data is Response response) DialogueManager.Choose(response);
        }

        /// <summary>The continue button: the conversation goes on past the shown line.</summary>
        public virtual void OnContinue()
        {
            DialogueManager.Continue();
        }

        private StandardUISubtitlePanel GetPanel(Subtitle subtitle)
        {
            var npc = subtitle == null || subtitle.speakerInfo.isNPC;
            return npc ? (npcSubtitlePanel != null ? npcSubtitlePanel : pcSubtitlePanel) : (pcSubtitlePanel != null ? pcSubtitlePanel : npcSubtitlePanel);
        }
    }
}
