/*
 * Runs an enemy or ally unit from a decision tree picked by treeType: Initialise builds the tree,
 * and each finished action hands DecideOnNextAction to postAction, which re-runs the tree unless
 * the unit is dead or a hacked robot. ContinueAfterEffect resumes a move or a pending attack once
 * an effect ends, based on turnState. The grid-query delegates are public fields assigned from
 * outside and are not called in this class. Units flagged IsRobot or using the RobotAI tree get
 * their own fall sound and death particle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.AI.Core;
using VeldeFen.Highwater.BattleSystem.AI.DecisionTree;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.Sound;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Random = UnityEngine.Random;
using Thread = System.Threading.Thread;

namespace VeldeFen.Highwater.BattleSystem.Units
{
	public class AIUnit : Unit
	{
		[SerializeField] private DecisionTreeType treeType;
		[SerializeField] private int endTurn;
		[SerializeField] public bool IsRobot;
		[SerializeField] private bool inAir;
		[SerializeField] private bool avoidDifferentLevel;

		/// <summary>
		/// Starts at 0 and rises by one each time OnRestorePoints fires, through the handler added
		/// in Initialise.
		/// </summary>
		public int CurrentTurn { get; private set; } = 0;

		public int EndTurn => endTurn;
		public bool AvoidDifferentLevel => avoidDifferentLevel;
		private ITree aiTree;

		public Func<Node, Tuple<int, int>> getNodeCoordinates;
		public Func<List<IUnit>> getEnemyUnits;
		public Func<IUnit, Node, List<Node>> getPathToTarget;
		public Func<IUnit, Node, List<Node>> getPathToNode;
		public Func<IUnit, Node, List<Node>> getPathToTargetIgnoringObstacles;
		public Func<IUnit, Node, List<Node>> getPathToNodeIgnoringObstacles;
		public Func<IUnit, Node, List<Node>> getNearestPathToAttack;
		public Func<List<Node>, int> getPathCost;
		public Func<List<IActiveObject>> getAttackableProps;
		public Func<Node, GridSearchType, int, List<Node>> getAllMovementReachableNodes;
		public Func<List<Node>> GetAllNodes;

		public override void Initialise()
		{
			base.Initialise();
			// Needs at least one move action and one attack action, or these two lines throw.
			currentMoveAction = moveActions[0];
			SelectLastAttackAction();
			aiTree = DecisionTreeFactory.GetTree(treeType);
			aiTree.Build(this);
			OnRestorePoints += () => { CurrentTurn++; };
		}

		public void SelectLastAttackAction()
		{
			// Picks the highest Damage; the sort is stable, so ties go to the earliest action,
			// e.g. damages [3,5,5] select index 1. First throws on an empty list.
			AttackItemAction last = attackActions.OrderByDescending(A => A.Damage).First();
			SelectAttackAction(attackActions.IndexOf(last));
		}

		public override void OnActionFinished()
		{
			// A hacked unit ends its turn at once: it keeps its node as previousEndNode only if
			// movement was left, then zeroes both point pools and goes idle.
			if (IsHacked)
			{
				UnitInControl.SkipTurn();
				if (movementPoints > 0)
				{
					previousEndNode = currentNode;
				}

				movementPoints = 0;
				actionPoints = 0;
				turnState = UnitTurnState.Idle;
				currentNode.UnitEndTurn();
			}

			// DecideOnNextAction is passed as the continuation, so the tree runs again only when
			// postAction calls it; with no postAction the unit stops deciding.
			postAction?.Invoke(this, DecideOnNextAction);
		}

		public override void ContinueAfterEffect()
		{
			if (turnState == UnitTurnState.Moving)
			{
				if (GetRange() > 0)
				{
					if (currentMoveAction.ShouldMoveToNextNode())
						turnBaseAgent.MoveToNextNode();
				}
			}
			else if (turnState == UnitTurnState.ActionInProgress)
			{
				turnState = UnitTurnState.Idle;
				if (GetActionPoints() > 0)
				{
					// The attack runs on nodeTarget before it is cleared below, with
					// OnActionFinished as its completion callback; action points are zeroed after
					// the call returns.
					executingAttackAction = currentAttack;
					currentAttack.ExecuteAction(this, nodeTarget, OnActionFinished);
					actionPoints = 0;
				}
				else
				{
					OnActionFinished();
				}
			}
			else if (turnState == UnitTurnState.Idle)
			{
				// An idle unit with points left returns early and keeps its target; all other
				// paths fall through and clear nodeTarget.
				if (GetActionPoints() > 0 || GetRange() > 0)
				{
					return;
				}
			}

			nodeTarget = null;
		}

		public void DecideOnNextAction()
		{
			// A hacked robot or a unit at zero health or below skips the tree entirely.
			if ((IsRobot && IsHacked) || GetHealthPoints() <= 0)
				return;

			aiTree.Execute(this);
		}

		public void SetAITree(DecisionTreeType treeType)
		{
			this.treeType = treeType;
		}

		public bool IsSpecificType(DecisionTreeType treeType)
		{
			return this.treeType == treeType;
		}

		public void SetEndTurn(int endTurn)
		{
			this.endTurn = endTurn;
		}

		public bool IsGameOver(out bool result, Action<LevelGoal, int> levelGoalChanged)
		{
			return this.aiTree.IsGameOver(this, out result, levelGoalChanged);
		}

		public void OnLevelStarted(Action<LevelGoal, int> levelGoalChanged)
		{
			this.aiTree.OnLevelStarted(this, levelGoalChanged);
		}

		public bool InAir
		{
			get => inAir;
			set => inAir = value;
		}

		public void GoAwayFromBattle()
		{
			// With a cinematic, removal waits for its stopped event; without one it happens at
			// once.
			if (GoFromTableCinematic != null)
			{
				GoFromTableCinematic.Play();
				GoFromTableCinematic.stopped += OnGoFromTableCinematicFinished;
			}
			else
			{
				OnGoFromTableCinematicFinished(null);
			}
		}

		private void OnGoFromTableCinematicFinished(UnityEngine.Playables.PlayableDirector playableDirector)
		{
			// Marks the unit dead, takes it off its node and deactivates its GameObject.
			IsDead = true;
			ClearActiveObject();
			currentNode = null;
			SetOnDie();
			gameObject.SetActive(false);
		}

		public AttackItemAction GetPriorityAction()
		{
			// Scans from the end, so the last usable action wins; skip actions, actions on
			// cooldown and actions with no attacks left are passed over. If none qualify, index 0
			// is returned even if it is unusable.
			for (int i = attackActions.Count - 1; i >= 0; i--)
			{
				var action = attackActions[i];
				if (action is SkipItemAction || action.IsInCooldown() || action.TotalAttacks == 0)
					continue;
				return action;
			}

			return attackActions[0];
		}

		protected override void PlayInfinitePitSound()
		{
			// Counts as a robot if either the IsRobot flag or the RobotAI tree type is set.
			if (IsRobot || IsSpecificType(DecisionTreeType.RobotAI))
				ItemSoundPool.PlaySound("FallDeathRobot", transform);
			else
			{
				base.PlayInfinitePitSound();
			}
		}

		public override void ShowParticle(int id)
		{
			base.ShowParticle(id);
			if (id == (int)ParticleID.DIE)
			{
				if (IsRobot || IsSpecificType(DecisionTreeType.RobotAI))
				{
					// Flying units get the drone effect unrotated; ground units get the robot
					// effect tilted -90 degrees about x.
					GameObject particle = inAir
						? VisualItemGenerator.Instance.GetParticle("DroneDeath")
						: VisualItemGenerator.Instance.GetParticle("RobotDeath");
					if (particle != null)
					{
						var obj = Instantiate(particle);
						obj.transform.position = HookPosition.position;
						obj.transform.eulerAngles = inAir ? Vector3.zero : Vector3.right * -90;
					}
				}
			}
		}

		public override void SetInCrouch(bool isCrouching)
		{
			// Crouching drops the current attack and sets the animation in the removal callback;
			// standing sets the animation and reselects the highest-damage attack.
			if (isCrouching)
				RemoveCurrentAttackAction(() => { unitAnimationController.SetCrouching(true); });
			else
			{
				unitAnimationController.SetCrouching(false);
				SelectLastAttackAction();

			}
			RefreshHalfCover(null, currentNode);
		}
	}
}
