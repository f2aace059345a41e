/*
 * Defines a puzzle asset that assembles a tile from a fixed number of part slots. Each Part holds
 * sprite variants and one Patterns per slot. TryTakeParts checks every slot in turn and takes the
 * sprite of the first Part, in list order, whose slot pattern matches a 3×3 neighbour mask.
 * Patterns keeps its masks as 3×3 arrays and flattens them to a one-dimensional field for Unity
 * serialization.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "SkinPuzzle", menuName = "Data/SkinPuzzle")]
public class SkinPuzzleInfo : SerializedScriptableObject
{
    [MinAttribute(1)]
    [SerializeField]
    private int partsCountPerTile = 4;
    [SerializeField]
    private List<Part> parts = new List<Part>();
    public int PartsCount => partsCountPerTile;
    public IEnumerable<Part> Parts => parts;
    private Part CustomAddPartFunction()
    { 
        // Creates one Patterns per slot, which satisfies TryGetSprite's need for a patterns entry
        // at every slot index.
        return new Part(partsCountPerTile);
    }

    public static bool TryTakeParts(SkinPuzzleInfo info, Location location, bool[,] mask, out UnityEngine.Sprite[] sprites)
    {
        // Slots that no part matches stay null in the result. The method returns true if at least
        // one slot was filled.
        sprites = new UnityEngine.Sprite[info.PartsCount];
        bool hasAnyParts = false;
        for (int partIndex = 0; partIndex < info.PartsCount; partIndex++)
        {
            foreach (var part in info.Parts)
            {
                if (part.TryGetSprite(partIndex, location, mask, out var sprite))
                {
                    sprites[partIndex] = sprite;
                    hasAnyParts = true;
                    break;
                }
            }
        }
        return hasAnyParts;
    }

    public enum EPartState
    {
        /// <summary>
        /// In HasMatch, NONE accepts any neighbour, CLOSE requires the mask cell to be true, and
        /// OPEN requires it to be false.
        /// </summary>
        NONE,
        CLOSE,
        OPEN
    }

    [Serializable]
    public class Patterns : ISerializationCallbackReceiver
    {

        public List<EPartState[,]> NeighborMasks => neighborMasks;

        /// <summary>
        /// The default mask is all NONE, so it matches every neighbour mask.
        /// </summary>
        private List<EPartState[,]> neighborMasks = new List<EPartState[,]>() { new EPartState[3,3] };

        [HideInInspector]
        [SerializeField]
        private EPartState[] _neighborMasks;

        public bool HasMatch(bool[,] mask)
        {
            // hasMatch actually marks a conflicting cell. The method returns true as soon as one
            // mask has no conflict, and returns false if every mask conflicts or the list is
            // empty.
            bool hasMatch = false;
            for (int m = 0; m < neighborMasks.Count; m++)
            {
                hasMatch = false;
                // Rotate mask
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        // Pattern cell [i, 2-j] is compared with mask[j, i]. For example, i=0, j=2
                        // compares pattern [0,0] with mask[2,0].
                        var placeState = neighborMasks[m][i, 2 - j];
                        if ((placeState == EPartState.CLOSE && !mask[j, i]) || (placeState == EPartState.OPEN && mask[j, i]))
                        {
                            hasMatch = true;
                        }
                        if (hasMatch)
                        {
                            break;
                        }
                    }
                    if (hasMatch)
                    {
                        break;
                    }
                }

                if (!hasMatch)
                {
                    return true;
                }
            }
            return false;
        }

        private EPartState DrawElementMethod(Rect rect, EPartState value)
        {
            GUI.BeginGroup(rect, "d");

            GUI.backgroundColor = value == EPartState.OPEN ? new Color32(0,255,200,255) : value == EPartState.CLOSE ? new Color32(255, 77, 0, 255) : new Color32(255, 255, 255, 255);

            if (GUI.Button(new Rect(1, 1, rect.width - 1, rect.height - 1), new string[] { "I", "X", "O" }[(int)value]))
            {
                // Each click cycles the state NONE→CLOSE→OPEN→NONE, labelled I, X and O
                // respectively.
                value = (EPartState)(((int)value + 1) % 3);
            }

            GUI.EndGroup();

            // The background colour is reset so the tint does not carry over to GUI drawn
            // afterwards.
            GUI.backgroundColor = Color.white;

            return value;
        }

        private EPartState[,] CustomAddFunction()
        {
            return new EPartState[3, 3];
        }

        public void OnAfterDeserialize()
        {
            neighborMasks.Clear();
            // Each mask takes 9 consecutive entries in row-major order at index m*9+i*3+j.
            // Leftover entries that do not fill a whole mask are ignored.
            for (int m = 0; m < _neighborMasks.Length / 9; m++)
            {
                neighborMasks.Add(new EPartState[3, 3]);
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        neighborMasks[m][i, j] = _neighborMasks[m * 9 + i * 3 + j];
                    }
                }
            }
        }

        public void OnBeforeSerialize()
        {
            // OnBeforeSerialize writes the same layout that OnAfterDeserialize reads, so the masks
            // survive a round trip.
            _neighborMasks = new EPartState[neighborMasks.Count * 9];
            for (int m = 0; m < neighborMasks.Count; m++)
            {
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        _neighborMasks[m * 9 + i * 3 + j] = neighborMasks[m][i, j];
                    }
                }
            }
        }
    }

    [Serializable]
    public class Part
    {
        public string name;
        public List<Sprite> sprites = new List<Sprite>();
        public List<Patterns> patterns = new List<Patterns>();

        public Part(int count)
        {
            for (int i = 0; i < count; i++)
            {
                patterns.Add(new Patterns());
            }
        }

        public bool TryGetSprite(int partIndex, Location location, bool[,] mask, out Sprite sprite)
        {
            // A part with no sprites never matches. patterns needs an entry for each slot index
            // that is checked.
            if (sprites.Count > 0 && patterns[partIndex].HasMatch(mask))
            {
                if (sprites.Count == 1)
                {
                    sprite = sprites[0];
                    return true;
                }
                else
                {
                    // Offsetting the location by (partIndex*11, partIndex*37, 0) lets different
                    // slots at the same location pick different variants. The index itself comes
                    // from Location.OffsetXY with the sprite count.
                    var loc = location + new Location(partIndex * 11, partIndex * 37, 0);
                    sprite = sprites[loc.OffsetXY(sprites.Count)];
                    return true;
                }
            }
            sprite = null;
            return false;
        }
    }
}
