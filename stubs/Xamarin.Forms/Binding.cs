// Part of the Xamarin.Forms stand-in: bindings, their expressions (following INotifyPropertyChanged along the path) and value conversion.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        internal BindingBase() { }
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }

        /// <summary>
        /// Unlike Xamarin.Forms, this stub has no TargetNullValue, so a null source value is passed
        /// on as null (or into the format) instead of being replaced.
        /// </summary>
        internal virtual object GetSourceValue(object value, Type targetPropertyType)
            => this.StringFormat != null ? string.Format(this.StringFormat, value) : value;
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            this.Path = path ?? throw new ArgumentNullException(nameof(path));
            this.Mode = mode;
            this.Converter = converter;
            this.ConverterParameter = converterParameter;
            this.StringFormat = stringFormat;
            this.Source = source;
        }

        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        /// <summary>
        /// Paths are split on dots only, and FindProperty skips indexed properties, so an indexer
        /// part such as Items[0] finds no member here and the binding falls back to the default
        /// value.
        /// </summary>
        internal string[] Parts => string.IsNullOrWhiteSpace(this.Path) || this.Path.Trim() == SelfPath
            ? new string[0]
            : this.Path.Split('.').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();

        internal override object GetSourceValue(object value, Type targetPropertyType)
        {
            if (this.Converter != null)
                value = this.Converter.Convert(value, targetPropertyType, this.ConverterParameter, CultureInfo.CurrentUICulture);
            return base.GetSourceValue(value, targetPropertyType);
        }

        /// <summary>Evaluates this binding's path, converter and format against a plain object (Picker.ItemDisplayBinding).</summary>
        internal object Evaluate(object source)
        {
            object value = this.Source ?? source;
            foreach (var part in this.Parts)
                if (value == null || !BindingExpression.TryGetMember(value, part, out value)) return null;
            return this.GetSourceValue(value, typeof(string));
        }
    }

    /// <summary>One binding applied to one target property.</summary>
    internal sealed class BindingExpression
    {
        readonly BindableObject _target;
        readonly BindableProperty _property;
        readonly BindingBase _binding;
        readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> _listeners = new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
        bool _applying;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding, bool fromStyle)
        {
            this._target = target;
            this._property = property;
            this._binding = binding;
            this.FromStyle = fromStyle;
        }

        public bool FromStyle { get; }
        public BindingMode Mode => this._binding.Mode == BindingMode.Default ? this._property.DefaultBindingMode : this._binding.Mode;
        Binding Binding => this._binding as Binding;

        object Source => this.Binding?.Source
            ?? (this._property == BindableObject.BindingContextProperty ? this._target.InheritedContext : this._target.BindingContext);

        /// <summary>Pushes the source value to the target; contextChanged: only if the source is the BindingContext.</summary>
        public void Apply(bool contextChanged = false)
        {
            if (contextChanged && this.Binding?.Source != null) return;
            this.Unsubscribe();
            var mode = this.Mode;
            if (mode == BindingMode.OneWayToSource) { this.UpdateSource(); return; }
            object value = this.Source;
            bool found = true;
            foreach (var part in this.Binding?.Parts ?? new string[0])
            {
                if (value == null) { found = false; break; }
                if (mode != BindingMode.OneTime) this.Subscribe(value, part);
                if (!TryGetMember(value, part, out value)) { found = false; break; }
            }
            // A path that breaks off gives the property's default value here; this stub has no
            // FallbackValue, which Xamarin.Forms would use first.
            if (!found) value = this._property.GetDefaultValue(this._target);
            else
            {
                value = this._binding.GetSourceValue(value, this._property.ReturnType);
                if (value == BindableProperty.UnsetValue) value = this._property.GetDefaultValue(this._target);
                if (!ValueConversion.TryConvert(ref value, this._property.ReturnType, true))
                {
                    System.Diagnostics.Debug.WriteLine($"Binding: '{value}' can not be converted to type '{this._property.ReturnType}' ({this._property})");
                    return;
                }
            }
            this._applying = true;
            try { this._target.SetValueCore(this._property, value, this.FromStyle ? ValueSource.Style : ValueSource.Binding); }
            finally { this._applying = false; }
        }

        /// <summary>Pushes the target's value back to the source (TwoWay / OneWayToSource).</summary>
        public void UpdateSource()
        {
            var parts = this.Binding?.Parts;
            if (this._applying || parts == null || parts.Length == 0) return;
            object owner = this.Source;
            for (int i = 0; i < parts.Length - 1 && owner != null; i++)
                if (!TryGetMember(owner, parts[i], out owner)) return;
            var prop = owner == null ? null : FindProperty(owner.GetType(), parts[parts.Length - 1]);
            if (prop == null || !prop.CanWrite) return;
            object value = this._target.GetValue(this._property);
            if (this.Binding.Converter != null)
                value = this.Binding.Converter.ConvertBack(value, prop.PropertyType, this.Binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (value == BindableProperty.UnsetValue || !ValueConversion.TryConvert(ref value, prop.PropertyType, true)) return;
            prop.SetValue(owner, value);
        }

        public void Unapply() => this.Unsubscribe();

        void Subscribe(object source, string member)
        {
            if (!(source is INotifyPropertyChanged inpc)) return;
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != member) return;
                var platform = Device.PlatformServices;
                if (platform != null && platform.IsInvokeRequired) platform.BeginInvokeOnMainThread(() => this.Apply());
                else this.Apply();
            };
            inpc.PropertyChanged += handler;
            this._listeners.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(inpc, handler));
        }

        void Unsubscribe()
        {
            foreach (var l in this._listeners) l.Key.PropertyChanged -= l.Value;
            this._listeners.Clear();
        }

        static readonly ConcurrentDictionary<KeyValuePair<Type, string>, PropertyInfo> Properties = new ConcurrentDictionary<KeyValuePair<Type, string>, PropertyInfo>();

        internal static PropertyInfo FindProperty(Type type, string name)
            => Properties.GetOrAdd(new KeyValuePair<Type, string>(type, name), k =>
            {
                for (var t = k.Key; t != null; t = t.BaseType)
                {
                    var p = t.GetProperty(k.Value, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (p != null && p.GetIndexParameters().Length == 0) return p;
                }
                return null;
            });

        internal static bool TryGetMember(object source, string member, out object value)
        {
            var prop = FindProperty(source.GetType(), member);
            value = prop?.CanRead == true ? prop.GetValue(source) : null;
            return prop?.CanRead == true;
        }
    }

    internal static class ValueConversion
    {
        static readonly Type[] DecimalTypes = { typeof(float), typeof(double), typeof(decimal) };

        /// <summary>Brings a value to a property's type: assignable values, implicit operators, IConvertible, enums (strict: no string parsing, as BindableProperty.SetValue).</summary>
        public static bool TryConvert(ref object value, Type type, bool fromBinding = false)
        {
            if (value == null) return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            var valueType = value.GetType();
            if (type.IsAssignableFrom(valueType)) return true;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsAssignableFrom(valueType)) return true;
            var cast = FindImplicit(type, valueType, type) ?? FindImplicit(valueType, valueType, type);
            if (cast != null) { value = cast.Invoke(null, new[] { value }); return true; }
            if (value is IConvertible c && c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.Decimal && FindImplicit(type, typeof(double), type) is MethodInfo fromDouble)
            {
                value = fromDouble.Invoke(null, new[] { Convert.ChangeType(value, typeof(double), CultureInfo.InvariantCulture) });
                return true;
            }
            if (type.IsEnum)
            {
                if (value is string s) { try { value = Enum.Parse(type, s.Trim(), true); return true; } catch (ArgumentException) { return false; } }
                if (value is IConvertible) { value = Enum.ToObject(type, value); return true; }
                return false;
            }
            if (!(value is IConvertible) || !(typeof(IConvertible).IsAssignableFrom(type))) return false;
            if (!fromBinding && value is string && type != typeof(string)) return false;
            if (value is string str && DecimalTypes.Contains(type) && (str.EndsWith(".") || str == "-0")) return false;
            try { value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture); return true; }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { return false; }
        }

        static MethodInfo FindImplicit(Type onType, Type from, Type to)
            => onType.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && to.IsAssignableFrom(m.ReturnType)
                && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
    }
}
