/*
 * Named disposable base: subclasses must supply Name and may override empty Initialize,
 * InitializeAsync and Dispose.
 */
using System;

namespace SolvaTra.Common
{
    public abstract class ComponentBase : IDisposable
    {
        public abstract string Name { get; }

        public virtual void Initialize()
        {
        }

        public virtual void InitializeAsync()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
