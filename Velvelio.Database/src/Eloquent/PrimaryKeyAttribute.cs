/*
 * Column attribute for one property that also carries an AutoIncrement flag, true unless set; the
 * name overload passes to the base.
 */
using System;

namespace Velvelio.Database.Eloquent
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class PrimaryKeyAttribute : ColumnAttribute
    {
        public bool AutoIncrement { get; set; } = true;

        public PrimaryKeyAttribute()
        {
        }

        public PrimaryKeyAttribute(string name) : base(name)
        {
        }
    }
}
