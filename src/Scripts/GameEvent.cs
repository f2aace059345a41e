/*
 * Abstract serializable base for events; it holds only a turn number.
 */
using System;

[Serializable]
public abstract class GameEvent
{
	public int turnNumber;
}
