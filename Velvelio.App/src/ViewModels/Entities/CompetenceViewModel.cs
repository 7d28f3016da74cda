/*
 * Wraps a competence for display, showing a placeholder name and no icon when no competence is
 * attached.
 */
using System;
using FontAwesome.Sharp;
using Velvelio.App.Models;

namespace Velvelio.App.ViewModels.Entities
{
    public class CompetenceViewModel : EntityViewModel<Competence>
    {
        public DateTime? CreatedAt => Model?.CreatedAt;
        public DateTime? UpdatedAt => Model?.UpdatedAt;

        public string Name => Model?.Name ?? "(Sin competencia)";

        public IconChar? Icon => Model is not null ? IconChar.Cube : null;

        public CompetenceViewModel(Competence model) : base(model) { }
    }
}
