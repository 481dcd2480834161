/*
 * Runs a prop that, at each turn end, picks a random unit from the human player, or from a
 * non-human player when IsHacked is set. It turns toward that unit and places a mark effect on the
 * unit's node. The effect calls back into OnShooting. When shooting starts, the prop turns toward
 * the unit again, plays its shot animation and flies a book object to the unit's tile before
 * invoking the hit callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using VeldeFen.Library.Utils;

using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class TheLibrarian : TurnProp
    {
        [SerializeField] private int damage;
        [SerializeField] private ParticleSystem shootingParticles;
        [SerializeField] private Animator animator;

        [SerializeField] private List<GameObject> bookObjects;
        [SerializeField] private Transform bookParent;
        [SerializeField] private GameObject bookImage;
        [SerializeField] private GameObject bookParticle;

        /// <summary>
        /// This is set in MarkTarget and read by Rotate, so Rotate needs a unit to have been picked
        /// first.
        /// </summary>
        private Unit unitToMark;

        public List<TBPlayer> Players { get; set; }

        public System.Action ShootingStarted;
        private static readonly WaitForEndOfFrame _WAIT_FOR_UPDATE = new WaitForEndOfFrame();
        

        public override void Initialise(Node node)
        {
            base.Initialise(node);
            // Only the immediate neighbours are marked; null entries at the grid edge are
            // skipped.
            this.currentNode.Neighbours.Where(n => n != null).ToList().ForEach(n => n.GridTile.AddBuff(BuffID.GridInHackerRange));
        }

        public override void OnTurnEnd(System.Action OnActionFinished)
        {
            this.onActionFinished = OnActionFinished;

            // The turn's action completes in MarkTarget through CheckFinish, after its 1.5-second
            // wait.
            StartCoroutine(MarkTarget());
        }

        private IEnumerator MarkTarget()
        {
            animationWaitingSystem.Started();

            List<Unit> playersUnits;
            if (!IsHacked)
                playersUnits = Players.Find(p => p is TBPlayerHuman)?.units ?? new List<Unit>();
            else
                playersUnits = Players.Find(p => { return !(p is TBPlayerHuman); })?.units ?? new List<Unit>();

            if (playersUnits.Count > 0)
            {
                // Unity's integer Random.Range excludes the upper bound, so the index stays
                // between 0 and Count-1.
                int index = Random.Range(0, playersUnits.Count);
                unitToMark = playersUnits[index];
                Debug.Log("unit to mark with laser " + unitToMark.CharacterId);
                yield return Rotate(() =>
                {
                    // With no units, the else branch below calls Finished instead. The mark effect
                    // is applied only after the turn toward the unit is complete.
                    this.animationWaitingSystem.Finished();
                    ApplyEffect(unitToMark, unitToMark.currentNode, new TheLibrarianMarkEffect(damage, OnShooting));
                });
            }
            else
            {
                this.animationWaitingSystem.Finished();
            }
            
            yield return new WaitForSeconds(1.5f);

            CheckFinish();
        }

        /// <summary>
        /// This is passed to TheLibrarianMarkEffect. True starts the turn and delivery and passes
        /// onHitTarget on to Rotate, while false stops the particles.
        /// </summary>
        private void OnShooting(bool isShooting, System.Action onHitTarget)
        {
            if (isShooting)
            {
                ShootingStarted?.Invoke();
                StartCoroutine(Rotate(null, true, 2.5f, onHitTarget));
            }            
            else
            {
                shootingParticles.Stop();
            }
        }

        /// <summary>
        /// Turns the prop by at most speed times fixedDeltaTime radians per frame. At speed 2.5
        /// with a 0.02 fixed step, each frame turns up to 0.05 radians.
        /// </summary>
        private IEnumerator Rotate(System.Action rotationFinished = null, bool shootAfterRotation = false, float speed = 2.5f, System.Action onHitTarget = null)
        {
            var targetDirection = unitToMark.currentNode.GridTile.transform.position - transform.position;
            var prevDirection = targetDirection;
            while (true)
            {
                float singleStep = speed * Time.fixedDeltaTime;
                Vector3 newDirection = Vector3.RotateTowards(transform.forward, targetDirection, singleStep, 0.0f);
                transform.rotation = Quaternion.LookRotation(newDirection);

                // The loop ends once a step leaves the direction unchanged, which happens when the
                // forward vector has reached the target.
                if (prevDirection == newDirection)
                {
                    break;
                }
                prevDirection = newDirection;
                yield return _WAIT_FOR_UPDATE;
            }

            if (shootAfterRotation)
            {
                ItemSoundPool.PlaySound("LibrarianActivated", transform);

                bookParent.gameObject.SetActive(false);
                bookParent.position = shootingParticles.transform.position;
                bookImage.SetActive(true);
                bookParticle.SetActive(false);

                animator.SetTrigger(AnimatorParameters.HIT_ACTION_DEFAULT);

                shootingParticles.Play();

                yield return new WaitForSeconds(1.0f);

                shootingParticles.Stop();
                bookParent.gameObject.SetActive(true);

                // The book moves at 10 units per second toward a point one unit above the tile.
                // The loop checks only horizontal closeness, so the height offset does not keep it
                // running.
                while (!GeometryUtils.AreCloseEnoughHorizontally(unitToMark.currentNode.GridTile.transform.position, bookParent.position))
                {
                    bookParent.position = Vector3.MoveTowards(bookParent.position, unitToMark.currentNode.GridTile.transform.position + Vector3.up, 10 * Time.deltaTime);
                    yield return new WaitForEndOfFrame();
                }

                bookImage.SetActive(false);
                bookParticle.SetActive(true);

                // onHitTarget fires only once the book arrives. For the marking rotation, which
                // does not shoot, rotationFinished runs straight after the turn.
                onHitTarget?.Invoke();
            }
            rotationFinished?.Invoke();
        }

        /// <summary>
        /// This takes effect on the next mark, because damage is passed to each new mark effect
        /// when it is created.
        /// </summary>
        public void SetDamage(int dmg)
        {
            damage = dmg;
        }

        public override bool ShouldActivateOnHumanTurn()
        {
            return true;
        }
    }
}
