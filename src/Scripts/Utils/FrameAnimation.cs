/*
 * Swaps sprites on a SpriteRenderer or UI Image over time, either looping with a per-instance
 * frame offset or playing once and then clearing the sprite. The PlayLoop and PlaySingle overloads
 * store the target, sprite list and frame rate, compute the cycle length in milliseconds and set
 * one of two mode flags. Update then picks the frame from those fields each tick. StopLoop, also
 * called when the pool deactivates the object, clears both flags and disables the component so
 * that Update stops running.
 */
using UnityEngine;
using UnityEngine.UI;

public class FrameAnimation : MonoBehaviour, ILevelPoolItem
{
	[SerializeField]
	private SpriteRenderer spriteRenderer;

	[SerializeField]
	private bool autoPlayLoop;

	[SerializeField]
	private bool disableRendererAfterLoop;

	[SerializeField]
	private Image image;

	[SerializeField]
	private Sprite[] sprites;

	[SerializeField]
	private float framesPerSecond;

	private bool isPlayingLoop;

	private bool isPlayingSingle;

	private int animationDuration;

	private int offset = 0;

	private float playingTime;

	public SpriteRenderer SpriteRenderer => spriteRenderer;

	private void Awake()
	{
		if (autoPlayLoop)
		{
			PlayLoop();
		}
	}

	public void OnDeactivateLPC()
	{
		StopLoop();
	}

	public void PlayLoop(int offset = 0)
	{
		// Returns early if already looping, so repeated calls keep the current offset and timing.
		if (sprites == null || sprites.Length == 0 || isPlayingLoop)
		{
			return;
		}

		enabled = true;
		if (disableRendererAfterLoop)
		{
			image.enabled = true;
		}

		this.offset = offset;
		isPlayingSingle = false;
		// A single sprite or a zero frame rate shows the first sprite statically, with no
		// per-frame updates.
		if (sprites.Length == 1 || framesPerSecond == 0f)
		{
			isPlayingLoop = false;
			image.sprite = sprites[0];
		}
		else
		{
			if (framesPerSecond > 0f)
			{
				// Cycle length in ms; for example, 4 sprites at 8 fps gives 500.
				animationDuration = (int)((float)sprites.Length / framesPerSecond * 1000f);
			}

			isPlayingLoop = sprites.Length > 1 && framesPerSecond > 0f;
		}
	}

	public void PlayLoop(Image image, Sprite[] sprites, float speed = 0f, int offset = 0)
	{
		if (sprites == null || sprites.Length == 0)
		{
			return;
		}

		enabled = true;
		this.offset = offset;
		this.image = image;
		this.sprites = sprites;
		framesPerSecond = speed;
		isPlayingSingle = false;
		if (sprites.Length == 1 || speed == 0f)
		{
			isPlayingLoop = false;
			image.sprite = sprites[0];
		}
		else
		{
			if (framesPerSecond > 0f)
			{
				animationDuration = (int)((float)sprites.Length / framesPerSecond * 1000f);
			}

			isPlayingLoop = sprites.Length > 1 && speed > 0f;
		}
	}

	public void PlayLoop(Sprite[] sprites, float speed = 0f, int offset = 0)
	{
		PlayLoop(spriteRenderer, sprites, speed, offset);
	}

	public void PlayLoop(SpriteRenderer spriteRenderer, Sprite[] sprites, float speed = 0f, int offset = 0)
	{
		if (sprites == null || sprites.Length == 0)
		{
			return;
		}

		enabled = true;
		this.offset = offset;
		this.spriteRenderer = spriteRenderer;
		this.sprites = sprites;
		framesPerSecond = speed;
		isPlayingSingle = false;
		if (sprites.Length == 1 || speed == 0f)
		{
			isPlayingLoop = false;
			spriteRenderer.sprite = sprites[0];
		}
		else
		{
			if (framesPerSecond > 0f)
			{
				animationDuration = (int)((float)sprites.Length / framesPerSecond * 1000f);
			}

			isPlayingLoop = sprites.Length > 1 && speed > 0f;
		}
	}

	public void StopLoop()
	{
		isPlayingLoop = false;
		isPlayingSingle = false;
		enabled = false;
		if (disableRendererAfterLoop)
		{
			image.enabled = false;
		}
	}

	public void PlaySingle(Sprite[] sprites, float speed)
	{
		PlaySingle(spriteRenderer, sprites, speed);
	}

	public void PlaySingle(SpriteRenderer spriteRenderer, Sprite[] sprites, float speed)
	{
		enabled = true;
		this.spriteRenderer = spriteRenderer;
		this.sprites = sprites;
		framesPerSecond = speed;
		isPlayingLoop = false;
		playingTime = 0f;
		if (framesPerSecond > 0f)
		{
			animationDuration = (int)((float)sprites.Length / framesPerSecond * 1000f);
		}

		// Plays only with more than one sprite and a positive rate; otherwise the renderer's
		// sprite is left unchanged.
		isPlayingSingle = sprites.Length > 1 && framesPerSecond > 0f;
		if (isPlayingSingle)
		{
			spriteRenderer.sprite = sprites[0];
		}
	}

	private void Update()
	{
		if (isPlayingLoop)
		{
			if (spriteRenderer != null && spriteRenderer.enabled)
			{
				// The frame index comes from global time, and the renderer is used when enabled,
				// otherwise the Image. With a 500 ms cycle and 4 sprites, each frame lasts 125 ms;
				// at 1.3 s, 300/125 gives 2, and an offset of 1 gives sprite 3.
				spriteRenderer.sprite = sprites[((int)(Time.time * 1000f % (float)animationDuration / (animationDuration / sprites.Length)) + offset) % sprites.Length];
			}
			else if (image && image.enabled)
			{
				image.sprite = sprites[((int)(Time.time * 1000f % (float)animationDuration / (animationDuration / sprites.Length)) + offset) % sprites.Length];
			}
		}
		else if (isPlayingSingle)
		{
			// Once elapsed time passes the cycle length, the one-shot ends and the sprite is
			// cleared.
			if (playingTime > (float)animationDuration)
			{
				isPlayingSingle = false;
				spriteRenderer.sprite = null;
			}
			else
			{
				// Per-frame ms uses integer division, so late times can index past the end: 500 ms
				// with 3 sprites gives 166, and 499/166 = 3, which is clamped to 2.
				spriteRenderer.sprite = sprites[Mathf.Min(sprites.Length - 1, (int)(playingTime % (float)animationDuration / (animationDuration / sprites.Length)))];
				playingTime += Time.deltaTime * 1000f;
			}
		}
	}

	/// <summary>
	/// Fraction from 0 to 1 through the current cycle, or 0 when nothing is playing.
	/// </summary>
	public float CurrentAnimationNormilizedTime
	{
		get
		{
			if (isPlayingLoop)
			{
				return Time.time * 1000f % (float)animationDuration / (float)animationDuration;
			}

			if (isPlayingSingle)
			{
				return playingTime % (float)animationDuration / (float)animationDuration;
			}

			return 0;
		}
	}
}
