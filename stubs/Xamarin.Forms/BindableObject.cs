// Part of the Xamarin.Forms stand-in: bindable properties and objects (values, defaults, callbacks, bindings, inherited BindingContext).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public static readonly object UnsetValue = new object();

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isReadOnly)
        {
            this.PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            this.ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            this.DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !ValueConversion.TryConvert(ref defaultValue, returnType))
                throw new ArgumentException($"Default value did not match return type. Property: {returnType} {declaringType?.Name}.{propertyName} Default value type: {defaultValue.GetType().Name}", nameof(defaultValue));
            this.DefaultValue = defaultValue;
            this.DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            this.ValidateValue = validateValue;
            this.PropertyChanged = propertyChanged;
            this.PropertyChanging = propertyChanging;
            this.CoerceValue = coerceValue;
            this.DefaultValueCreator = defaultValueCreator;
            this.IsReadOnly = isReadOnly;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null,
            BindingPropertyChangingDelegate propertyChanging = null, CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null,
            BindingPropertyChangingDelegate propertyChanging = null, CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null,
            BindingPropertyChangingDelegate propertyChanging = null, CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true));

        internal object GetDefaultValue(BindableObject bindable) => this.DefaultValueCreator != null ? this.DefaultValueCreator(bindable) : this.DefaultValue;

        public override string ToString() => this.DeclaringType?.Name + "." + this.PropertyName;
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property) { this.BindableProperty = property; }
        public BindableProperty BindableProperty { get; }
    }

    /// <summary>Where a value comes from (a local value wins over a style's); Keep: set without changing that (triggers, coercion again).</summary>
    internal enum ValueSource { Local, Binding, Style, Inherited, Keep }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        internal sealed class Slot
        {
            public object Value;
            public bool HasValue, IsSet, FromStyle;
            public BindingExpression Binding;
            public string DynamicKey;
            public bool DynamicFromStyle;
        }

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => { b.ApplyBindings(); b.OnBindingContextChanged(); });

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        internal object InheritedContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => this.GetValue(BindingContextProperty);
            set => this.SetValue(BindingContextProperty, value);
        }

        internal Slot GetSlot(BindableProperty property, bool create)
        {
            if (!this._slots.TryGetValue(property, out var slot) && create)
                this._slots[property] = slot = new Slot();
            return slot;
        }

        internal IEnumerable<KeyValuePair<BindableProperty, Slot>> Slots => this._slots.ToArray();

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            var slot = this.GetSlot(property, false);
            if (slot != null && slot.HasValue) return slot.Value;
            if (property.DefaultValueCreator == null) return property.DefaultValue;
            slot = this.GetSlot(property, true);
            slot.Value = property.DefaultValueCreator(this);
            slot.HasValue = true;
            return slot.Value;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (property.IsReadOnly) throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            this.SetValueCore(property, value, ValueSource.Local);
        }

        public void SetValue(BindablePropertyKey propertyKey, object value)
        {
            if (propertyKey == null) throw new ArgumentNullException(nameof(propertyKey));
            this.SetValueCore(propertyKey.BindableProperty, value, ValueSource.Local);
        }

        internal void SetValueCore(BindableProperty property, object value, ValueSource source, bool raiseOnEqual = false)
        {
            if (!ValueConversion.TryConvert(ref value, property.ReturnType))
                throw new ArgumentException($"Value {value} is an invalid value for {property.PropertyName}", nameof(value));
            var slot = this.GetSlot(property, true);
            if (source == ValueSource.Style && slot.IsSet && !slot.FromStyle) return;
            if (source == ValueSource.Local)
            {
                slot.DynamicKey = null;
                if (slot.Binding != null && (slot.Binding.Mode == BindingMode.OneWay || slot.Binding.Mode == BindingMode.OneTime))
                    this.RemoveBinding(property);
            }
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);
            if (source != ValueSource.Keep)
            {
                slot.IsSet = source != ValueSource.Inherited;
                slot.FromStyle = source == ValueSource.Style;
            }
            var old = this.GetValue(property);
            if (Equals(old, value) && !raiseOnEqual) return;
            // Only the property's own changing callback runs here; Xamarin.Forms also raises the
            // object's PropertyChanging event first, and this stub has no such event.
            property.PropertyChanging?.Invoke(this, old, value);
            slot.Value = value;
            slot.HasValue = true;
            // as in Xamarin.Forms, a two-way binding writes back before the change is announced
            if (source != ValueSource.Binding && slot.Binding != null
                && (slot.Binding.Mode == BindingMode.TwoWay || slot.Binding.Mode == BindingMode.OneWayToSource))
                slot.Binding.UpdateSource();
            this.OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, value);
        }

        /// <summary>Back to the default value (a style taken back).</summary>
        internal void ClearValueCore(BindableProperty property)
        {
            var slot = this.GetSlot(property, false);
            if (slot == null || !slot.HasValue) return;
            var old = slot.Value;
            var value = property.GetDefaultValue(this);
            slot.IsSet = slot.FromStyle = false;
            if (Equals(old, value)) { slot.Value = value; return; }
            property.PropertyChanging?.Invoke(this, old, value);
            slot.Value = value;
            this.OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, value);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding) => this.SetBinding(targetProperty, binding, false);

        internal void SetBinding(BindableProperty targetProperty, BindingBase binding, bool fromStyle)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            var slot = this.GetSlot(targetProperty, true);
            if (fromStyle && slot.IsSet && !slot.FromStyle) return;
            slot.Binding?.Unapply();
            slot.DynamicKey = null;
            slot.Binding = new BindingExpression(this, targetProperty, binding, fromStyle);
            slot.Binding.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            var slot = this.GetSlot(property, false);
            if (slot?.Binding == null) return;
            slot.Binding.Unapply();
            slot.Binding = null;
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            bindable.InheritedContext = value;
            var slot = bindable.GetSlot(BindingContextProperty, false);
            if (slot?.Binding != null) { slot.Binding.Apply(); return; }
            if (slot != null && slot.IsSet) return;
            bindable.SetValueCore(BindingContextProperty, value, ValueSource.Inherited);
        }

        internal void ApplyBindings()
        {
            foreach (var pair in this.Slots)
                if (pair.Value.Binding != null && pair.Key != BindingContextProperty)
                    pair.Value.Binding.Apply(true);
        }

        /// <summary>
        /// Empty here, whereas in Xamarin.Forms the base method raises the BindingContextChanged
        /// event, which this stub does not have.
        /// </summary>
        protected virtual void OnBindingContextChanged() { }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
