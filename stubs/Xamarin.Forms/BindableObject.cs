// Stand-in for Xamarin.Forms (not the real library): BindableObject, BindableProperty, IValueConverter.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public static readonly object UnsetValue = new object();

        internal BindingPropertyChangedDelegate Changed;
        internal BindingPropertyChangingDelegate Changing;
        internal ValidateValueDelegate Validate;
        internal CoerceValueDelegate Coerce;
        internal CreateDefaultValueDelegate DefaultValueCreator;

        /// <summary>
        /// A non-null default of the wrong type is accepted here; Xamarin.Forms throws
        /// ArgumentException when the property is created.
        /// </summary>
        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isReadOnly, bool isAttached)
        {
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null) defaultValue = Activator.CreateInstance(returnType);
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            Validate = validateValue; Changed = propertyChanged; Changing = propertyChanging; Coerce = coerceValue; DefaultValueCreator = defaultValueCreator;
            IsReadOnly = isReadOnly; IsAttached = isAttached;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }
        internal bool IsAttached { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, true);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, false));

        public override string ToString() => (DeclaringType?.Name ?? "?") + "." + PropertyName;
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property) { BindableProperty = property; }
        public BindableProperty BindableProperty { get; }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.OnBindingContextSet());

        readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingExpression> _bindings = new Dictionary<BindableProperty, BindingExpression>();
        bool _contextExplicit;
        internal object InheritedContext;
        internal readonly HashSet<BindableProperty> StyleSet = new HashSet<BindableProperty>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            lock (_values)
            {
                if (_values.TryGetValue(property, out var v)) return v;
                if (property.DefaultValueCreator != null) { v = property.DefaultValueCreator(this); _values[property] = v; return v; }
                return property.DefaultValue;
            }
        }

        public bool IsSet(BindableProperty property) { lock (_values) return _values.ContainsKey(property); }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (property.IsReadOnly) throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            SetValueCore(property, value, false);
        }

        /// <summary>
        /// A null key ends in a NullReferenceException here; Xamarin.Forms throws
        /// ArgumentNullException.
        /// </summary>
        public void SetValue(BindablePropertyKey propertyKey, object value) => SetValueCore(propertyKey.BindableProperty, value, false);

        /// <summary>
        /// There is no read-only check here, so a read-only property can be cleared without its
        /// key; Xamarin.Forms throws InvalidOperationException.
        /// </summary>
        public void ClearValue(BindableProperty property)
        {
            object old;
            lock (_values) { if (!_values.TryGetValue(property, out old)) return; _values.Remove(property); }
            if (property == BindingContextProperty) _contextExplicit = false;
            var now = GetValue(property);
            if (!Equals(old, now)) RaiseChanged(property, old, now);
        }

        public void ClearValue(BindablePropertyKey propertyKey) => ClearValue(propertyKey.BindableProperty);

        /// <summary>Sets a value as a platform would (e.g. user input): keeps OneWay bindings.</summary>
        internal void SetValueFromRenderer(BindableProperty property, object value) => SetValueCore(property, value, false, keepBindings: true);

        internal void SetValueCore(BindableProperty property, object value, bool fromBinding, bool keepBindings = false)
        {
            // A value that can't be converted throws here; Xamarin.Forms logs a warning and leaves
            // the property as it was.
            if (!TypeConversion.TryConvertForProperty(value, property, out var converted))
                throw new ArgumentException($"Value {value} ({value?.GetType().Name}) is an invalid value for {property}", nameof(value));
            value = converted;
            if (property.Coerce != null) value = property.Coerce(this, value);
            if (property.Validate != null && !property.Validate(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));

            BindingExpression be = null;
            if (!fromBinding && property == BindingContextProperty) _contextExplicit = true;
            if (!fromBinding)
            {
                lock (_bindings) _bindings.TryGetValue(property, out be);
                if (be != null && !keepBindings && (be.Mode == BindingMode.OneWay || be.Mode == BindingMode.OneTime) && property != BindingContextProperty)
                { RemoveBinding(property); be = null; }
            }

            object old;
            bool had;
            lock (_values) { had = _values.TryGetValue(property, out old); if (!had) old = GetValue(property); }
            if (had && Equals(old, value)) return;
            if (!had && Equals(old, value)) { lock (_values) _values[property] = value; return; }

            property.Changing?.Invoke(this, old, value);
            OnPropertyChanging(property.PropertyName);
            lock (_values) _values[property] = value;
            if (be != null && (be.Mode == BindingMode.TwoWay || be.Mode == BindingMode.OneWayToSource)) be.PushToSource(value);
            RaiseChanged(property, old, value);
        }

        void RaiseChanged(BindableProperty property, object old, object value)
        {
            property.Changed?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            RemoveBinding(targetProperty);
            var be = new BindingExpression(this, targetProperty, binding);
            lock (_bindings) _bindings[targetProperty] = be;
            be.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            BindingExpression be;
            lock (_bindings) { if (!_bindings.TryGetValue(property, out be)) return; _bindings.Remove(property); }
            be.Detach();
        }

        /// <summary>The binding set on a property, or null.</summary>
        public BindingBase GetBinding(BindableProperty property)
        {
            lock (_bindings) return _bindings.TryGetValue(property, out var be) ? be.Binding : null;
        }

        /// <summary>
        /// Detach is final here, because Apply ignores a detached expression. A later ApplyBindings
        /// or binding-context change therefore does not bring these bindings back, whereas
        /// Xamarin.Forms reapplies unapplied bindings.
        /// </summary>
        public void UnapplyBindings()
        {
            BindingExpression[] all;
            lock (_bindings) all = _bindings.Values.ToArray();
            foreach (var be in all) be.Detach();
        }

        protected void ApplyBindings()
        {
            BindingExpression[] all;
            lock (_bindings) all = _bindings.Values.ToArray();
            foreach (var be in all) if (be.Property != BindingContextProperty) be.Apply();
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            bindable.InheritedContext = value;
            BindingExpression be;
            lock (bindable._bindings) bindable._bindings.TryGetValue(BindingContextProperty, out be);
            if (be != null) { be.Apply(); return; }
            if (bindable._contextExplicit) return;
            bindable.SetValueCore(BindingContextProperty, value, true);
        }

        void OnBindingContextSet()
        {
            ApplyBindings();
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
