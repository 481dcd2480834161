/*
 * An inspectable item that, on interaction, either shows the ObservableInfoPanel or finishes
 * collection at once. It hides its particle object, runs the base interaction and marks its
 * mandatory quest successful. CollectedFinish raises the static OnAddObservable only when the
 * panel is in use, then fires the onCollectedFinish UnityEvent.
 */
using System;
using VeldeFen.Library.Localization;
using VeldeFen.Highwater.UI;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;

namespace VeldeFen.Highwater.Game.Realtime.ObservableItems
{
    public class CommonObservable : Observable
    {
        #region Editor fields

        [SerializeField] public bool shouldShowBoosters;
        [SerializeField] public bool shouldShowWeapons;

        [LocalizedText]
        [SerializeField]
        public string itemTitle;

        [LocalizedText]
        [SerializeField]
        public string flavorText;

        [SerializeField]
        public Sprite background;
        [SerializeField]
        public Sprite thumbnail;

        [SerializeField]
        private UnityEvent onCollectedFinish;
        [SerializeField]
        private Saver particleSaver;

        [SerializeField]
        private GameObject particleGameObject;

        [SerializeField]
        protected GameObject modelGameObject;

        [SerializeField]
        public bool shouldShowPanel = true;

        #endregion

        protected ObservableInfoPanel observableInfo;

        public static event Action<CommonObservable> OnAddObservable;

        protected override void Awake()
        {
            if (particleSaver != null)
            {
                // Gives the particle Saver a key equal to itemTitle; this happens before
                // base.Awake runs.
                particleSaver._internalKeyValue = itemTitle;
            }
            base.Awake();
        }

        public override void Start()
        {
            base.Start();

            // The true argument lets the search find a panel whose object is inactive.
            observableInfo = FindObjectOfType<ObservableInfoPanel>(true);
            StartCoroutine(PeriodicCharacterCheck());
        }

        public override void ExecuteInteraction()
        {
            if (shouldShowPanel)
            {
                // Hands CollectedFinish to the panel as its callback; without the panel it is
                // called immediately below.
                observableInfo.Show(this, shouldShowBoosters, shouldShowWeapons, CollectedFinish);
            }
            else
            {
                CollectedFinish();
            }

            if (particleGameObject != null)
            {
                particleGameObject.gameObject.SetActive(false);
            }

            base.ExecuteInteraction();

            // The quest is marked successful at once, without waiting for the panel to finish.
            QuestCompeted();
        }

        private void CollectedFinish()
        {
            if (shouldShowPanel)
            {
                OnAddObservable?.Invoke(this);
            }

            onCollectedFinish?.Invoke();
        }

        protected override void QuestCompeted()
        {
            // Skipped when the quest name is the empty string.
            if (mandatoryQuest.quest != string.Empty)
            {
                QuestLog.SetQuestState(mandatoryQuest.quest, QuestState.Success);
            }
        }
    }
}
