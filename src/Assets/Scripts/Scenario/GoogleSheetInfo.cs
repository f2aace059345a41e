/*
 * Imports balance-table rows into building and trading assets that already exist. For each
 * imported row, the asset with the same id in the matching list receives the value of every field
 * marked with GoogleSheetParamAttribute. Rows whose id matches no asset are skipped, and no assets
 * are ever added or removed. After the trading assets are updated, each of them is revalidated.
 */
using SIDGIN.Common;
using SIDGIN.GoogleSheets;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "Google sheet", menuName = "Integration/Google sheet data")]
[GoogleSheet("BalanceTable")]
public class GoogleSheetInfo : ScriptableObject, ICollectionSet<BuildingInfo>, ICollectionSet<TradingInfo>
{
    public List<BuildingInfo> buildingsInfo;

    public List<TradingInfo> tradingInfo;


    void ICollectionSet<BuildingInfo>.SetCollection(List<BuildingInfo> data)
    {
        SetCollection(buildingsInfo, data);
    }

    void ICollectionSet<TradingInfo>.SetCollection(List<TradingInfo> data)
    {
        SetCollection(tradingInfo, data);
        // OnValidate runs on every trading asset in the list, including ones no imported row
        // matched, so values derived from the sheet fields are recomputed after the copy.
        foreach (var item in tradingInfo)
        {
            item.OnValidate();
        }
    }

    private void SetCollection<T>(List<T> infoFiles, List<T> data) where T : ScriptableObject, IIdentified
    {
        foreach (var importedData in data)
        {
            // Only fields that carry GoogleSheetParamAttribute are copied, so other fields on an
            // asset keep their current values.
            foreach (var field in typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
            {
                var attribute = field.GetCustomAttributes(typeof(GoogleSheetParamAttribute), true).FirstOrDefault();

                if (attribute is GoogleSheetParamAttribute)
                {
                    // Assets are matched by GetId equality. If two assets share an id, Find
                    // returns the first one, and only that one is updated.
                    T buildingInfoFile = infoFiles.Find(x => x.GetId() == importedData.GetId());
                    if (buildingInfoFile == null)
                        continue;
                    var importedValue = field.GetValue(importedData);

                    field.SetValue(buildingInfoFile, importedValue);
                }
            }
        }
    }
}
