// Values from 0 are the category toggle indices (BuildControllerUI).
public enum EBuildingCategoryType
{
    None = -1
}
