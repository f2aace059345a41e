/*
 * Plays resource feedback. A gain flies icon bundles from a world point to that resource's
 * counter. A loss plays the resource's decay effect with a sound. A coroutine splits the amount
 * into bundles and reports each bundle's count through the callback once its fly-in, and the
 * counter's spring pulse if one is set, has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AnimationsController : MonoBehaviour {
  public const float ANIMATION_DURATION_PER_RESOURCE = 1.0f;
  public const float ANIMATION_DELAY_BETWEEN_RESOURCE = 0.4f;

  [SerializeField] private GameObject resourceIconPrefab;
  [SerializeField] private Transform animationsHolder;
  /// <summary>
  /// These arrays are indexed by (int)EResourceType, so their order must follow the enum. A null
  /// spring entry makes the callback fire right after the fly-in.
  /// </summary>
  [SerializeField] private SpringScaleAnimation[] resourceScaleAnimations;
  [SerializeField] private SpringScaleAnimation turnScaleAnimation;
  [SerializeField] private Transform[] resourceDestinations;
  [SerializeField] private DecayAnimation[] resourceDecayingAnimations;

  private const int TIER2_COIN_SIZE = 5;
  private const int TIER3_COIN_SIZE = 25;
  /// <summary>
  /// Bundle sizes (small, medium, large) for each listed resource. Resources not listed here use 1,
  /// TIER2_COIN_SIZE and TIER3_COIN_SIZE.
  /// </summary>
  private readonly Dictionary<EResourceType, Vector3Int> customCoinsSizes = new Dictionary<EResourceType, Vector3Int>() {
    { EResourceType.Money, new Vector3Int(10, 50, 250) },
  };


  public void LoseResourceAnimation(EResourceType resourceType) {
    resourceDecayingAnimations[(int)resourceType].Init(animationsHolder);
    resourceDecayingAnimations[(int)resourceType].StartAnimation(null);
    SoundPlayer.Instance.PlaySound(EUISoundType.LostResource);
  }

  public void SpawnResourceAnimation(Vector3 fromWorldPosition, EResourceType resourceType, int numberOfResource, UnityAction<int> onAnimationCompleteCallback)  {
    StartCoroutine(SpawnResourcesAnimationCoroutine(fromWorldPosition, resourceType, numberOfResource, onAnimationCompleteCallback));
  }

  private IEnumerator SpawnResourcesAnimationCoroutine(Vector3 fromWorldPosition, EResourceType resourceType, int numberOfCoins, UnityAction<int> onAnimationCompleteCallback) {
    for (var i = 0; i < numberOfCoins; i ++)  {
      /** Spawn coin based on coin type */
      var coinsPerAnimation = 1;
      var coinScale = 1.0f;
      if (customCoinsSizes.ContainsKey(resourceType)) {
        var customCoinSize = customCoinsSizes[resourceType];
        // With huge icons on, this picks the largest size not above the remaining amount, falling
        // back to x. For Money, 60 left gives 50, and 3 left still gives 10, with the reported
        // count clamped to 3 below.
        coinsPerAnimation = Config.displayHugeResourceIcons ? (numberOfCoins - i >= customCoinSize.z ? customCoinSize.z : (numberOfCoins - i >= customCoinSize.y ? customCoinSize.y : customCoinSize.x)) : customCoinSize.x;
        // Maps the bundle size linearly onto 0.8–1.6: Money 50 gives 0.8 + 0.8 × 40/240 ≈ 0.93.
        coinScale = Mathf.Lerp(0.8f, 1.6f, (coinsPerAnimation - customCoinSize.x) / (float)(customCoinSize.z - customCoinSize.x));
      } else {
        coinsPerAnimation = Config.displayHugeResourceIcons ? (numberOfCoins - i >= TIER3_COIN_SIZE ? TIER3_COIN_SIZE : (numberOfCoins - i >= TIER2_COIN_SIZE ? TIER2_COIN_SIZE : 1)) : 1;
        coinScale = Mathf.Lerp(0.8f, 1.6f, (coinsPerAnimation - 1) / (TIER3_COIN_SIZE - 1.0f));
      }

      SpawnResourceAnimation(resourceIconPrefab, fromWorldPosition, coinScale, resourceDestinations[(int)resourceType], resourceScaleAnimations[(int)resourceType], onAnimationCompleteCallback, DataManager.Instance.GetResourceSprite(resourceType), Mathf.Min(coinsPerAnimation, numberOfCoins - i));
      // Together with the loop's own increment, this skips the whole bundle.
      i += coinsPerAnimation - 1;

      // The wait is the bundle's share of the total, so full bundles spread their spawns over
      // ANIMATION_DURATION_PER_RESOURCE seconds.
      yield return new WaitForSeconds(coinsPerAnimation * ANIMATION_DURATION_PER_RESOURCE / numberOfCoins);
    }
  }

  private void SpawnResourceAnimation(GameObject prefab, Vector3 fromWorldPosition, float coinScale, Transform destinationTransform, SpringScaleAnimation springAnimation, UnityAction<int> onAnimationCompleteCallback, Sprite sprite, int numberOfCoins)  {
    var resourceAnimation = Instantiate(prefab, animationsHolder).GetComponent<ResourceAnimation>();
    // Zero scale lets the appearance animation pop the icon in.
    resourceAnimation.transform.localScale = Vector3.zero;
    resourceAnimation.transform.position = GameManager.Instance.WorldToScreen(fromWorldPosition);
    resourceAnimation.Init(destinationTransform, sprite, coinScale);
    // The -0.1 post delay makes ResourceAnimation call back 0.1 s before its 0.5 s move ends.
    resourceAnimation.StartAnimation(() => {
      if (springAnimation) {
        springAnimation?.StartAnimation(() => {
          onAnimationCompleteCallback.Invoke(numberOfCoins);
        });
      } else {
        onAnimationCompleteCallback.Invoke(numberOfCoins);
      }
    }, 0, -0.1f);
  }
}
