using UnityEngine;
using UnityEngine.Events;

// The base coming down onto its tile; the tile shows the base when it has landed.
public class LandingAnimation : MonoBehaviour
{
    [SerializeField] private float dropHeight = 320f;
    [SerializeField] private float duration = 2f;

    public void PlayAnimation(Location location, UnityAction onFinished, Vector2 deltaPosition)
    {
        // Starts dropHeight units above the target and eases down. The object destroys itself
        // after onFinished, so each instance plays once.
        Vector3 target = location.ToWorldCoordinates() + (Vector3)deltaPosition;
        transform.position = target + Vector3.up * dropHeight;
        LeanTween.move(gameObject, target, duration).setEaseOutQuad().setOnComplete(() =>
        {
            onFinished?.Invoke();
            Destroy(gameObject);
        });
    }
}
