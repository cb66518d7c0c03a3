// Stand-in for System.Windows.Interactivity.Behavior<T> (the Blend SDK interactivity library, not served by
// the package registry): the members that 003 calls (AssociatedObject, OnAttached, OnDetaching) over plain WPF.
using System;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// An object of type T that gains behaviour while attached: Attach sets AssociatedObject and calls
    /// OnAttached, Detach calls OnDetaching and clears it.
    /// </summary>
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        public T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached.");
            }
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
            {
                return;
            }
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
