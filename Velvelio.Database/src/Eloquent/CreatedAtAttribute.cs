/*
 * A ColumnAttribute subtype that differs only by its type; the constructor that takes a name
 * passes it to the base constructor.
 */
using System;

namespace Velvelio.Database.Eloquent
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class CreatedAtAttribute : ColumnAttribute
    {
        public CreatedAtAttribute()
        {
        }

        public CreatedAtAttribute(string name)
            : base(name)
        {
        }
    }
}
