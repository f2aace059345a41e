/*
 * One serializable row of terraform pattern cells; it is empty when every cell is None, and
 * RemoveColumn builds a new array without one index.
 */
using System;
using System.Linq;

[Serializable]
public class TerraformPatternRow
{
    public ETerraformType[] columns;

    public bool IsEmpty => columns.All(column => column == ETerraformType.None);

    public TerraformPatternRow(ETerraformType[] columns)
    {
        this.columns = columns;
    }

    public TerraformPatternRow(int width) : this(new ETerraformType[width])
    {
    }

    public void RemoveColumn(int index)
    {
        columns = columns.Where((column, i) => i != index).ToArray();
    }
}
