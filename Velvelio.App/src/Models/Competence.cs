/*
 * Maps rows of the Competences table to objects with an id, a name and creation, update and
 * deletion timestamps.
 */
using Velvelio.Database.Eloquent;
using System;

namespace Velvelio.App.Models
{
    /// <summary>
    /// A competence a sale can be filed under.
    /// </summary>
    [Model("Competences")]
    public class Competence : Model<Competence>, IHasName
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public string Name { get; set; } = string.Empty;

        [CreatedAt] public DateTime CreatedAt { get; set; }

        [UpdatedAt] public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// A set value marks the competence as deleted while its row stays in the table.
        /// </summary>
        [DeletedAt] public DateTime? DeletedAt { get; set; }
    }
}
