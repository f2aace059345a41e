/*
 * A serializable triple of public fields, set field by field.
 */
using System;

[Serializable]
public struct Set3<T1, T2, T3>
{
    public T1 value1;
    public T2 value2;
    public T3 value3;
}
