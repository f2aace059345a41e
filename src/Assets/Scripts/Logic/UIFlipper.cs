/*
 * Flips a UI card between a front and a back face with two chained LeanTween rotations. The face
 * swap happens while the card is edge-on, so the change is not visible. isRotating blocks clicks
 * and hover tilts until the second half finishes. OnEnable always resets the card to its front
 * face.
 */
using UnityEngine;

public class UIFlipper : MonoBehaviour
{
    [SerializeField] private float rotationTime = 0.2f;
    [SerializeField] private GameObject frontSide;
    [SerializeField] private GameObject backSide;
    [SerializeField] private SoundInfo flipSound;
    [SerializeField] private SoundInfo hoverSound;
    private bool isBackSide;
    private bool isRotating;

    public void OnClick()
    {
        if (isRotating)
        {
            return;
        }

        // Toggled before Flip so that Flip receives the side being turned to.
        isBackSide = !isBackSide;
        if (flipSound != null)
        {
            SoundManager.Play(flipSound);
        }

        Flip(isBackSide);
    }

    private void OnEnable()
    {
        isBackSide = false;
        transform.rotation = Quaternion.identity;
        frontSide.SetActive(true);
        backSide.SetActive(false);
    }

    private void Flip(bool isBackSide)
    {
        isRotating = true;
        // The first half turns the card to 90 degrees on Y, which is edge-on. The faces are
        // swapped when it completes, so the swap cannot be seen.
        LeanTween.rotate(gameObject, new Vector3(0f, 90f, -5f), rotationTime / 2f).setOnComplete(() =>
        {
            frontSide.SetActive(!isBackSide);
            backSide.SetActive(isBackSide);
        });
        // Delayed by half of rotationTime so it starts as the first tween ends. With the default
        // 0.2, each half takes 0.1 seconds. Its completion clears isRotating and unlocks input.
        LeanTween.rotate(gameObject, new Vector3(0f, isBackSide ? 180f : 0f, 0f), rotationTime / 2f)
            .setOnComplete(() => isRotating = false)
            .setDelay(rotationTime / 2f);
    }

    public void OnHover(bool isOn)
    {
        if (isRotating)
        {
            return;
        }

        if (hoverSound != null)
        {
            SoundManager.Play(hoverSound);
        }

        // Hovering tilts the card 15 degrees off its resting angle: 15 on the front, 165 on the
        // back. The tween takes rotationTime/5, which is 0.04 seconds by default.
        var rotation = isOn
            ? new Vector3(0f, isBackSide ? 165 : 15, -1f)
            : new Vector3(0f, isBackSide ? 180f : 0f, 0f);
       LeanTween.rotate(gameObject, rotation, rotationTime / 5f);
    }
}
