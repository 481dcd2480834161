/*
 * Passes the start and end of a conversation, along with a Transform, on to UnityEvents set up in
 * the Inspector; it also declares an int UnityEvent type that this class does not use.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class DialogInteractionEvents : MonoBehaviour
{
	// conversation started
	[SerializeField]
	public DialogConversationEvent onConversationStarted = new DialogConversationEvent();

	// conversation
	[SerializeField]
	public DialogConversationEvent onConversationEnded = new DialogConversationEvent();

	public void OnConversationStared(Transform transform)
	{
		onConversationStarted?.Invoke(transform);
	}

	public void OnConversationEnded(Transform transform)
	{
		onConversationEnded?.Invoke(transform);
	}
}

[Serializable]
public class DialogOptionSelectedEvent : UnityEvent<int>
{
}

[Serializable]
public class DialogConversationEvent : UnityEvent<Transform>
{
}
