/*
 * An attackable generator that doubles as a level objective. Every instance registers in a static
 * list on Awake; a destroyed generator leaves the list, and when the list empties,
 * GameFinished(false) is raised. Each turn end advances a per-instance counter; reaching
 * TURN_COUNT raises GameFinished(true), and the remaining turns are reported through the
 * level-goal callback set by OnLevelStarted. Linked child props forward damage here and have their
 * tiles cleared when this generator dies.
 */
using System;
using System.Collections.Generic;

using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.Sound;

using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class GeneratorProp : TurnProp, IAttackable
    {
        #region Constants

        private const string GENERATOR_EXPLOSION = "event:/Combat Sounds/Generator Explosion Vikings";
        /// <summary>
        /// Number of turn ends after which this generator reports success.
        /// </summary>
        private const int TURN_COUNT = 30;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Static, so it is shared by every generator and outlives a single level; AddGenerator
        /// prunes stale entries.
        /// </summary>
        private static List<GeneratorProp> _ALL_GENERATORS = new List<GeneratorProp>();

        [SerializeField][HideInInspector] private int health;
        [SerializeField][HideInInspector] private int initialHelath;
        [SerializeField][HideInInspector] private List<GeneratorChildProp> generatorChildProps;
        [SerializeField] private GameObject activeGenerator;
        [SerializeField] private GameObject destroyedGenerator;

        #endregion Fields

        #region Other properties

        public Action<ActionEffect> applyEffect { get; set; }

        public  event Action<bool> GameFinished;

        #endregion Other properties

        #region Private fields

        /// <summary>
        /// Counted per instance, so each generator raises its own GameFinished(true) when it
        /// reaches TURN_COUNT.
        /// </summary>
        private int currentTurn;
        public bool IsFullHealth => health == initialHelath;
        private Action<LevelGoal, int> levelGoalChanged;

        #endregion Private fields

        public override bool HasVisibleActivity()
        {
            return false;
        }

        #region Public methods

        public Node CurrentNode => currentNode;

        public int GetCurrentOrientation() => -1;

        private void Awake()
        {
            currentTurn = 0;
            AddGenerator();
        }

        public void TakeDamage(int damage, Action onReactionFinished = null, bool isFromBehind = false)
        {
            // Health is not clamped; later hits keep lowering it below zero.
            health -= damage;
            // Runs again on any later hit that leaves health at or below zero, so
            // OnGeneratorDestroyed can be called more than once.
            if (health <= 0)
            {
                activeGenerator.SetActive(false);
                destroyedGenerator.SetActive(true);
                currentNode.SetActiveObject(null);
                generatorChildProps.ForEach(p => p.DestroyedGenerator());
                OnGeneratorDestroyed();
            }

            if (onReactionFinished != null)
            {
                onReactionFinished();
            }
        }

        public void SetHealth(int health)
        {
            // Sets current and initial health together, so IsFullHealth is true right after.
            initialHelath = this.health = health;
        }

        public override int GetHealthPoints()
        {
            return health;
        }

        public override int GetInitialHealthPoints()
        {
            return initialHelath;
        }

        public override void OnTurnEnd(Action onActionFinished)
        {
            currentTurn++;
            // At the 30th turn end GameFinished(true) fires and 0 is reported; it fires again on
            // each later turn, and the reported count goes negative.
            if (currentTurn >= TURN_COUNT)
            {
                GameFinished?.Invoke(true);
            }

            levelGoalChanged?.Invoke(LevelGoal.ProtectGenerators, TURN_COUNT - currentTurn);

            if (onActionFinished != null)
            {
                onActionFinished();
            }
        }

        public void AddChildProp(GeneratorChildProp childProp)
        {
            generatorChildProps.Add(childProp);
        }

        public void AddGenerator()
        {
            // Unity's overloaded == treats destroyed objects as null, so generators from unloaded
            // scenes are dropped before this one is added.
            _ALL_GENERATORS.RemoveAll(p => p == null);
            _ALL_GENERATORS.Add(this);
        }

        public void OnGeneratorDestroyed()
        {
            // Removed before the count check, so destroying the last remaining generator triggers
            // GameOver.
            _ALL_GENERATORS.Remove(this);
            SoundManager.Play3DEvent(GENERATOR_EXPLOSION, this.transform);
            if (_ALL_GENERATORS.Count == 0)
            {
                GameOver();
            }
            currentNode.TileCharacteristics.disabled = true;
        }

        public void GameOver()
        {
            GameFinished?.Invoke(false);
        }
        #endregion Public methods

        public bool IsDestroyed => health <= 0;

        public void OnLevelStarted(Action<LevelGoal, int> levelGoalChanged)
        {
            this.levelGoalChanged = levelGoalChanged;
            // Reports the full TURN_COUNT as remaining at level start.
            levelGoalChanged?.Invoke(LevelGoal.ProtectGenerators, TURN_COUNT);
        }
    }
}
