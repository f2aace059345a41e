/*
 * Shows a row of map-attribute widgets held in a reused pool, and reports through Attributes the
 * ones currently switched on. Init with an array fills one widget per attribute for display. A
 * null array empties the pool, switches off any item still on, and hides the object. Init with
 * only a size fills one selectable widget per value of EMapAttribute.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MapAttributesController : MonoBehaviour
{
    [SerializeField] private GameObject modifierPrefab;

    private List<MapAttributeUI> mapModifiersUI = new List<MapAttributeUI>();

    /// <summary>
    /// Builds a new array on each read, in pool order, holding only items whose IsOn is true. It is
    /// empty when none are on.
    /// </summary>
    public EMapAttribute[] Attributes
    {
        get
        {
            List<EMapAttribute> list = new List<EMapAttribute>();
            
            foreach (MapAttributeUI m in mapModifiersUI)
            {
                if (m.IsOn)
                {
                    list.Add(m.Attribute);
                }
            }

            return list.ToArray();
        }
    }

    public void Init(EMapAttribute[] mapModifiers, int elementSize = 48)
    {
        if (mapModifiers == null)
        {
            HelperTools.NormalizePool(ref mapModifiersUI, modifierPrefab, transform, 0);
            foreach (MapAttributeUI m in mapModifiersUI)
            {
                if (m.IsOn)
                {
                    m.Toggle();
                }
            }
            gameObject.SetActive(false);
            return;
        }
            
        // The pool is resized to the array length before indexing, so mapModifiersUI[i] exists for
        // every i below.
        HelperTools.NormalizePool(ref mapModifiersUI, modifierPrefab, transform, mapModifiers.Length);

        for (int i = 0; i < mapModifiers.Length; i++)
        {
            mapModifiersUI[i].Init(mapModifiers[i], DataManager.Instance.GetMapAttributeSprite(mapModifiers[i]), elementSize);
        }
        
        // An empty, non-null array leaves the pool at zero and hides the controller.
        gameObject.SetActive(mapModifiers.Length > 0);
    }

    public void Init(int elementSize = 48)
    {
        HelperTools.NormalizePool(ref mapModifiersUI, modifierPrefab, transform, Enum.GetValues(typeof(EMapAttribute)).Length);

        // Casting the index to EMapAttribute assumes the enum's values run from 0 with no gaps.
        for (int i = 0; i < Enum.GetValues(typeof(EMapAttribute)).Length; i++)
        {
            mapModifiersUI[i].Init((EMapAttribute)i, DataManager.Instance.GetMapAttributeSprite((EMapAttribute)i), elementSize, OnAttributeSelected, false);
        }
    }

    private void OnAttributeSelected(EMapAttribute attribute, bool isSelected)
    {
        
    }
}
