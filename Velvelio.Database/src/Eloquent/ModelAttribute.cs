/*
 * Class-level attribute holding a table name and a connection name; both stay null unless set, and
 * derived classes inherit it.
 */
using System;
using static System.AttributeTargets;

namespace Velvelio.Database.Eloquent
{
    [AttributeUsage(Class, AllowMultiple = false, Inherited = true)]
    public class ModelAttribute : Attribute
    {
        public string Table { get; set; }
        public string Connection { get; set; }

        public ModelAttribute()
        {
        }
        
        public ModelAttribute(string tableName)
        {
            Table = tableName;
        }
    }
}
