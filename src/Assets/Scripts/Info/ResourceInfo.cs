/*
 * Pairs a resource type with an integer amount as a serializable value object.
 */
using UnityEngine;


[System.Serializable]
public class ResourceValue
{
    public EResourceType resourseType;
    public int value;

    public ResourceValue(EResourceType resourseType, int value)
    {
        this.resourseType = resourseType;
        this.value = value;
    }
}
