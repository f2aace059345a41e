/*
 * Drives shared materials: it toggles grayscale and sets tint and effect amount on all four
 * material arrays, picks a fixed shrink or offset material from a progress value by matching each
 * material's EffectValue, and lends free materials for a set time, queueing requests while a pool
 * is empty. Set-up runs once, from Awake or from the first public getter, guarded by
 * isInitialized. Every frame the fog material's texture is cycled on a timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ShaderController : MonoBehaviour
{
    [SerializeField] private Material[] shrinkMaterials = null;
    [SerializeField] private Material[] offsetMaterials = null;
    [SerializeField] private Material[] freeShrinkMaterials = null;
    [SerializeField] private Material[] freeOffsetMaterials = null;

    [SerializeField] private Material wallShadowMaterial = null;
    public Material WallShadowMaterial => wallShadowMaterial;

    /// <summary>
    /// Working pools copied from the free arrays, so lending and returning materials never changes
    /// the serialized arrays.
    /// </summary>
    private List<Material> availableShrinkMaterials;
    private List<Material> availableOffsetMaterials;

    /// <summary>
    /// Requests made while a pool was empty, served oldest first as materials come back.
    /// </summary>
    private List<UnityAction> delayedShrinkMaterialActions = new List<UnityAction>();
    private List<UnityAction> delayedOffsetMaterialActions = new List<UnityAction>();

    private bool isInitialized = false;

    [Header("Fog")]
    [SerializeField] private Material fogMaterial = null;
    [SerializeField] private Texture[] fogTextures = null;
    [SerializeField] private float fogAnimDeltTime = 1f;
    private int fogLastIndex = 0;
    private float fogLastRefreshTime = 0f;

    private void Awake()
    {
        InitConstruction();
    }

    private void Update()
    {
        RefreshFog();
    }

    /// <summary>
    /// Fills the pools and resets every material to grayscale off, white tint and effect amount 1.
    /// </summary>
    private void InitConstruction()
    {
        if (isInitialized) return;
        isInitialized = true;

        availableShrinkMaterials = new List<Material>(freeShrinkMaterials);
        availableOffsetMaterials = new List<Material>(freeOffsetMaterials);
        SetGrayscale(false);
        OnGrayscaleValueChange(1f, Color.white);
    }

    /// <summary>
    /// Writes the same tint and amount to the fixed and free arrays alike.
    /// </summary>
    public void OnGrayscaleValueChange(float grayscaleValue, Color grayscaleColor)
    {
        foreach (var material in shrinkMaterials)
        {
            material.SetColor("Tint", grayscaleColor);
            material.SetFloat("EffectAmount", grayscaleValue);
        }
        foreach (var material in offsetMaterials)
        {
            material.SetColor("Tint", grayscaleColor);
            material.SetFloat("EffectAmount", grayscaleValue);
        }
        foreach (var material in freeShrinkMaterials)
        {
            material.SetColor("Tint", grayscaleColor);
            material.SetFloat("EffectAmount", grayscaleValue);
        }
        foreach (var material in freeOffsetMaterials)
        {
            material.SetColor("Tint", grayscaleColor);
            material.SetFloat("EffectAmount", grayscaleValue);
        }

    }

    public void SetGrayscale(bool isOn)
    {
        foreach (var material in shrinkMaterials)
        {
            material.SetInt("Grayscale", isOn ? 1 : 0);
        }
        foreach (var material in offsetMaterials)
        {
            material.SetInt("Grayscale", isOn ? 1 : 0);
        }
        foreach (var material in freeShrinkMaterials)
        {
            material.SetInt("Grayscale", isOn ? 1 : 0);
        }
        foreach (var material in freeOffsetMaterials)
        {
            material.SetInt("Grayscale", isOn ? 1 : 0);
        }
    }

    private List<Material> AvailableMaterials(EMaterialType type)
    {
        if (type == EMaterialType.Shrink) return availableShrinkMaterials;
        else return availableOffsetMaterials;
    }

    private List<UnityAction> DelayedMaterialActions(EMaterialType type)
    {
        if (type == EMaterialType.Shrink) return delayedShrinkMaterialActions;
        else return delayedOffsetMaterialActions;
    }

    public enum EMaterialType { Shrink, Offset }

    /// <summary>
    /// Reads EffectValue from each material (0 when missing) and maps toValue onto their range by
    /// lerping from the last value to the first: with values 1, 0.5 and 0, toValue 0.8 gives a
    /// target of 0.8. The array must not be empty, since its first value is read.
    /// </summary>
    private int ClosestEffectValueIndex(float toValue, EMaterialType materialType)
    {
        List<float> effectValues = new List<float>();
        foreach (var material in materialType == EMaterialType.Shrink ? shrinkMaterials : offsetMaterials)
        {
            effectValues.Add(TryGetFloat(material, "EffectValue"));
        }
        var mainClosestValue = effectValues[0];
        toValue = Mathf.Lerp(effectValues[effectValues.Count - 1], mainClosestValue, toValue);
        return HelperTools.FindClosestNumberIndex(effectValues, toValue);
    }

    public float ClosestEffectValue(float toValue, EMaterialType materialType)
    {
        if (materialType == EMaterialType.Shrink) return TryGetFloat(shrinkMaterials[ClosestEffectValueIndex(toValue, materialType)], "EffectValue");
        else return TryGetFloat(offsetMaterials[ClosestEffectValueIndex(toValue, materialType)], "EffectValue");
    }

    private float TryGetFloat(Material material, string field)
    {
        if (!material.HasProperty(field)) return 0f;
        return material.GetFloat(field);
    }

    /// <summary>
    /// Progress is inverted, so progress 0 aims at the first material's EffectValue and progress 1
    /// at the last one's.
    /// </summary>
    public Material GetFixedShrinkMaterial(float progress)
    {
        if (!isInitialized) InitConstruction();

        float effectValue = 1f - progress;
        var index = ClosestEffectValueIndex(effectValue, EMaterialType.Shrink);
        return shrinkMaterials[index];
    }

    public Material GetFixedOffsetMaterial(float progress, out bool isLastIndex)
    {
        if (!isInitialized) InitConstruction();

        float effectValue = 1f - progress;
        var index = ClosestEffectValueIndex(effectValue, EMaterialType.Offset);
        // Set when the chosen material is the final one in the offset array.
        isLastIndex = index == offsetMaterials.Length - 1;
        return offsetMaterials[index];
    }

    /// <summary>
    /// Lends the first pooled material; when the pool is empty, the whole call is stored as a
    /// closure and replayed once a material is released.
    /// </summary>
    public void GetFreeMaterial(EMaterialType materialType, float useTime, UnityAction<Material> onFoundMaterial)
    {
        if (!isInitialized) InitConstruction();

        if (AvailableMaterials(materialType).Count > 0)
        {
            var material = AvailableMaterials(materialType)[0];
            // StartCoroutine runs the coroutine up to its first yield at once, so the material
            // leaves the pool and the callback fires before this call returns, and a second call
            // in the same frame gets a different material.
            StartCoroutine(UseMaterialCoroutine(material, materialType, useTime, onFoundMaterial));
        }
        else
        {
            DelayedMaterialActions(materialType).Add(() => GetFreeMaterial(materialType, useTime, onFoundMaterial));
        }
    }

    private IEnumerator UseMaterialCoroutine(Material material, EMaterialType materialType, float useTime, UnityAction<Material> onFoundMaterial)
    {
        AvailableMaterials(materialType).Remove(material);
        onFoundMaterial(material);

        yield return new WaitForSeconds(useTime);

        OnFreeMaterial(material, materialType);
    }

    /// <summary>
    /// Puts the material back, then replays only the oldest pending request, which re-enters
    /// GetFreeMaterial and takes a pooled material.
    /// </summary>
    private void OnFreeMaterial(Material material, EMaterialType materialType)
    {
        AvailableMaterials(materialType).Add(material);
        if (DelayedMaterialActions(materialType).Count > 0)
        {
            var action = DelayedMaterialActions(materialType)[0];
            DelayedMaterialActions(materialType).RemoveAt(0);
            action();
        }
    }

    private void RefreshFog()
    {
        // Swaps the fog texture once more than fogAnimDeltTime has passed since the last swap,
        // wrapping the index; with three textures it goes 1, 2, 0, because the index starts at 0
        // and is incremented before use.
        if (Time.time - fogLastRefreshTime > fogAnimDeltTime)
        {
            fogLastIndex = (++fogLastIndex) % fogTextures.Length;
            fogMaterial.SetTexture("_FogTex", fogTextures[fogLastIndex]);
            fogLastRefreshTime = Time.time;
        }
    }
}
