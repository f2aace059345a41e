/*
 * A serializable pair; HelperTools looks items up by value1.
 */
using System;

[Serializable]
public struct Set2<T1, T2>
{
    public T1 value1;
    public T2 value2;

    public Set2(T1 value1, T2 value2)
    {
        this.value1 = value1;
        this.value2 = value2;
    }
}
