// Part of the Xamarin.Forms stand-in: resources, styles and setters, data triggers, behaviors, effects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    /// <summary>A setter value naming a resource key, resolved like {DynamicResource}.</summary>
    public class DynamicResource
    {
        public DynamicResource(string key) { this.Key = key; }
        public string Key { get; }
    }
}

namespace Xamarin.Forms
{
    /// <summary>
    /// Has no MergedDictionaries, no Source and no Add(Style) for implicit styles, all of which the
    /// Xamarin.Forms ResourceDictionary has.
    /// </summary>
    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();

        /// <summary>Raised when a value is added, replaced or removed, so dynamic resources below the owner are re-resolved.</summary>
        internal event EventHandler ValuesChanged;

        public object this[string index]
        {
            get
            {
                if (this._inner.TryGetValue(index, out var value)) return value;
                throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            }
            set { this._inner[index] = value; this.ValuesChanged?.Invoke(this, EventArgs.Empty); }
        }

        public ICollection<string> Keys => this._inner.Keys;
        public ICollection<object> Values => this._inner.Values;
        public int Count => this._inner.Count;
        bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;

        public void Add(string key, object value)
        {
            if (this._inner.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            this._inner.Add(key, value);
            this.ValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool ContainsKey(string key) => this._inner.ContainsKey(key);
        public bool TryGetValue(string key, out object value) => this._inner.TryGetValue(key, out value);

        public bool Remove(string key)
        {
            if (!this._inner.Remove(key)) return false;
            this.ValuesChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void Clear() { this._inner.Clear(); this.ValuesChanged?.Invoke(this, EventArgs.Empty); }
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => this._inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => this.Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)this._inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)this._inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => this.Remove(item.Key);
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal void Apply(BindableObject target, bool fromStyle)
        {
            if (this.Property == null) return;
            if (this.Value is DynamicResource dynamic && target is Element element)
                element.SetDynamicResource(this.Property, dynamic.Key, fromStyle);
            else if (this.Value is BindingBase binding)
                target.SetBinding(this.Property, binding, fromStyle);
            else
                target.SetValueCore(this.Property, this.Value, fromStyle ? ValueSource.Style : ValueSource.Keep);
        }
    }

    /// <summary>
    /// Has no Triggers, Behaviors, ApplyToDerivedTypes or Class, which the Xamarin.Forms Style
    /// carries.
    /// </summary>
    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { this.TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType)); }

        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        IEnumerable<Setter> AllSetters => (this.BasedOn?.AllSetters ?? Enumerable.Empty<Setter>()).Concat(this.Setters);

        internal void Apply(BindableObject target)
        {
            foreach (var setter in this.AllSetters) setter.Apply(target, true);
        }

        /// <summary>Takes back the values this style gave (a local value set since is kept).</summary>
        internal void Unapply(BindableObject target)
        {
            foreach (var setter in this.AllSetters)
            {
                var slot = setter.Property == null ? null : target.GetSlot(setter.Property, false);
                if (slot == null || !slot.FromStyle) continue;
                if (slot.Binding != null && slot.Binding.FromStyle) target.RemoveBinding(setter.Property);
                slot.DynamicKey = null;
                target.ClearValueCore(setter.Property);
            }
        }
    }

    public abstract class TriggerBase : BindableObject
    {
        internal TriggerBase(Type targetType) { this.TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType)); }

        public Type TargetType { get; }
        internal abstract void AttachTo(BindableObject bindable);
        internal abstract void DetachFrom(BindableObject bindable);
    }

    /// <summary>Applies its setters while the bound value equals Value (a string Value is compared after conversion to the bound value's type).</summary>
    [ContentProperty("Setters")]
    public sealed class DataTrigger : TriggerBase
    {
        readonly BindableProperty _watched;
        readonly Dictionary<BindableObject, List<KeyValuePair<BindableProperty, object>>> _applied = new Dictionary<BindableObject, List<KeyValuePair<BindableProperty, object>>>();

        public DataTrigger(Type targetType) : base(targetType)
        {
            this._watched = BindableProperty.CreateAttached("DataTriggerValue", typeof(object), typeof(DataTrigger), null,
                propertyChanged: (b, o, n) => this.Evaluate(b));
        }

        /// <summary>
        /// No EnterActions or ExitActions, which the Xamarin.Forms DataTrigger offers.
        /// </summary>
        public BindingBase Binding { get; set; }
        public object Value { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal override void AttachTo(BindableObject bindable)
        {
            if (this.Binding != null) bindable.SetBinding(this._watched, this.Binding);
            this.Evaluate(bindable);
        }

        internal override void DetachFrom(BindableObject bindable)
        {
            bindable.RemoveBinding(this._watched);
            this.Restore(bindable);
        }

        void Evaluate(BindableObject bindable)
        {
            if (!Matches(bindable.GetValue(this._watched), this.Value)) { this.Restore(bindable); return; }
            if (this._applied.ContainsKey(bindable)) return;
            this._applied[bindable] = this.Setters.Where(s => s.Property != null)
                .Select(s => new KeyValuePair<BindableProperty, object>(s.Property, bindable.GetValue(s.Property))).ToList();
            foreach (var setter in this.Setters) setter.Apply(bindable, false);
        }

        /// <summary>
        /// Always writes back the value saved when the trigger applied, even if the property has
        /// been set since. The Xamarin.Forms setter leaves a value that changed after it applied.
        /// </summary>
        void Restore(BindableObject bindable)
        {
            if (!this._applied.TryGetValue(bindable, out var saved)) return;
            this._applied.Remove(bindable);
            foreach (var pair in saved) bindable.SetValueCore(pair.Key, pair.Value, ValueSource.Keep);
        }

        static bool Matches(object bound, object expected)
        {
            if (Equals(bound, expected)) return true;
            if (bound == null || !(expected is string)) return false;
            object converted = expected;
            return ValueConversion.TryConvert(ref converted, bound.GetType(), true) && Equals(bound, converted);
        }
    }

    public abstract class Behavior : BindableObject
    {
        internal Behavior(Type associatedType) { this.AssociatedType = associatedType; }

        protected Type AssociatedType { get; }

        internal void AttachTo(BindableObject bindable)
        {
            if (!this.AssociatedType.IsInstanceOfType(bindable)) throw new InvalidOperationException("bindable not an instance of AssociatedType");
            this.OnAttachedTo(bindable);
        }

        internal void DetachFrom(BindableObject bindable) => this.OnDetachingFrom(bindable);

        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T)) { }

        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); this.OnAttachedTo((T)bindable); }
        protected override void OnDetachingFrom(BindableObject bindable) { this.OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public abstract class Effect
    {
        internal Effect() { }
        public string ResolveId { get; internal set; }
    }

    public class RoutingEffect : Effect
    {
        /// <summary>
        /// Only records the id and resolves no platform effect; Xamarin.Forms looks up the
        /// registered platform effect for this id and routes to it.
        /// </summary>
        protected RoutingEffect(string effectId) { this.ResolveId = effectId; }
    }
}

namespace Xamarin.Forms.StyleSheets
{
    /// <summary>A CSS style sheet; no page loads one (AddPaymentMethod only imports the namespace).</summary>
    public sealed class StyleSheet
    {
    }
}
