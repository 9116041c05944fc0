// Stand-in for System.Windows.Interactivity (not served here): Behavior<T> and
// Interaction.GetBehaviors, only what this program calls, written from its callers.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// What a behavior collection attaches, whatever element type the behavior serves. It is a
    /// DependencyObject so that behaviors can register dependency properties on themselves.
    /// </summary>
    public abstract class Behavior : DependencyObject
    {
        internal abstract void Attach(DependencyObject dependencyObject);
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        /// <summary>
        /// The element the behavior is attached to; null before it is attached. An element that is
        /// not a T fails the cast when it is added.
        /// </summary>
        protected T AssociatedObject { get; private set; }

        internal override void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        // Hooks for derived behaviors; the base sets up nothing of its own. Nothing here removes a
        // behavior, so OnDetaching is never run.
        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }

    /// <summary>
    /// The behaviors of one element: adding a behavior attaches it to that element.
    /// </summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject _owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(_owner);
        }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction));

        /// <summary>
        /// The element's collection, made on first use, so every call for one element returns the
        /// same collection.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
