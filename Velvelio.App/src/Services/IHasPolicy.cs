/*
 * Exposes a policy as a System.Type, so callers receive a type rather than an instance.
 */
using System;
using Velvelio.App.Policies;

namespace Velvelio.App.Services
{
    public interface IHasPolicy
    {
        Type Policy { get; }
    }
}
