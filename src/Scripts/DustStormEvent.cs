/*
 * Builds a dust storm that crosses the map in a straight line. The constructor derives its
 * direction, entry point, speed and radius from the save seed and the event index, so the same
 * inputs give the same storm. Initiate marks it active, and each Move call steps it until it
 * leaves the map, when it deactivates and returns to its entry point.
 */
using System;
using UnityEngine;

[Serializable]
public class DustStormEvent : GameEvent
{
	public bool isActive;

	public Location startLocation;

	public Location currentLocation;

	public Vector2 direction;

	public float speed;

	public float radius;

	public Location maxLocation;

	private DustStormEvent()
	{
	}

	public DustStormEvent(int index, int turnNumber, PlayData playData)
	{
		var previousState = UnityEngine.Random.state;
		maxLocation = playData.scenarioData.levelGeneratorData.MaxLocation;
		// Dividing the seed hash by index+1 gives each storm index its own repeatable sequence.
		// The previous global Random state is restored at the end, so other random draws are
		// unaffected.
		UnityEngine.Random.InitState(playData.header.seed.GetStableHashCode() / Mathf.Max(1, index + 1));
		this.turnNumber = turnNumber;
		direction = new Vector2(playData.scenarioData.levelGeneratorData.Width / (float)playData.scenarioData.levelGeneratorData.Height * UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)).normalized;
		var startPosition = new Location(playData.scenarioData.levelGeneratorData.Width / 2, UnityEngine.Random.Range(1, playData.scenarioData.levelGeneratorData.Height));
		// Project from the start point back along the direction to the edge the storm enters from.
		// For example, with a 40x20 map, start (20,10) and direction (0.6,0.8), x = -10*0.6/0.8+20
		// = 12, so the entry is (12,0).
		if (direction.y > 0)
		{
			var y = 0;
			var x = (int)((y - startPosition.y) * direction.x / direction.y + startPosition.x);
			if (x >= 0 & x <= playData.scenarioData.levelGeneratorData.Width)
			{
				currentLocation = new Location(x, y);
			}
		}
		else if (direction.y < 0)
		{
			var y = playData.scenarioData.levelGeneratorData.Height;
			var x = (int)((y - startPosition.y) * direction.x / direction.y + startPosition.x);
			if (x >= 0 & x <= playData.scenarioData.levelGeneratorData.Width)
			{
				currentLocation = new Location(x, y);
			}
		}

		// A side-edge crossing found here replaces the top or bottom result. In the example, y at
		// x=0 is -16, which is out of range, so (12,0) stays.
		if (direction.x > 0)
		{
			var x = 0;
			var y = (int)((x - startPosition.x) * direction.y / direction.x + startPosition.y);
			if (y > 0 & y < playData.scenarioData.levelGeneratorData.Height)
			{
				currentLocation = new Location(x, y);
			}
		}
		else if (direction.x < 0)
		{
			var x = playData.scenarioData.levelGeneratorData.Width;
			var y = (int)((x - startPosition.x) * direction.y / direction.x + startPosition.y);
			if (y > 0 & y < playData.scenarioData.levelGeneratorData.Height)
			{
				currentLocation = new Location(x, y);
			}
		}

		startLocation = currentLocation;
		var dustStormInfo = playData.scenarioData.dustStormInfo;
		// Width and height are averaged, weighted by the direction components, then divided by the
		// expected duration minus one. A 40-wide map with direction (1,0) and duration 5 gives 10
		// per Move.
		speed = (playData.scenarioData.levelGeneratorData.Width * Mathf.Abs(direction.x) + playData.scenarioData.levelGeneratorData.Height * Mathf.Abs(direction.y)) / (Mathf.Abs(direction.x) + Mathf.Abs(direction.y)) / (dustStormInfo.storm_expected_duration - 1);
		this.radius = dustStormInfo.storm_radius;
		UnityEngine.Random.state = previousState;
	}

	public void Initiate()
	{
		isActive = true;
	}

	public void Move()
	{
		// Each step's offset is truncated toward zero.
		currentLocation += new Location((int)(speed * direction.x), (int)(speed * direction.y));
		if (!currentLocation.IsInSquareXY(Location.Zero, maxLocation))
		{
			Finish();
		}
	}

	private void Finish()
	{
		isActive = false;
		// Resetting to startLocation lets a later Initiate replay the same path.
		currentLocation = startLocation;
	}

	public override string ToString()
	{
		return string.Format("Location: {0}, Direction: {1}, Speed: {2}, Radius: {3}", currentLocation, direction, speed, radius);
	}
}
