/*
 * Keeps this object attached to the lead character's head outside battle, and when a battle starts
 * it detaches, glides to the main camera and then parents itself there. Start subscribes to two
 * static LevelManager events and OnDestroy removes them. Pause transitions are ignored. Outside
 * battle, Update turns the object to face the way the main camera faces. The camera lookup is
 * cached in mainCam and hasMainCam, which the coroutine, Update and the state handler all share.
 */
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Library.Utils;
using System.Collections;
using UnityEngine;

namespace VeldeFen.Highwater.Sound
{
  public class MicController : MonoBehaviour
  {
    LevelManager levelManager;
    Coroutine moveCoroutine;
    Camera mainCam;
    bool hasMainCam;

    void Start()
    {
      levelManager = FindObjectOfType<LevelManager>();
      // Without a LevelManager the component disables itself before subscribing, so the
      // unsubscribes in OnDestroy then remove nothing.
      if (levelManager == null)
      {
        enabled = false;
        return;
      }

      LevelManager.OnGameStateChange += GameStateChanged;
      LevelManager.OnLeaderChanged += OnLeaderChanged;
      GetMainCamIfMissing();
      transform.SetParent(levelManager.LeadCharacter.headRoot, false);
      transform.localPosition = Vector3.zero;
    }

    void OnLeaderChanged(PlayableCharacterController obj)
    {
      transform.SetParent(levelManager.LeadCharacter.headRoot, false);
    }

    void OnDestroy()
    {
      LevelManager.OnGameStateChange -= GameStateChanged;
      LevelManager.OnLeaderChanged -= OnLeaderChanged;
    }

    void GameStateChanged(GameState newGameState)
    {
      // Returns when either the incoming state or the state LevelManager currently reports is
      // GamePaused, so the object stays where it is across a pause.
      if(newGameState == GameState.GamePaused || LevelManager.CurrentGameState == GameState.GamePaused)
      {
        return;
      }
      // Any move still running is stopped first, so two coroutines never drive the position at
      // once.
      if(moveCoroutine != null)
      {
        StopCoroutine(moveCoroutine);
      }
      if(newGameState == GameState.Battle)
      {
        GetMainCamIfMissing();
        if(hasMainCam)
        {
          moveCoroutine = StartCoroutine(MoveToCamera());
        }
      }
      else
      {
        // Reattaches to the head only while LevelManager still reports Battle; other non-battle
        // transitions leave the transform where it is.
        if(LevelManager.CurrentGameState == GameState.Battle)
        {
          transform.SetParent(levelManager.LeadCharacter.headRoot, false);
          transform.localPosition = Vector3.zero;
        }
      }
    }

    IEnumerator MoveToCamera()
    {
      // Keeping the world position on detach makes the glide start from the head rather than jump.
      transform.SetParent(null, true);

      while (!GeometryUtils.AreCloseEnough(transform.position, mainCam.transform.position))
      {
        // Moves 50 units per second of unscaled time, so it still travels when timeScale is 0; at
        // 60 fps each step is about 0.83 units.
        transform.position = Vector3.MoveTowards(transform.position, mainCam.transform.position, 50 * Time.unscaledDeltaTime);
        yield return null;
      }

      transform.SetParent(mainCam.transform, false);

      transform.localPosition = Vector3.zero;
      transform.forward = mainCam.transform.forward;
      moveCoroutine = null;
    }

    void Update()
    {
      // In battle the object is either gliding or parented to the camera, so this per-frame
      // alignment is skipped.
      if (LevelManager.CurrentGameState == GameState.Battle)
      {
        return;
      }

      GetMainCamIfMissing();

      if (!hasMainCam) { return; }

      transform.forward = mainCam.transform.forward;
    }

    void GetMainCamIfMissing()
    {
      // Camera.main is queried only until a camera has been found once.
      if (hasMainCam) { return; }
      mainCam = Camera.main;
      hasMainCam = mainCam != null;
    }
  }
}
