/*
 * Passes the stop of the PlayableDirector on the same object on to a UnityEvent that can be wired
 * up in the Inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;

[RequireComponent(typeof(PlayableDirector))]
public class CinematicEvents : MonoBehaviour
{
    private PlayableDirector director;

    [SerializeField]
    public CinematicEvent onCinematicFinished = new CinematicEvent();

    private void Start()
    {
        director = GetComponent<PlayableDirector>();

        // The handler is attached in Start, so a stop that happens before Start runs is not passed
        // on.
        director.stopped += DirectorStopped;
    }

    private void DirectorStopped(PlayableDirector director)
    {
        onCinematicFinished.Invoke(director);
    }
}

[Serializable]
public class CinematicEvent : UnityEvent<PlayableDirector>
{
}
