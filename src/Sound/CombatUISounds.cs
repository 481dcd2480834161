/*
 * Plays the FMOD Studio events for combat music and combat UI feedback through
 * SoundManager.Play2DEvent. Most methods fire an event and drop the returned instance. Only the
 * battle music and the turn cue are kept, so a later call can fade them out before starting a new
 * one. StartTurn also clears the last tile node, so the tile-release sound can play again at the
 * start of each turn.
 */
using FMOD.Studio;
using UnityEngine;
using UnityEngine.Serialization;

namespace VeldeFen.Highwater.Sound
{
    public class CombatUISounds
    {
        /// <summary>
        /// Pool of regular battle tracks, used when StartBattle gets no special event.
        /// </summary>
        private readonly string[] BattleMusic =
        {
            "event:/Combat Music/Battle Music 1",
            "event:/Combat Music/Battle Music 2",
            "event:/Combat Music/Battle Music 3",
            "event:/Combat Music/Battle Music 4",
            "event:/Combat Music/Battle Music 5",
        };

        private const string EndBattleSound = "event:/Combat Music/Jumanji Battle End";
        private const string EnemyTurn = "event:/UI/Combat/Enemy Turn";
        private const string GridOnLarge = "event:/UI/Combat/Grid on Large";
        private const string GridOnSmall = "event:/UI/Combat/Grid on Small";
        private const string PreGridGlowUp = "event:/UI/Combat/Pre Grid Glow Up";

        private const string HealthBarsAppear = "event:/UI/Combat/Health Bars Appear";

        private const string TileSelectPress = "event:/UI/Combat/Tile Select Press";
        private const string TileSelectRelease = "event:/UI/Combat/Tile Select Release";

        private const string TurnActionOptions = "event:/UI/Combat/Turn Action Options";
        private const string TurnActionSelect = "event:/UI/Combat/Turn Action Select";
        private const string MainPopUp = "event:/UI/Combat/Main Pop Up";
        private const string MainPopDown = "event:/UI/Combat/Main Pop Down";
        private const string MiniPopDown = "event:/UI/Combat/Mini Pop Down";
        private const string MiniPopUp = "event:/UI/Combat/Mini Pop Up";
        private const string YourTurn = "event:/UI/Combat/Your Turn";

        private const string SkipTurnClick = "event:/UI/Combat/Skip Turn";
        
        private const string UndoMove = "event:/UI/Undo Movement";

        private EventInstance turnInstance;
        private EventInstance battleInstance;
        
        public void StartBattle(FMODUnity.EventReference specialEvent)
        {
            // Fades out any track left from an earlier battle so it does not keep playing under
            // the new one.
            battleInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            if (specialEvent.IsNull)
            {
                // An unset EventReference means no special track, so one is picked at random. With
                // int bounds Random.Range excludes the upper bound, so the index here runs from 0
                // to 4.
                battleInstance = SoundManager.Play2DEvent(BattleMusic[UnityEngine.Random.Range(0, BattleMusic.Length)]);
                return;
            }

            battleInstance = SoundManager.Play2DEvent(specialEvent);
        }

        public void EndBattle(bool isWin)
        {
            battleInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        public void StartTurn(bool isHuman)
        {
            turnInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            // isHuman picks the player cue or the enemy cue, and the previous cue is faded out
            // first.
            turnInstance = SoundManager.Play2DEvent(isHuman ? YourTurn: EnemyTurn);
            // Clearing lastNode means the first tile release of a new turn makes a sound, even on
            // the same tile that was released last in the previous turn.
            lastNode = null;
        }

        public void OnActionSelect()
        {
            SoundManager.Play2DEvent(TurnActionSelect);
        }

        public void TileTouchDown()
        {
            SoundManager.Play2DEvent(TileSelectPress);
        }
        
        /// <summary>
        /// The tile released most recently, used to keep the release sound quiet when the same tile
        /// is released twice in a row.
        /// </summary>
        private VeldeFen.Highwater.BattleSystem.Grid.Node lastNode;

        public void TileTouchUp(VeldeFen.Highwater.BattleSystem.Grid.Node node)
        {
            // Sounds only for a new tile that is not disabled. lastNode is updated either way, so
            // releasing a disabled tile and then a different one sounds for the second. node must
            // not be null, since its TileCharacteristics is read.
            if (node != lastNode && !node.TileCharacteristics.disabled)
            {
                SoundManager.Play2DEvent(TileSelectRelease);
            }

            lastNode = node;
        }

        public void MiniUp()
        {
            SoundManager.Play2DEvent(MiniPopUp);
        }

        public void MiniDown()
        {
            SoundManager.Play2DEvent(MiniPopDown);
        }

        public void MainDown()
        {
            SoundManager.Play2DEvent(MainPopDown);
        }
        
        public void MainUp()
        {
            SoundManager.Play2DEvent(MainPopUp);
        }

        /// <summary>
        /// Stops only the two kept instances; events fired by the other methods are not tracked
        /// here.
        /// </summary>
        public void StopAllSounds()
        {
            turnInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            battleInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        public void GridFadeIn()
        {
            SoundManager.Play2DEvent(PreGridGlowUp);
        }

        public void SkipTurn()
        {
            SoundManager.Play2DEvent(SkipTurnClick);
        }

        public void UndoMoveClick()
        {
            SoundManager.Play2DEvent(UndoMove);
        }
    }
}
