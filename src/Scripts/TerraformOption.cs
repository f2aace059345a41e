/*
 * Serializable triple of terraforming category, complexity and value. The constructor sets all
 * three, overriding the Any defaults for complexity and value.
 */
using System;

[Serializable]
public class TerraformOption
{
	public ETerraformingCategory terraformingCategory;

	public EComplexity terraformingComplexity = EComplexity.Any;

	public EValue terraformingValue = EValue.Any;

	public TerraformOption(ETerraformingCategory category, EComplexity complexity, EValue value)
	{
		this.terraformingCategory = category;
		this.terraformingComplexity = complexity;
		this.terraformingValue = value;
	}
}
