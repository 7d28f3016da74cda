namespace Velvelio.Database.Eloquent
{
    /// <summary>
    /// The model surface that relations and eager loading rely on. Relation code reads key values
    /// only through GetAttribute. SetRelation is called first with an empty array and then with
    /// matched results, so each call must replace the earlier value.
    /// </summary>
    public interface IModel
    {
        /// <summary>
        /// Holds the prototype instance (schema & metadata) for this model.
        /// </summary>
        ModelPrototype Prototype { get; }

        /// <summary>
        /// All model post-creation setup should be done here. This function is invoked after the database
        /// read is completed.
        /// </summary>
        void OnRetrievedFromDatabase();

        /// <summary>
        /// Return the current active query factory.
        /// </summary>
        /// <returns></returns>
        QueryFactory GetQueryFactory();

        /// <summary>
        /// Returns the primary key name.
        /// </summary>
        /// <returns></returns>
        string GetKeyName();

        /// <summary>
        /// Returns the attribute value (if exists).
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        object GetAttribute(string name);

        /// <summary>
        /// Set the given relationship on the model.
        /// </summary>
        /// <param name="relationName"></param>
        /// <param name="relatedModels"></param>
        void SetRelation(string relationName, object[] relatedModels);

        /// <summary>
        /// Unset a loaded relationship.
        /// </summary>
        void UnsetRelation(string relationName);
    }
}
