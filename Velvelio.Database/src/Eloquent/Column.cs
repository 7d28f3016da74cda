using System;
using System.Reflection;
using Velvelio.Database.Eloquent;

namespace Velvelio.Database.Eloquent
{
    /// <summary>
    /// The internal representation of a model column.
    /// If the class property is decorated with a column attribute, use the settings specified by the attribute.
    /// Otherwise, just use some sensible defaults.
    /// </summary>
    public class Column
    {
        internal PropertyInfo Property { get; }
        public string ColumnName { get; private set; }
        public int Index { get; private set; }
        public bool ShouldBeStored { get; set; }

        /// <summary>
        /// A null columnName falls back to the property name. A property without a getter is never
        /// stored, whatever store says.
        /// </summary>
        public Column(PropertyInfo property, string columnName, int index, bool store)
        {
            Property = property;
            ColumnName = columnName ?? property.Name;
            Index = index;
            ShouldBeStored = store && Property.CanRead;
        }

        public Type Type
        {
            get { return Property.PropertyType; }
        }

        /// <summary>
        /// A property without a setter is skipped without error.
        /// </summary>
        public void SetValue<TModel>(TModel model, object value)
            where TModel : IModel
        {
            if (Property.CanWrite == false)
            {
                return;
            }

            Property.SetValue(model, value);
        }

        public object GetValue<TModel>(TModel model)
            where TModel : IModel
        {
            return Property.GetValue(model);
        }
    }
}
