/*
 * Attributes that tie a field or property to a column index in a split text row and convert that
 * cell to a value.
 */
using System;

namespace Fox.Helpers
{
    [AttributeUsage(
        AttributeTargets.Property |
        AttributeTargets.Field)]
    public class ColumnMappingAttribute : Attribute
    {
        public Type ColumnType { get; set; }
        public int Column { get; set; }
        
        public ColumnMappingAttribute(int column, Type columnType) : this(column)
        {
            ColumnType = columnType;
        }
        
        public ColumnMappingAttribute(int column)
        {
            Column = column;
            ColumnType = typeof(string);
        }

        public virtual object GetValue(string[] columns)
        {
            // Convert.ChangeType throws if the index is outside the row or if the text cannot
            // become ColumnType. With the default string type, the cell comes back unchanged.
            return Convert.ChangeType(columns[Column], ColumnType);
        }
    }
    
    [AttributeUsage(
        AttributeTargets.Property |
        AttributeTargets.Field)]
    public class IntColumnMappingAttribute : ColumnMappingAttribute
    {
        public int DefaultValue { get; }
        
        public IntColumnMappingAttribute(int column, int defaultValue = 0) : base(column, typeof(int))
        {
            DefaultValue = defaultValue;
        }
        
        public override object GetValue(string[] columns)
        {
            // Unparsable text falls back to DefaultValue: "42" gives 42, while "" or "abc" give
            // the default. An index outside the row still throws.
            if (!int.TryParse(columns[Column], out var result))
                return DefaultValue;
            
            return result;
        }
    }
}
