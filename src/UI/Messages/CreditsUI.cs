/*
 * Builds and scrolls a credits list from three pairs of localized text files, one pair per
 * section, with each section laid out under its own grid. SetText clears the old entries and
 * clones the role and name templates for every line. ScrollText then moves the content upward at a
 * fixed speed on unscaled time and hides the panel at the end. Show does both for standalone use,
 * while Credits calls them separately so it can wait on the scroll.
 */
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Messages
{
    public class CreditsUI : UIPanel
    {
        [SerializeField] private float scrollSpeed;
        [SerializeField] private float initialDelay;
        [SerializeField] private float endDelay;
        [SerializeField] private RectTransform content;
        [SerializeField] private LocalizationSettings roleLocalizationSettingsList;
        [SerializeField] private LocalizationSettings nameFiles;

        [SerializeField] private LocalizationSettings rougeRoleLocalizationSettingsList;
        [SerializeField] private LocalizationSettings rougeNameFiles;
        
        [SerializeField] private LocalizationSettings testronicRoleLocalizationSettingsList;
        [SerializeField] private LocalizationSettings testronicNameFiles;
        

        [SerializeField] private TextMeshProUGUI roleTexts;
        [SerializeField] private TextMeshProUGUI namesTexts;
        [SerializeField] private UnityEngine.UI.GridLayoutGroup quateviaParent,rougeParent,testronicParent;
        /// <summary>
        /// One cached yield instruction, reused on every frame of the scroll.
        /// </summary>
        private readonly WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
        /// <summary>
        /// Holds the cloned entries of all three sections, not only the first, so the next SetText
        /// can destroy every one of them.
        /// </summary>
        private List<TextMeshProUGUI> quateviaList = new List<TextMeshProUGUI>();

        public void Show()
        {
            this.gameObject.SetActive(true);
            SetText();
            StartCoroutine(ScrollText());
        }

        public void SetText()
        {
            // Destroying the previous clones first lets SetText run more than once without
            // stacking duplicate entries.
            foreach (var text in quateviaList)
            {
                Destroy(text.gameObject);
            }
            quateviaList.Clear();
            
            // The scroll starts from the zero position, which is the start point ScrollText
            // assumes.
            content.anchoredPosition = Vector2.zero;
            // Picks the file whose languageID matches the current language and falls back to the
            // first list entry. The text is split into one entry per line, so a file that ends in
            // a newline yields an empty last entry.
            var roles = (roleLocalizationSettingsList.languageList.Find(p=>p.languageID == LocalizationManager.Instance.currentLanguage) ?? roleLocalizationSettingsList.languageList[0]).languageFile.text.Split("\n");
            var names = (nameFiles.languageList.Find(p=>p.languageID == LocalizationManager.Instance.currentLanguage) ?? nameFiles.languageList[0]).languageFile.text.Split("\n");
            
            // Roles and names are paired by line index: role line i and name line i become
            // consecutive children of the grid, role first. The names file therefore needs at
            // least as many lines as the roles file.
            for (int i = 0; i < roles.Length; i++)
            {
                var text = Instantiate(roleTexts, quateviaParent.transform);
                text.text = roles[i];
                text.gameObject.SetActive(true);
                quateviaList.Add(text);
                
                text = Instantiate(namesTexts, quateviaParent.transform);
                text.text = names[i];
                text.gameObject.SetActive(true);
                quateviaList.Add(text);
            }
            
            // The second and third sections repeat the same lookup and pairing, each with its own
            // file pair and its own grid.
            roles = (rougeRoleLocalizationSettingsList.languageList.Find(p=>p.languageID == LocalizationManager.Instance.currentLanguage) ?? rougeRoleLocalizationSettingsList.languageList[0]).languageFile.text.Split("\n");
            names = (rougeNameFiles.languageList.Find(p=>p.languageID == LocalizationManager.Instance.currentLanguage) ?? rougeNameFiles.languageList[0]).languageFile.text.Split("\n");
            
            for (int i = 0; i < roles.Length; i++)
            {
                var text = Instantiate(roleTexts, rougeParent.transform);
                text.text = roles[i];
                text.gameObject.SetActive(true);
                quateviaList.Add(text);

                text = Instantiate(namesTexts, rougeParent.transform);
                text.text = names[i];
                text.gameObject.SetActive(true);
                quateviaList.Add(text);
            }
            
            roles = (testronicRoleLocalizationSettingsList.languageList.Find(p=>p.languageID == LocalizationManager.Instance.currentLanguage) ?? testronicRoleLocalizationSettingsList.languageList[0]).languageFile.text.Split("\n");
            names = (testronicNameFiles.languageList.Find(p=>p.languageID == LocalizationManager.Instance.currentLanguage) ?? testronicNameFiles.languageList[0]).languageFile.text.Split("\n");
            
            for (int i = 0; i < roles.Length; i++)
            {
                var text = Instantiate(roleTexts, testronicParent.transform);
                text.text = roles[i];
                text.gameObject.SetActive(true);
                quateviaList.Add(text);

                text = Instantiate(namesTexts, testronicParent.transform);
                text.text = names[i];
                text.gameObject.SetActive(true);
                quateviaList.Add(text);
            }
        }
        public IEnumerator ScrollText()
        {
            // Realtime waits and unscaled delta keep the scroll moving even while Time.timeScale
            // is 0.
            yield return new WaitForSecondsRealtime(initialDelay);
            var t = 0f;
            var startPos = Vector2.zero;
            // The distance is one screen height plus the content's own height.
            var endPos = Vector2.up * (Screen.height + content.sizeDelta.y);

            // The duration is distance divided by speed. With a 1080-pixel screen, 2920 units of
            // content and scrollSpeed 100, the content moves 4000 units over 40 seconds.
            var animTime = Mathf.Abs(endPos.y - startPos.y) / scrollSpeed;

            while (t < animTime)
            {
                // t / animTime runs from 0 up to just under 1, and the loop exits before the exact
                // end position is written.
                content.anchoredPosition = Vector2.Lerp(startPos, endPos, t / animTime);
                yield return waitForEndOfFrame;
                t += Time.unscaledDeltaTime;
            }

            yield return new WaitForSecondsRealtime(endDelay);
            // Hiding the panel ends the scroll. A caller that is waiting on this coroutine carries
            // on from here.
            this.gameObject.SetActive(false);
        }
    }
}
