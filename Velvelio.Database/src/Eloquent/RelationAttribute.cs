using System;

namespace Velvelio.Database.Eloquent
{
    /// <summary>
    /// Marks a model method that returns a relation. The method is named after the property it
    /// feeds plus "Relation", and eager loads use the property name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RelationAttribute : Attribute
    {
    }
}
