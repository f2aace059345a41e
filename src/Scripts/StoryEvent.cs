/*
 * Story event data: ids, sprite, caption text and a callback, plus the inherited turn.
 */
using System;
using UnityEngine;

[Serializable]
public class StoryEvent : GameEvent
{
	public string id;

	public string sceneId;

	public Sprite sprite;

	public string textCaption;

	public UnityEngine.Events.UnityAction callback;
}
