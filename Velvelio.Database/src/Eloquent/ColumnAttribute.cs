/*
 * Attribute for a model property that carries an optional column name, left null by the
 * parameterless constructor, and a Store flag.
 */
using System;
using static System.AttributeTargets;

namespace Velvelio.Database.Eloquent
{
    [AttributeUsage(Property, AllowMultiple = false, Inherited = false)]
    public class ColumnAttribute : Attribute
    {
        public string Name { get; private set; }
        /// <summary>
        /// Defaults to true, so a property is left out of storage only when this is set to false.
        /// </summary>
        public bool Store { get; set; } = true;
        public ColumnAttribute()
        {
        }

        public ColumnAttribute(string columnName)
        {
            Name = columnName;
        }
    }
}
