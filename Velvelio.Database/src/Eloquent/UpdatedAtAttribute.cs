/*
 * Column attribute subclass with no extra data, allowed once per property and not inherited.
 */
using System;

namespace Velvelio.Database.Eloquent
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class UpdatedAtAttribute : ColumnAttribute
    {
        public UpdatedAtAttribute()
        {
        }

        public UpdatedAtAttribute(string name) : base(name)
        {
        }
    }
}
