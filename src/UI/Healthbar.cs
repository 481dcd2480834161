/*
 * Draws a unit's health as a row of pips plus a row of buff icons. Setup lays out one pip per
 * initial health point, coloured by unit kind, and UpdateHP rebuilds and recolours them when
 * health changes. SetBlinkingDamage previews a hit by blinking the pips it would remove and
 * showing its buffs, which BlinkBuffs fades until ClearBlinkingDamage undoes the preview. Trait
 * icons are flagged apart from other buffs so the memento methods can save and restore just them.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.AI.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.UI.Tutorial;
using VeldeFen.Library.Localization;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace VeldeFen.Highwater.UI
{
    public class Healthbar : MonoBehaviour, IOriginator<IMemento>
    {
        /// <summary>
        /// Pairs a buff id with its spawned image. Blinking marks icons shown only for a damage
        /// preview, and IsTrait marks icons driven by traits.
        /// </summary>
        private class BuffIcon
        {
            private readonly BuffID id;
            private readonly Image buffImage;

            public BuffIcon(BuffID id, Image buffImage)
            {
                this.id = id;
                this.buffImage = buffImage;
            }

            public BuffID ID => id;

            public bool IsActive => buffImage.gameObject.activeInHierarchy;

            public void SetActive(bool active)
            {
                buffImage.gameObject.SetActive(active);
                // Alpha goes back to full on every toggle, so an icon shown after blinking is not
                // left partly faded.
                SetAlpha(1f);
            }

            public bool Blinking { get; set; }
            
            public bool IsTrait { get; set; }
            
            public void SetAlpha(float f)
            {
                Color tmpColor = buffImage.color;
                tmpColor.a = f;
                buffImage.color = tmpColor;
            }
        }
        
        /// <summary>
        /// Holds at most one entry per buff id, because every caller creates an icon only when
        /// GetBuffIcon finds none. Hidden icons are reused rather than destroyed.
        /// </summary>
        private readonly List<BuffIcon> icons = new List<BuffIcon>();
        
        [SerializeField]
        private BuffIconData buffIconData;
        [SerializeField]
        private Image buffIconPrefab;
        [SerializeField]
        private RectTransform buffIconsParent;

        [SerializeField]
        private GameObject indicatorTemplate;
        [SerializeField]
        private Color myTeamColor = Color.green;
        [SerializeField]
        private Color enemyTeamColor = Color.red;
        [SerializeField]
        private Color noHealthPointColor = Color.gray;
        [SerializeField]
        private Color lowHelathColor = Color.yellow;
        [SerializeField]
        private Color npcHelathColor = Color.cyan;
        [SerializeField]
        private Color friendlyTeamHealthColor = Color.cyan;
        [SerializeField]
        private GameObject background;

        /// <summary>
        /// Pips in left-to-right order, where index i stands for health point i+1.
        /// </summary>
        private List<HelathbarIndicator> indicators = new List<HelathbarIndicator>();

        private Guid _originatorId = Guid.Empty;

        private const float BACKGROUND_SIDE_OFFSET = 4f;
        
        private const float INDICATOR_PADDING = 4f;

        private const float LOW_HEALTH_PERCENT = 0.4f;

        private const float BLINK_DURATION = 0.7f;
        
        /// <summary>
        /// Health at the last rebuild. Because it starts at 0, the first UpdateHP call on a unit
        /// with health redraws the pips.
        /// </summary>
        private int previousHealth = 0;

        private Coroutine blinkCoroutine;
        
        public IActiveObject OwnerUnit { get; private set; } = null;

        public void Setup(IActiveObject unit)
        {
            OwnerUnit = unit;
            
            // Pips are spaced by template width plus padding and centred on zero. With width 10
            // the spacing is 14, and for 3 health points startX is -21 + 7 = -14. That puts the
            // pips at -14, 0 and 14, with a background 14*3+4 = 46 wide.
            var spacing = indicatorTemplate.GetComponent<RectTransform>().sizeDelta.x + INDICATOR_PADDING;
            var startX = -(spacing * (unit.GetInitialHealthPoints() /2f)) + spacing/2f;
            var tmpPos = indicatorTemplate.GetComponent<RectTransform>().localPosition;

            var backgroundTransform = background.GetComponent<RectTransform>();
            backgroundTransform.sizeDelta = new Vector2(spacing  * unit.GetInitialHealthPoints() + BACKGROUND_SIDE_OFFSET,backgroundTransform.sizeDelta.y ) ;
            for (int i = 0; i < unit.GetInitialHealthPoints(); i++)
            {
                // Setup only adds pips, so calling it again without ClearIndicator duplicates
                // them.
                var indicator = Instantiate(indicatorTemplate, position: Vector3.zero, rotation: Quaternion.identity, transform);
                indicator.SetActive(true);
                indicator.GetComponent<RectTransform>().localPosition = new Vector3(startX + spacing * i, tmpPos.y, tmpPos.z);
                // AI units get the enemy colour, or the friendly colour when their decision tree
                // is of the civilian type. Props get the NPC colour, and anything else gets the
                // player's team colour.
                if (unit is AIUnit aiUnit)
                {
                    indicator.GetComponent<HelathbarIndicator>().SetColor(aiUnit.IsSpecificType(DecisionTreeType.AlphavilleCivilianAI) ? friendlyTeamHealthColor : enemyTeamColor);
                }
                else if (unit is BattleSystem.Props.Prop)
                {
                    indicator.GetComponent<HelathbarIndicator>().SetColor(npcHelathColor);
                }
                else
                {
                    indicator.GetComponent<HelathbarIndicator>().SetColor(myTeamColor);
                }

                indicators.Add(indicator.GetComponent<HelathbarIndicator>());
            }

            if (buffIconsParent != null)
            {
                buffIconsParent.anchoredPosition = new Vector2(startX, buffIconsParent.anchoredPosition.y);
            }
        }

        private BuffIcon GetBuffIcon(BuffID id)
        {
            return icons.Find(p => p.ID == id);
        }
        
        public void ClearIndicator()
        {
            indicators.ForEach(i => Destroy(i.gameObject));
            indicators.Clear();
        }

        public void UpdateHP()
        {
            if (OwnerUnit == null)
                return;
            
            int newHealth = OwnerUnit.GetHealthPoints();
            if (previousHealth == newHealth)
                return;
            
            // Pips are destroyed and recreated with their base colours before the health-based
            // colours below are applied.
            ClearIndicator();
            Setup(OwnerUnit);

            // Low health means strictly under 40% of initial health. At 1 of 3 (0.33) the
            // remaining pips take the low-health colour, but at 2 of 5 (0.40) they keep their base
            // colour.
            bool isLowHealth = (float) newHealth / OwnerUnit.GetInitialHealthPoints() < LOW_HEALTH_PERCENT;
            for (int i = 0; i < indicators.Count; i++)
            {
                // Pips past current health take the empty colour. With 2 health out of 4, pips 2
                // and 3 are greyed.
                if ((i+1) > OwnerUnit.GetHealthPoints())
                {
                    indicators[i].SetColor(noHealthPointColor);
                }
                else if (isLowHealth)
                {
                    indicators[i].SetColor(lowHelathColor);
                }
            }
            
            previousHealth = newHealth;
        }

        public void SetBlinkingDamage(DamageInfo damage)
        {
            // Any earlier preview is undone first so blinking pips and icons do not build up.
            ClearBlinkingDamage();

            // Blinks the top pips the hit would remove, clamped at index 0. With 5 health and 2
            // damage, min is 2, so pips 4 and 3 blink. With 2 health and 5 damage, min is -1, so
            // pips 1 and 0 blink.
            int min = Mathf.Max(-1, OwnerUnit.GetHealthPoints() - (damage.Damage + 1));
            
            for (int i = OwnerUnit.GetHealthPoints() - 1; i > min; --i)
            {
                indicators[i].SetBLinkingActive(true);
            }
            
            foreach (var buff in damage.Buffs)
            {
                // Buffs that are already visible are skipped, so the preview does not mark them as
                // blinking and ClearBlinkingDamage will not hide them. New or hidden icons are
                // shown and marked as blinking.
                var icon = GetBuffIcon(buff);
                if (icon == null)
                {
                    icon = CreateBuffIcon(buff);
                }
                else if (icon.IsActive) { continue; }
                
                icon.SetActive(true);
                icon.Blinking = true;
            }
            
            blinkCoroutine = StartCoroutine(BlinkBuffs());
        }

        private IEnumerator BlinkBuffs()
        {
            // Checked once per full cycle. Each cycle takes blinking icons from alpha 0.2 up to 1
            // over 0.7 seconds and back down, until the coroutine is stopped or the component is
            // disabled.
            while (enabled)
            {
                float t = 0.01f;
                float duration = BLINK_DURATION;

                while (t < duration)
                {
                    // Maps t in 0..0.7 to alpha 0.2..1, so at t = 0.35 the alpha is 0.6.
                    float f = t / duration * 0.8f + 0.2f;
                    
                    foreach (var icon in icons)
                    {
                        if (icon.Blinking)
                        {
                            icon.SetAlpha(f);
                        }
                    }
                    
                    yield return null;
                    t += Time.deltaTime;
                }
                
                t = 0.01f;
                while (t < duration)
                {
                    float f = (1f - t / duration) * 0.8f + 0.2f;
                    foreach (var icon in icons)
                    {
                        if (icon.Blinking)
                        {
                            icon.SetAlpha(f);
                        }
                    }

                    yield return null;
                    t += Time.deltaTime;
                }
            }
        }
        
        public void ClearBlinkingDamage()
        {
            if (blinkCoroutine != null)
            {
                StopCoroutine(blinkCoroutine);
            }
            foreach (var i in indicators)
            {
                i.SetBLinkingActive(false);
            }

            foreach (var icon in icons)
            {
                // Only icons shown for the preview are hidden, and trait icons and other buff
                // icons stay visible.
                if (icon.IsActive && icon.Blinking)
                {
                    icon.Blinking = false;
                    icon.SetActive(false);
                }
            }
        }
        
        public void UpdateTraitBuffs(ITrait trait, bool active)
        {
            // Only traits that are buff effects have icons, and all others are ignored.
            if (trait is not IBuffEffect buffEffect)
            {
                return;
            }
            
            var icon = GetBuffIcon(buffEffect.GetBuffID());
            
            if (!active)
            {
                // Deactivation hides the icon if it exists and never creates one.
                icon?.SetActive(false);
                return;
            }

            bool current = icon?.IsActive ?? false;
            if (buffEffect.GetBuffID() == BuffID.InCover & current)
            {
                return;
            }

            // The berserk particle spawns only when the icon goes from hidden to shown, not on
            // repeated activation.
            if (buffEffect.GetBuffID() == BuffID.Berserker)
            {
                if (current)
                {
                    return;
                }
                
                TriggerBerserkVFX();
            }

            if (icon != null)
            {
                icon.SetActive(true);
            }
            else
            {
                icon = CreateBuffIcon(buffEffect.GetBuffID());
            }

            // Marks the icon as trait-driven, so ClearBuffData keeps it and CreateMemento records
            // it.
            icon.IsTrait = true;
            icon.Blinking = false;

            // Any running preview blink stops here, and other preview icons keep whatever alpha
            // they had at that moment.
            if (blinkCoroutine != null)
            {
                StopCoroutine(blinkCoroutine);
            }
        }

        private void TriggerBerserkVFX()
        {
            // Casts the owner to Unit and parents the effect to it with zero local offset and
            // rotation.
            var pfx = Instantiate(VisualItemGenerator.Instance.GetParticle("Berserk"), ((Unit)OwnerUnit).transform);
            pfx.transform.localPosition = Vector3.zero;
            pfx.transform.localEulerAngles = Vector3.zero;
        }
        
        public void ClearBuffData()
        {
            foreach (var icon in icons)
            {
                if (!icon.IsTrait)
                {
                    icon.SetActive(false);
                }
            }
        }
        
        public void AddBuffData(BuffID buff)
        {
            var icon = GetBuffIcon(buff);
            if (icon != null)
            {
                icon.SetActive(true);
            }
            else
            {
                icon = CreateBuffIcon(buff);
            }
            // Marked as non-trait even if a trait showed the same id, so ClearBuffData will hide
            // it and mementos skip it.
            icon.IsTrait = false;
            icon.Blinking = false;
            
            if (blinkCoroutine != null)
            {
                StopCoroutine(blinkCoroutine);
            }
        }

        private BuffIcon CreateBuffIcon(BuffID buff)
        {
            var icon = Instantiate(buffIconPrefab, buffIconsParent, false);
            icon.sprite = buffIconData.GetBuffIcon(buff);
            icon.gameObject.SetActive(true);
            
            BuffIcon newIcon = new BuffIcon(buff, icon);
            icons.Add(newIcon);

            return newIcon;
        }
        
        public Guid OriginatorId()
        {
            // The id is generated on first request and reused afterwards, giving the undo system a
            // stable key for this healthbar.
            if (_originatorId != Guid.Empty)
            {
                return _originatorId;
            }

            return _originatorId = Guid.NewGuid();
        }

        public IMemento CreateMemento()
        {
            var memento = new HealthbarMemento();
            memento.TraitBuffs.Clear();

            foreach (var icon in icons)
            {
                // Only active trait icons are saved, so preview and other buff icons are not
                // brought back by undo.
                if (icon.IsTrait && icon.IsActive)
                {
                    memento.TraitBuffs.Add(icon.ID);
                }
            }
            
            return memento;
        }

        public void SetupFromMemento(IMemento memento)
        {
            if (memento is not HealthbarMemento healthMemento)
            {
                return;
            }

            // Every icon is hidden and unmarked first, so afterwards only the memento's trait
            // buffs are visible and non-trait buffs are hidden too.
            foreach (var icon in icons)
            {
                icon.SetActive(false);
                icon.IsTrait = false;
            }

            foreach (var trait in healthMemento.TraitBuffs)
            {
                var icon = GetBuffIcon(trait);
                if (icon != null)
                {
                    icon.SetActive(true);
                }
                else
                {
                    icon = CreateBuffIcon(trait);
                }
                icon.IsTrait = true;
            }
        }
    }
}
