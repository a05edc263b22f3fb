// Stand-in for Xamarin.Forms (not the real library): OnPlatform / OnIdiom values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    /// <summary>A value that depends on the device (OnPlatform, OnIdiom); the XAML loader unwraps it.</summary>
    public interface IDeviceValue { object Value { get; } }

    [ContentProperty(nameof(Value))]
    public sealed class On
    {
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    [ContentProperty(nameof(Platforms))]
    public class OnPlatform<T> : IDeviceValue
    {
        bool _hasDefault;
        T _default;
        public T Default { get => _default; set { _default = value; _hasDefault = true; } }
        public IList<On> Platforms { get; } = new List<On>();
        object IDeviceValue.Value => (T)this;

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
                if (on.Platform != null && on.Platform.Contains(Device.RuntimePlatform))
                    return on.Value is string s && typeof(T) != typeof(string) ? (T)Xaml.XamlConverters.ConvertFromString(s, typeof(T)) : (T)Xaml.XamlConverters.ConvertTo(on.Value, typeof(T));
            return onPlatform._hasDefault ? onPlatform._default : default(T);
        }
    }

    public class OnIdiom<T> : IDeviceValue
    {
        readonly Dictionary<string, T> _set = new Dictionary<string, T>();
        T Get(string k) => _set.TryGetValue(k, out var v) ? v : default(T);
        public T Phone { get => Get(nameof(Phone)); set => _set[nameof(Phone)] = value; }
        public T Tablet { get => Get(nameof(Tablet)); set => _set[nameof(Tablet)] = value; }
        public T Desktop { get => Get(nameof(Desktop)); set => _set[nameof(Desktop)] = value; }
        public T TV { get => Get(nameof(TV)); set => _set[nameof(TV)] = value; }
        public T Watch { get => Get(nameof(Watch)); set => _set[nameof(Watch)] = value; }
        public T Default { get => Get(nameof(Default)); set => _set[nameof(Default)] = value; }
        object IDeviceValue.Value => (T)this;

        /// <summary>The value for Device.Idiom, else Default.</summary>
        public static implicit operator T(OnIdiom<T> onIdiom)
            => onIdiom._set.TryGetValue(Device.Idiom.ToString(), out var v) ? v : onIdiom.Default;
    }
}
