// Stand-in for Microsoft.Xaml.Behaviors' attach machinery (IAttachedObject, AttachableCollection, Interaction with its
// Triggers/Behaviors attached collections): items added to an element's collection attach to the element, removed ones detach.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "b")]

namespace Microsoft.Xaml.Behaviors
{
	public interface IAttachedObject
	{
		DependencyObject AssociatedObject { get; }

		void Attach(DependencyObject dependencyObject);

		void Detach();
	}

	/// <summary>Base of behaviors, triggers and actions: remembers the element it is attached to.</summary>
	public abstract class AttachedObjectBase : Animatable, IAttachedObject
	{
		DependencyObject _associatedObject;

		protected DependencyObject AssociatedObjectBase => _associatedObject;

		DependencyObject IAttachedObject.AssociatedObject => _associatedObject;

		public void Attach(DependencyObject dependencyObject)
		{
			if (dependencyObject == _associatedObject)
				return;
			if (_associatedObject != null)
				throw new InvalidOperationException("Already attached to another object.");
			CheckType(dependencyObject);
			_associatedObject = dependencyObject;
			OnAttached();
		}

		public void Detach()
		{
			if (_associatedObject == null)
				return;
			OnDetaching();
			_associatedObject = null;
		}

		protected virtual void CheckType(DependencyObject dependencyObject)
		{
		}

		protected virtual void OnAttached()
		{
		}

		protected virtual void OnDetaching()
		{
		}

		protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
	}

	public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject where T : DependencyObject, IAttachedObject
	{
		readonly List<T> _attached = new List<T>();

		protected AttachableCollection()
		{
			((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
		}

		public DependencyObject AssociatedObject { get; private set; }

		public void Attach(DependencyObject dependencyObject)
		{
			// A different element simply replaces the stored one in this stub, and items already
			// attached stay on the old element; the library throws InvalidOperationException when
			// the collection is already attached to another element.
			if (dependencyObject == AssociatedObject)
				return;
			AssociatedObject = dependencyObject;
			foreach (var item in this)
				AttachItem(item);
		}

		public void Detach()
		{
			foreach (var item in _attached.ToList())
				DetachItem(item);
			AssociatedObject = null;
		}

		void AttachItem(T item)
		{
			// In this stub, an item added twice stays in the list twice but is attached only once;
			// the library throws InvalidOperationException when an item already in the collection
			// is added again.
			if (AssociatedObject == null || _attached.Contains(item))
				return;
			item.Attach(AssociatedObject);
			_attached.Add(item);
		}

		void DetachItem(T item)
		{
			item.Detach();
			_attached.Remove(item);
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// After a Clear (Reset) the old items are no longer listed: detach whatever is attached but gone.
			foreach (var item in _attached.Where(i => !Contains(i)).ToList())
				DetachItem(item);
			foreach (var item in this)
				AttachItem(item);
		}

		protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
	}

	public sealed class BehaviorCollection : AttachableCollection<Behavior>
	{
	}

	public sealed class TriggerCollection : AttachableCollection<TriggerBase>
	{
	}

	public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
	{
	}

	public static class Interaction
	{
		static readonly DependencyProperty TriggersProperty =
			DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

		static readonly DependencyProperty BehaviorsProperty =
			DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

		/// <summary>The element's triggers, made and attached to the element on first use.</summary>
		public static TriggerCollection GetTriggers(DependencyObject obj) => GetCollection<TriggerCollection>(obj, TriggersProperty);

		public static BehaviorCollection GetBehaviors(DependencyObject obj) => GetCollection<BehaviorCollection>(obj, BehaviorsProperty);

		static TCollection GetCollection<TCollection>(DependencyObject obj, DependencyProperty property) where TCollection : Freezable, IAttachedObject, new()
		{
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));
			var collection = (TCollection)obj.GetValue(property);
			if (collection == null)
			{
				collection = new TCollection();
				obj.SetValue(property, collection);
				collection.Attach(obj);
			}
			return collection;
		}
	}
}
