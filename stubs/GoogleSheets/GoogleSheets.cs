// Stand-in for SIDGIN Google Sheets: the attributes that map a class to a sheet and fields to columns, and the interface that receives imported rows.
using System;
using System.Collections.Generic;

namespace SIDGIN.GoogleSheets
{
    [AttributeUsage(AttributeTargets.Class)]
    public class GoogleSheetAttribute : Attribute
    {
        public readonly string tableName;

        public GoogleSheetAttribute(string tableName) => this.tableName = tableName;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class GoogleSheetParamAttribute : Attribute
    {
        public readonly string columnName;

        public GoogleSheetParamAttribute(string columnName) => this.columnName = columnName;
    }
}

namespace SIDGIN.Common
{
    public interface ICollectionSet<T>
    {
        void SetCollection(List<T> data);
    }
}
