// Stand-in for Xamarin.Forms (not the real library): type and property lookup for the XAML loader.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Xaml
{
    public static class XamlTypes
    {
        /// <summary>Finds the BindableProperty "name" (or "Type.name") for the type, by its static field nameProperty.</summary>
        public static BindableProperty FindBindableProperty(Type type, string name)
        {
            if (name == null) return null;
            var dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                var owner = FindTypeByName(name.Substring(0, dot));
                if (owner != null) type = owner;
                name = name.Substring(dot + 1);
            }
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && f.FieldType == typeof(BindableProperty)) return (BindableProperty)f.GetValue(null);
            }
            return null;
        }

        /// <summary>Finds a type by simple name: Xamarin.Forms first, then any loaded assembly.</summary>
        public static Type FindTypeByName(string name)
        {
            var t = typeof(Element).Assembly.GetType("Xamarin.Forms." + name) ?? Type.GetType(name);
            if (t != null) return t;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic) continue;
                t = a.GetType(name);
                if (t != null) return t;
            }
            return null;
        }
    }
}
