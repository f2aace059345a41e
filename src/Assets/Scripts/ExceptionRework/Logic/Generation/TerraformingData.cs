/*
 * Serializable holder of a saved random state and three terraform pattern arrays, one per slot,
 * where slot 0 is the main slot and slots 1 and 2 are stashes.
 */
using UnityEngine;

[System.Serializable]
public class TerraformingData : IData
{
    public Random.State terraformationState;

    public TerraformPattern[] mainTerraform;
    public TerraformPattern[] stash1Terraform;
    public TerraformPattern[] stash2Terraform;

    /// <summary>
    /// Slot indexes outside 0 to 2 get a new empty array, while slots 0 to 2 return the field as
    /// stored, which may be null.
    /// </summary>
    public TerraformPattern[] GetTerraform(int slotIndex)
    {
        switch (slotIndex)
        {
            case 0:
                return mainTerraform;
            case 1:
                return stash1Terraform;
            case 2:
                return stash2Terraform;
            default:
                return new TerraformPattern[0];
        }
    }

    public bool HasMainSlot => mainTerraform != null && mainTerraform.Length > 0;

    /// <summary>
    /// Counts only the two stash slots, so the result ranges from 0 to 2; the main slot is reported
    /// by HasMainSlot.
    /// </summary>
    public int NumberOfUsedSlots
    {
        get
        {
            int count = 0;
            if (stash1Terraform != null && stash1Terraform.Length > 0)
            {
                count += 1;
            }
            if (stash2Terraform != null && stash2Terraform.Length > 0)
            {
                count += 1;
            }
            return count;
        }
    }
}
