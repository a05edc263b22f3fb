// Stand-in for Xamarin.Forms (not the real library): the runtime XAML loader (no XamlC; reflection over the XAML text).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension { object ProvideValue(IServiceProvider serviceProvider); }
    public interface IMarkupExtension<out T> : IMarkupExtension { new T ProvideValue(IServiceProvider serviceProvider); }
    public interface IProvideValueTarget { object TargetObject { get; } object TargetProperty { get; } }
    public interface IRootObjectProvider { object RootObject { get; } }

    /// <summary>
    /// Builds an element tree from XAML text onto an existing root object (the x:Class instance).
    /// Supports the Xamarin.Forms and x: namespaces, clr-namespace:/using: mappings, attributes with type
    /// conversion, property elements, attached properties, content properties, events wired to the root's
    /// methods, markup extensions (Binding, StaticResource, DynamicResource, x:Static, x:Reference, x:Type,
    /// x:Null, custom IMarkupExtension), x:Name, x:Key, x:Arguments, DataTemplate, Style.
    /// </summary>
    public static class XamlLoader
    {
        public const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";
        public const string X2009 = "http://schemas.microsoft.com/winfx/2009/xaml";
        public const string X2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string MarkupCompat = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        const string Design = "http://xamarin.com/schemas/2014/forms/design";

        static readonly ConcurrentDictionary<string, XDocument> Docs = new ConcurrentDictionary<string, XDocument>();
        static readonly ConcurrentDictionary<Type, string> Registered = new ConcurrentDictionary<Type, string>();

        /// <summary>Registers the XAML for a type (hosts/tests; LoadFromXaml(view, type) finds it).</summary>
        public static void Register(Type type, string xaml) => Registered[type] = xaml;

        /// <summary>The XAML for type: registered text, the generator's __xamlText constant, or an embedded resource named Type.xaml.</summary>
        public static string FindXaml(Type type)
        {
            // Xamarin.Forms finds a type's XAML resource through the assembly's XamlResourceId
            // attributes. This stub never reads them and instead matches manifest resource names
            // by suffix, returning the first whose text contains the type's full name in quotes.
            if (Registered.TryGetValue(type, out var x)) return x;
            var f = type.GetField("__xamlText", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return (string)f.GetValue(null);
            var asm = type.Assembly;
            foreach (var name in asm.GetManifestResourceNames())
            {
                if (!name.EndsWith(type.Name + ".xaml", StringComparison.OrdinalIgnoreCase)) continue;
                using (var s = asm.GetManifestResourceStream(name))
                using (var r = new StreamReader(s))
                {
                    var text = r.ReadToEnd();
                    if (text.Contains("\"" + type.FullName + "\"")) return text;
                }
            }
            throw new XamlParseException($"No XAML found for {type.FullName}");
        }

        public static void Load(object root, string xaml)
        {
            if (root == null) throw new ArgumentNullException(nameof(root));
            XDocument doc;
            try { doc = Docs.GetOrAdd(xaml, s => XDocument.Parse(s, LoadOptions.SetLineInfo)); }
            catch (XmlException xe) { throw new XamlParseException("XAML of " + root.GetType().FullName + " is not well formed: " + xe.Message, xe); }
            var ctx = new Context(root, new Scope(null), new List<object>());
            try
            {
                Populate(root, doc.Root, ctx);
                ctx.Finish();
            }
            catch (XamlParseException pe) when (!pe.Message.StartsWith("XAML of "))
            {
                throw new XamlParseException("XAML of " + root.GetType().FullName + ": " + pe.Message, pe.InnerException ?? pe);
            }
            catch (DeferException de)
            {
                throw new XamlParseException("XAML of " + root.GetType().FullName + ": " + de.Message);
            }
            if (root is Element e)
            {
                if (e.NameScope == null) e.NameScope = ctx.Scope.Names;
                else foreach (var kv in ctx.Scope.Names) e.NameScope[kv.Key] = kv.Value;
                ApplyImplicitStyles(e);
            }
        }

        static void ApplyImplicitStyles(Element e)
        {
            if (e is VisualElement ve) ve.ApplyImplicitStyle();
            foreach (var c in e.LogicalChildren.ToList()) if (c != null) ApplyImplicitStyles(c);
        }

        // ---------------------------------------------------------------------------------------------------------
        sealed class Scope
        {
            public Scope(Scope outer) { Outer = outer; }
            public readonly Scope Outer;
            public readonly Dictionary<string, object> Names = new Dictionary<string, object>();
            public bool TryFind(string name, out object o)
            {
                for (var s = this; s != null; s = s.Outer) if (s.Names.TryGetValue(name, out o)) return true;
                o = null;
                return false;
            }
        }

        sealed class Context
        {
            public Context(object root, Scope scope, List<object> stack) { Root = root; Scope = scope; Stack = stack; }
            public readonly object Root;
            public readonly Scope Scope;
            public readonly List<object> Stack;      // objects being built (outermost first), for resource lookups
            public readonly List<Action> Deferred = new List<Action>();

            public void Finish()
            {
                for (int pass = 0; pass < 3 && Deferred.Count > 0; pass++)
                {
                    var list = Deferred.ToList();
                    Deferred.Clear();
                    foreach (var a in list)
                    {
                        try { a(); }
                        catch (DeferException) when (pass < 2) { Deferred.Add(a); }
                    }
                }
            }

            public bool TryGetResource(string key, out object value)
            {
                for (int i = Stack.Count - 1; i >= 0; i--)
                {
                    var o = Stack[i];
                    if (o is ResourceDictionary rd && rd.TryGetValue(key, out value)) return true;
                    if (o is VisualElement ve && ve.HasResources && ve.Resources.TryGetValue(key, out value)) return true;
                    if (o is Application app && app.HasResources && app.Resources.TryGetValue(key, out value)) return true;
                }
                if (Root is Element e) return e.TryGetResource(key, out value);
                var cur = Application.Current;
                if (cur != null && cur.HasResources && cur.Resources.TryGetValue(key, out value)) return true;
                return SystemResources.TryGet(key, out value);
            }
        }

        sealed class DeferException : Exception { public DeferException(string m) : base(m) { } }

        sealed class ServiceProvider : IServiceProvider, IProvideValueTarget, IRootObjectProvider
        {
            public object TargetObject { get; set; }
            public object TargetProperty { get; set; }
            public object RootObject { get; set; }
            public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
        }

        static XamlParseException Error(XObject at, string message, Exception inner = null)
        {
            var li = at as IXmlLineInfo;
            var where = li != null && li.HasLineInfo() ? $" (line {li.LineNumber}, position {li.LinePosition})" : "";
            return new XamlParseException(message + where, inner);
        }

        // ---------------------------------------------------------------------------------------------------------
        // Types

        static bool IsX(string ns) => ns == X2009 || ns == X2006;
        static bool IsIgnorable(XElement context, string ns)
        {
            if (ns == Design || ns == MarkupCompat) return true;
            for (var e = context; e != null; e = e.Parent)
            {
                var ign = e.Attribute(XName.Get("Ignorable", MarkupCompat));
                if (ign == null) continue;
                foreach (var p in ign.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    if (e.GetNamespaceOfPrefix(p)?.NamespaceName == ns) return true;
            }
            return false;
        }

        static readonly Dictionary<string, Type> XTypes = new Dictionary<string, Type>
        {
            ["String"] = typeof(string), ["Int32"] = typeof(int), ["Int64"] = typeof(long), ["Int16"] = typeof(short), ["Double"] = typeof(double),
            ["Single"] = typeof(float), ["Boolean"] = typeof(bool), ["Decimal"] = typeof(decimal), ["Char"] = typeof(char), ["Byte"] = typeof(byte),
            ["Object"] = typeof(object), ["DateTime"] = typeof(DateTime), ["TimeSpan"] = typeof(TimeSpan), ["Uri"] = typeof(Uri), ["Type"] = typeof(Type),
        };

        static readonly ConcurrentDictionary<string, Type> TypeCache = new ConcurrentDictionary<string, Type>();

        /// <summary>Resolves a XAML type name (namespace URI + local name) to a CLR type, or null.</summary>
        internal static Type ResolveType(string ns, string name, Assembly local)
        {
            var key = ns + "|" + name + "|" + local?.FullName;
            if (TypeCache.TryGetValue(key, out var cached)) return cached;
            var t = ResolveTypeCore(ns, name, local);
            if (t != null) TypeCache[key] = t;
            return t;
        }

        static Type ResolveTypeCore(string ns, string name, Assembly local)
        {
            if (IsX(ns)) return XTypes.TryGetValue(name, out var xt) ? xt : null;
            var forms = typeof(Element).Assembly;
            if (ns == FormsNamespace || string.IsNullOrEmpty(ns))
                return forms.GetType("Xamarin.Forms." + name) ?? forms.GetType("Xamarin.Forms." + name + "`1") ?? forms.GetType("Xamarin.Forms.Xaml." + name);
            // Apart from x: and the Forms namespace, only clr-namespace: and using: URIs resolve
            // here, and any other URI gives null. Xamarin.Forms also maps custom URIs declared
            // through XmlnsDefinition attributes.
            string clrNs = null, asmName = null;
            if (ns.StartsWith("clr-namespace:"))
            {
                foreach (var part in ns.Substring("clr-namespace:".Length).Split(';'))
                {
                    var p = part.Trim();
                    if (p.StartsWith("assembly=")) asmName = p.Substring(9).Trim();
                    else if (clrNs == null) clrNs = p;
                }
            }
            else if (ns.StartsWith("using:")) clrNs = ns.Substring(6).Trim();
            else return null;
            var full = clrNs + "." + name;
            var candidates = new List<Assembly>();
            if (asmName != null)
            {
                var a = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == asmName);
                if (a == null) { try { a = Assembly.Load(new AssemblyName(asmName)); } catch { } }
                if (a != null) candidates.Add(a);
            }
            if (local != null) candidates.Add(local);
            candidates.Add(forms);
            foreach (var a in candidates) { var t = a.GetType(full) ?? a.GetType(full + "`1"); if (t != null) return t; }
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic) continue;
                var t = a.GetType(full);
                if (t != null) return t;
            }
            if (local != null)
                foreach (var r in local.GetReferencedAssemblies())
                {
                    try { var t = Assembly.Load(r).GetType(full); if (t != null) return t; } catch { }
                }
            return null;
        }

        static Type ResolveType(XName name, XElement context, Context ctx, string typeArguments = null)
        {
            var t = ResolveType(name.NamespaceName, name.LocalName, ctx.Root.GetType().Assembly);
            if (t == null) throw Error(context, $"Type {name.LocalName} not found in xmlns {name.NamespaceName}");
            if (t.IsGenericTypeDefinition)
            {
                if (typeArguments == null) throw Error(context, $"Type {name.LocalName} needs x:TypeArguments");
                var args = typeArguments.Split(',').Select(a => ResolveTypeName(a.Trim(), context, ctx)).ToArray();
                t = t.MakeGenericType(args);
            }
            return t;
        }

        /// <summary>Resolves "Label", "local:MyType", "x:String" in the namespaces in scope at context.</summary>
        static Type ResolveTypeName(string qname, XElement context, Context ctx)
        {
            var colon = qname.IndexOf(':');
            var prefix = colon < 0 ? "" : qname.Substring(0, colon);
            var local = colon < 0 ? qname : qname.Substring(colon + 1);
            var ns = prefix.Length == 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(prefix);
            if (ns == null) throw Error(context, $"Undeclared xmlns prefix '{prefix}'");
            return ResolveType(ns + local, context, ctx);
        }

        // ---------------------------------------------------------------------------------------------------------
        // Elements

        static object CreateElement(XElement x, Context ctx)
        {
            var name = x.Name;
            if (IsX(name.NamespaceName))
            {
                switch (name.LocalName)
                {
                    case "Null": return null;
                    case "Type": return ResolveTypeName(Attr(x, "TypeName") ?? x.Value.Trim(), x, ctx);
                    case "Static": return StaticMember(Attr(x, "Member"), x, ctx);
                    case "Reference": return Reference(Attr(x, "Name"), x, ctx);
                    case "Array":
                        {
                            // A missing Type attribute gives an object array in this stub.
                            // Xamarin.Forms's x:Array requires Type and throws without it.
                            var et = TypeAttr(x, "Type", ctx) ?? typeof(object);
                            var items = x.Elements().Select(c => CreateElement(c, ctx)).ToList();
                            var arr = Array.CreateInstance(et, items.Count);
                            for (int i = 0; i < items.Count; i++) arr.SetValue(XamlConverters.ConvertTo(items[i], et), i);
                            return arr;
                        }
                }
                if (XTypes.TryGetValue(name.LocalName, out var prim))
                    return prim == typeof(object) ? new object() : XamlConverters.ConvertFromString(x.Value.Trim(), prim);
                throw Error(x, $"Unknown x:{name.LocalName}");
            }

            var typeArgs = x.Attribute(XName.Get("TypeArguments", X2009))?.Value ?? x.Attribute(XName.Get("TypeArguments", X2006))?.Value;
            var type = ResolveType(name, x, ctx, typeArgs);

            if (typeof(ElementTemplate).IsAssignableFrom(type) && x.Elements().Any(c => !c.Name.LocalName.Contains(".")))
                return MakeTemplate(type, x, ctx);

            // text content for value-like types: <Color x:Key="A">#fff</Color>, <x:Double>
            if (!x.HasElements && !string.IsNullOrWhiteSpace(x.Value) && (type.IsValueType || type == typeof(string) || XamlConverters.GetTypeConverter(type) != null))
                return XamlConverters.ConvertFromString(x.Value.Trim(), type);

            object obj;
            var argsEl = x.Elements().FirstOrDefault(c => IsX(c.Name.NamespaceName) && c.Name.LocalName == "Arguments");
            var factory = XAttr(x, "FactoryMethod");
            if (argsEl != null || factory != null)
            {
                var args = argsEl == null ? new List<object>() : argsEl.Elements().Select(c => CreateElement(c, ctx)).ToList();
                obj = factory != null ? CallFactory(type, factory, args, x) : Construct(type, args, x);
            }
            else
            {
                var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor != null || type.IsValueType)
                {
                    try { obj = Activator.CreateInstance(type, true); }
                    catch (TargetInvocationException e) { throw Error(x, $"Creating {type.FullName} failed: {e.InnerException?.Message}", e.InnerException); }
                }
                else obj = ConstructFromAttributes(type, x, ctx);
            }
            Populate(obj, x, ctx);
            if (obj is Setter setter) FinishSetter(setter, ctx, x);
            return obj;
        }

        static object Construct(Type type, List<object> args, XElement at)
        {
            foreach (var c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public))
            {
                var ps = c.GetParameters();
                if (ps.Length != args.Count) continue;
                var conv = new object[ps.Length];
                bool ok = true;
                for (int i = 0; i < ps.Length && ok; i++)
                {
                    var a = args[i];
                    if (a == null || ps[i].ParameterType.IsInstanceOfType(a)) conv[i] = a;
                    else if (TypeConversion.TryConvert(a, ps[i].ParameterType, out var r)) conv[i] = r;
                    else ok = false;
                }
                if (!ok) continue;
                try { return c.Invoke(conv); }
                catch (TargetInvocationException e) { throw Error(at, $"Creating {type.FullName} failed: {e.InnerException?.Message}", e.InnerException); }
            }
            throw Error(at, $"No constructor of {type.FullName} takes {args.Count} x:Arguments");
        }

        static object CallFactory(Type type, string method, List<object> args, XElement at)
        {
            var m = type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(mm => mm.Name == method && mm.GetParameters().Length == args.Count);
            if (m == null) throw Error(at, $"No factory method {method} on {type.FullName}");
            return m.Invoke(null, m.GetParameters().Select((p, i) => XamlConverters.ConvertTo(args[i], p.ParameterType)).ToArray());
        }

        /// <summary>For types without a parameterless constructor (e.g. Style): match constructor parameters to attributes by name.</summary>
        static object ConstructFromAttributes(Type type, XElement x, Context ctx)
        {
            foreach (var c in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var ps = c.GetParameters();
                var vals = new object[ps.Length];
                bool ok = true;
                for (int i = 0; i < ps.Length && ok; i++)
                {
                    var a = x.Attributes().FirstOrDefault(at => at.Name.NamespaceName == "" && string.Equals(at.Name.LocalName, ps[i].Name, StringComparison.OrdinalIgnoreCase));
                    if (a == null) { ok = false; break; }
                    vals[i] = ps[i].ParameterType == typeof(Type) ? ResolveTypeName(a.Value.Trim(), x, ctx) : XamlConverters.ConvertFromString(a.Value, ps[i].ParameterType);
                }
                if (ok) return c.Invoke(vals);
            }
            throw Error(x, $"{type.FullName} has no parameterless constructor");
        }

        static object MakeTemplate(Type type, XElement x, Context ctx)
        {
            var content = x.Elements().First(c => !c.Name.LocalName.Contains("."));
            var stack = ctx.Stack.ToList();
            var outer = ctx.Scope;
            var root = ctx.Root;
            Func<object> load = () =>
            {
                var c = new Context(root, new Scope(outer), stack.ToList());
                object o;
                try
                {
                    o = CreateElement(content, c);
                    c.Finish();
                }
                catch (DeferException de) { throw Error(content, de.Message); }
                if (o is Element e)
                {
                    if (c.Scope.Names.Count > 0) e.NameScope = c.Scope.Names;
                    ApplyImplicitStyles(e);
                }
                return o;
            };
            var t = (ElementTemplate)Activator.CreateInstance(type, true);
            t.LoadTemplate = load;
            // attributes and property elements of the template itself (rare)
            foreach (var a in x.Attributes()) if (!a.IsNamespaceDeclaration && a.Name.NamespaceName == "") SetAttribute(t, a, x, ctx);
            return t;
        }

        static string Attr(XElement x, string name) => x.Attribute(name)?.Value;
        static string XAttr(XElement x, string name) => x.Attribute(XName.Get(name, X2009))?.Value ?? x.Attribute(XName.Get(name, X2006))?.Value;
        static Type TypeAttr(XElement x, string name, Context ctx)
        {
            var v = Attr(x, name);
            if (v == null) return null;
            v = v.Trim();
            if (v.StartsWith("{")) return (Type)EvaluateMarkup(v, x, ctx, null, null);
            return ResolveTypeName(v, x, ctx);
        }

        // ---------------------------------------------------------------------------------------------------------
        // Populating an object from an element

        static void Populate(object obj, XElement x, Context ctx)
        {
            ctx.Stack.Add(obj);
            try
            {
                foreach (var a in x.Attributes())
                {
                    if (a.IsNamespaceDeclaration) continue;
                    var ns = a.Name.NamespaceName;
                    if (IsX(ns))
                    {
                        if (a.Name.LocalName == "Name") RegisterName(obj, a.Value, ctx);
                        continue; // Class, Key, TypeArguments, FieldModifier, DataType, FactoryMethod...
                    }
                    if (ns.Length > 0 && (IsIgnorable(x, ns) || ns == MarkupCompat)) continue;
                    if (obj is Style && a.Name.LocalName == "TargetType") continue;
                    SetAttribute(obj, a, x, ctx);
                }

                var contentChildren = new List<XElement>();
                foreach (var c in x.Elements())
                {
                    if (IsX(c.Name.NamespaceName) && c.Name.LocalName == "Arguments") continue;
                    if (IsIgnorable(x, c.Name.NamespaceName)) continue;
                    if (c.Name.LocalName.Contains(".")) SetPropertyElement(obj, c, ctx);
                    else contentChildren.Add(c);
                }
                if (contentChildren.Count > 0) SetContent(obj, contentChildren, x, ctx);
                else if (!x.HasElements && !string.IsNullOrWhiteSpace(x.Value) && !(obj is string))
                {
                    var cp = ContentPropertyName(obj.GetType());
                    if (cp != null) AssignProperty(obj, cp, x.Value.Trim(), x, ctx);
                }
            }
            finally { ctx.Stack.RemoveAt(ctx.Stack.Count - 1); }
        }

        static void RegisterName(object obj, string name, Context ctx)
        {
            ctx.Scope.Names[name] = obj;
            if (obj is Element e && e.StyleId == null) e.StyleId = name;
        }

        static string ContentPropertyName(Type t)
        {
            for (; t != null; t = t.BaseType)
            {
                var a = t.GetCustomAttribute<ContentPropertyAttribute>(false);
                if (a != null) return a.Name;
            }
            return null;
        }

        static void SetContent(object obj, List<XElement> children, XElement parent, Context ctx)
        {
            var cp = ContentPropertyName(obj.GetType());
            if (cp != null) { SetPropertyFromElements(obj, cp, children, parent, ctx); return; }
            if (obj is ResourceDictionary rd) { foreach (var c in children) AddResource(rd, c, ctx); return; }
            if (TryAddToCollection(obj, children, ctx)) return;
            throw Error(parent, $"{obj.GetType().Name} has no content property");
        }

        static void AddResource(ResourceDictionary rd, XElement c, Context ctx)
        {
            var key = XAttr(c, "Key");
            ctx.Stack.Add(rd);
            object value;
            try { value = CreateElement(c, ctx); }
            finally { ctx.Stack.RemoveAt(ctx.Stack.Count - 1); }
            if (key != null) rd[key] = value;
            else if (value is Style s) rd.Add(s);
            else if (value is ResourceDictionary m) rd.MergedDictionaries.Add(m);
            else throw Error(c, "Resources in a ResourceDictionary need an x:Key");
        }

        static bool TryAddToCollection(object collection, List<XElement> children, Context ctx)
        {
            if (collection is ResourceDictionary rd) { foreach (var c in children) AddResource(rd, c, ctx); return true; }
            var add = FindAdd(collection.GetType());
            if (add == null) return false;
            var et = add.GetParameters()[0].ParameterType;
            foreach (var c in children)
            {
                var v = CreateElement(c, ctx);
                add.Invoke(collection, new[] { XamlConverters.ConvertTo(v, et) });
            }
            return true;
        }

        static MethodInfo FindAdd(Type t)
        {
            if (t == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(t)) return null;
            var iface = t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
            if (iface != null) return iface.GetMethod("Add");
            if (typeof(IList).IsAssignableFrom(t)) return typeof(IList).GetMethod("Add");
            return t.GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1);
        }

        static void SetPropertyElement(object obj, XElement c, Context ctx)
        {
            var ln = c.Name.LocalName;
            var dot = ln.LastIndexOf('.');
            var ownerName = ln.Substring(0, dot);
            var prop = ln.Substring(dot + 1);
            var ownerType = ResolveType(XName.Get(ownerName, c.Name.NamespaceName), c, ctx);
            var children = c.Elements().ToList();
            if (!ownerType.IsInstanceOfType(obj) && ownerType.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static) != null)
            {
                // attached property as element: <Grid.Row>1</Grid.Row>
                var value = children.Count == 0 ? (object)c.Value.Trim() : CreateElement(children[0], ctx);
                SetAttached(obj, ownerType, prop, value, c, ctx);
                return;
            }
            if (children.Count == 0)
            {
                if (!string.IsNullOrWhiteSpace(c.Value)) AssignProperty(obj, prop, c.Value.Trim(), c, ctx);
                return;
            }
            SetPropertyFromElements(obj, prop, children, c, ctx);
        }

        static void SetPropertyFromElements(object obj, string prop, List<XElement> children, XElement at, Context ctx)
        {
            var pi = FindProperty(obj.GetType(), prop);
            var bp = obj is BindableObject ? XamlTypes.FindBindableProperty(obj.GetType(), prop) : null;
            var ptype = pi?.PropertyType ?? bp?.ReturnType;
            if (ptype == null) throw Error(at, $"No property {prop} on {obj.GetType().Name}");

            var existing = pi != null && pi.CanRead && pi.GetIndexParameters().Length == 0 ? pi.GetValue(obj) : bp != null ? ((BindableObject)obj).GetValue(bp) : null;
            bool writable = (pi != null && pi.CanWrite && pi.GetSetMethod(true) != null) || (bp != null && !bp.IsReadOnly);
            bool collection = ptype != typeof(string) && ptype != typeof(object) && (FindAdd(ptype) != null || ptype == typeof(ResourceDictionary));

            if (children.Count == 1)
            {
                var v = CreateElement(children[0], ctx);
                if (writable && (!collection || v == null || ptype.IsInstanceOfType(v) || existing == null)) { AssignValue(obj, pi, bp, v, at, ctx); return; }
                if (collection && existing != null) { TryAddItems(existing, new[] { (v, children[0]) }, ctx, at); return; }
                throw Error(at, $"Property {prop} of {obj.GetType().Name} is read-only");
            }
            if (!collection) { AssignValue(obj, pi, bp, CreateElement(children[children.Count - 1], ctx), at, ctx); return; }
            if (existing == null)
            {
                if (!writable) throw Error(at, $"Property {prop} is null and read-only");
                existing = Activator.CreateInstance(ptype);
                AssignValue(obj, pi, bp, existing, at, ctx);
            }
            if (existing is ResourceDictionary rd) { foreach (var c in children) AddResource(rd, c, ctx); return; }
            TryAddItems(existing, children.Select(c => (CreateElement(c, ctx), c)).ToArray(), ctx, at);
        }

        static void TryAddItems(object collection, (object value, XElement el)[] items, Context ctx, XElement at)
        {
            if (collection is ResourceDictionary rd)
            {
                foreach (var (v, el) in items)
                {
                    var key = XAttr(el, "Key");
                    if (key != null) rd[key] = v; else if (v is Style s) rd.Add(s); else throw Error(el, "x:Key missing");
                }
                return;
            }
            var add = FindAdd(collection.GetType()) ?? throw Error(at, $"{collection.GetType().Name} is not a collection");
            var et = add.GetParameters()[0].ParameterType;
            foreach (var (v, _) in items) add.Invoke(collection, new[] { XamlConverters.ConvertTo(v, et) });
        }

        static PropertyInfo FindProperty(Type t, string name)
        {
            for (var x = t; x != null; x = x.BaseType)
            {
                var p = x.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0 && (p.GetGetMethod() != null || p.GetSetMethod() != null)) return p;
            }
            return null;
        }

        static EventInfo FindEvent(Type t, string name)
        {
            for (var x = t; x != null; x = x.BaseType)
            {
                var e = x.GetEvent(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (e != null) return e;
            }
            return null;
        }

        // ---------------------------------------------------------------------------------------------------------
        // Attributes

        static void SetAttribute(object obj, XAttribute a, XElement x, Context ctx)
        {
            var name = a.Name.LocalName;
            var value = a.Value;
            var dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                var ownerNs = a.Name.NamespaceName.Length > 0 ? a.Name.NamespaceName : x.GetDefaultNamespace().NamespaceName;
                var ownerType = ResolveType(XName.Get(name.Substring(0, dot), ownerNs), x, ctx);
                var prop = name.Substring(dot + 1);
                if (ownerType.IsInstanceOfType(obj) && FindProperty(obj.GetType(), prop) != null) { AssignProperty(obj, prop, value, x, ctx); return; }
                RunOrDefer(ctx, () => SetAttached(obj, ownerType, prop, IsMarkup(value) ? EvaluateMarkup(value, x, ctx, obj, null) : value, x, ctx));
                return;
            }
            var ev = FindEvent(obj.GetType(), name);
            if (ev != null) { WireEvent(obj, ev, value, x, ctx); return; }
            AssignProperty(obj, name, value, x, ctx);
        }

        static void RunOrDefer(Context ctx, Action a)
        {
            try { a(); }
            catch (DeferException) { ctx.Deferred.Add(a); }
        }

        static void WireEvent(object obj, EventInfo ev, string handlerName, XElement x, Context ctx)
        {
            var root = ctx.Root;
            Delegate handler = null;
            for (var t = root.GetType(); t != null && handler == null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != handlerName) continue;
                    handler = m.IsStatic ? Delegate.CreateDelegate(ev.EventHandlerType, m, false) : Delegate.CreateDelegate(ev.EventHandlerType, root, m, false);
                    if (handler != null) break;
                }
            if (handler == null) throw Error(x, $"No method {handlerName} with the signature of {ev.Name} ({ev.EventHandlerType.Name}) on {root.GetType().FullName}");
            ev.AddEventHandler(obj, handler);
        }

        static bool IsMarkup(string v) => v != null && v.StartsWith("{") && !v.StartsWith("{}") && !(v.Length > 1 && char.IsDigit(v[1]));

        static void AssignProperty(object obj, string prop, string text, XElement x, Context ctx)
        {
            var pi = FindProperty(obj.GetType(), prop);
            var bp = obj is BindableObject ? XamlTypes.FindBindableProperty(obj.GetType(), prop) : null;
            if (pi == null && bp == null) throw Error(x, $"No property, bindable property, or event named {prop} on {obj.GetType().FullName}");
            if (IsMarkup(text))
            {
                RunOrDefer(ctx, () => AssignValue(obj, pi, bp, EvaluateMarkup(text, x, ctx, obj, (object)bp ?? pi), x, ctx));
                return;
            }
            if (text.StartsWith("{}")) text = text.Substring(2);
            var type = pi?.PropertyType ?? bp.ReturnType;
            object value;
            if (obj is Setter && prop == nameof(Setter.Property)) { ((Setter)obj).PropertyName = text.Trim(); return; }
            if (type == typeof(Type)) value = ResolveTypeName(text.Trim(), x, ctx);
            else if (type == typeof(BindableProperty)) value = XamlTypes.FindBindableProperty(StyleTargetType(ctx) ?? typeof(VisualElement), text.Trim());
            else if (type == typeof(IList<string>) || type == typeof(List<string>)) value = text.Split(',').Select(s => s.Trim()).ToList();
            else
            {
                try { value = XamlConverters.ConvertFromString(text, type, (MemberInfo)pi ?? FindProperty(bp.DeclaringType, prop)); }
                catch (Exception e) when (!(e is XamlParseException)) { throw Error(x, $"Cannot convert \"{text}\" for {obj.GetType().Name}.{prop} ({type.Name}): {e.Message}", e); }
            }
            AssignValue(obj, pi, bp, value, x, ctx);
        }

        static Type StyleTargetType(Context ctx)
        {
            for (int i = ctx.Stack.Count - 1; i >= 0; i--) if (ctx.Stack[i] is Style s) return s.TargetType;
            return null;
        }

        static void FinishSetter(Setter s, Context ctx, XElement x)
        {
            var target = StyleTargetType(ctx) ?? typeof(VisualElement);
            if (s.Property == null && s.PropertyName != null)
            {
                s.Property = XamlTypes.FindBindableProperty(target, s.PropertyName);
                if (s.Property == null) throw Error(x, $"No bindable property {s.PropertyName} on {target.Name}");
            }
            if (s.Property != null && s.Value is string text && s.Property.ReturnType != typeof(string) && s.Property.ReturnType != typeof(object))
                s.Value = XamlConverters.ConvertFromString(text, s.Property.ReturnType, FindProperty(target, s.Property.PropertyName) ?? FindProperty(s.Property.DeclaringType, s.Property.PropertyName));
        }

        static void AssignValue(object obj, PropertyInfo pi, BindableProperty bp, object value, XElement x, Context ctx)
        {
            var type = pi?.PropertyType ?? bp.ReturnType;
            if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(type))
            {
                if (bp == null) throw Error(x, $"{obj.GetType().Name}.{pi.Name} is not a bindable property");
                ((BindableObject)obj).SetBinding(bp, binding);
                return;
            }
            // Xamarin.Forms keeps a DynamicResource linked to its key, so later changes to the
            // resource update the property. This stub looks the key up once and assigns the value
            // it finds at that moment, with no link kept.
            if (value is DynamicResourceValue dr)
            {
                if (!ctx.TryGetResource(dr.Key, out var rv)) return; // unresolved dynamic resources keep the default value
                value = rv;
            }
            try
            {
                var member = (MemberInfo)pi ?? (bp != null ? FindProperty(bp.DeclaringType, bp.PropertyName) : null);
                value = XamlConverters.ConvertTo(value, type, member);
                if (pi != null && pi.GetSetMethod(true) != null) pi.SetValue(obj, value);
                else if (bp != null) ((BindableObject)obj).SetValue(bp, value);
                else throw Error(x, $"{obj.GetType().Name}.{pi.Name} is read-only");
            }
            catch (TargetInvocationException e) { throw Error(x, $"Setting {obj.GetType().Name}.{pi?.Name ?? bp.PropertyName} failed: {e.InnerException?.Message}", e.InnerException); }
            catch (ArgumentException e) { throw Error(x, $"Setting {obj.GetType().Name}.{pi?.Name ?? bp.PropertyName} failed: {e.Message}", e); }
        }

        static void SetAttached(object obj, Type owner, string prop, object value, XElement x, Context ctx)
        {
            var bp = XamlTypes.FindBindableProperty(owner, prop);
            if (value is BindingBase b)
            {
                if (bp == null) throw Error(x, $"No attached bindable property {owner.Name}.{prop}");
                ((BindableObject)obj).SetBinding(bp, b);
                return;
            }
            if (value is DynamicResourceValue dr) { if (!ctx.TryGetResource(dr.Key, out value)) return; }
            var setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "Set" + prop && m.GetParameters().Length == 2);
            var t = setter?.GetParameters()[1].ParameterType ?? bp?.ReturnType;
            if (t == null) throw Error(x, $"No attached property {owner.Name}.{prop}");
            var converted = value is string s ? XamlConverters.ConvertFromString(s, t, owner.GetProperty(prop)) : XamlConverters.ConvertTo(value, t);
            if (setter != null) setter.Invoke(null, new[] { obj, converted });
            else ((BindableObject)obj).SetValue(bp, converted);
        }

        // ---------------------------------------------------------------------------------------------------------
        // Markup extensions

        static object StaticMember(string member, XElement x, Context ctx)
        {
            if (member == null) throw Error(x, "x:Static needs Member");
            var dot = member.LastIndexOf('.');
            if (dot < 0) throw Error(x, $"x:Static member {member} must be Type.Member");
            var type = ResolveTypeName(member.Substring(0, dot).Trim(), x, ctx);
            var name = member.Substring(dot + 1).Trim();
            var f = type.GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (f != null) return f.GetValue(null);
            var p = type.GetProperty(name, BindingFlags.Public | BindingFlags.Static);
            if (p != null) return p.GetValue(null);
            throw Error(x, $"No static member {name} on {type.FullName}");
        }

        static object Reference(string name, XElement x, Context ctx)
        {
            if (ctx.Scope.TryFind(name, out var o)) return o;
            if (ctx.Root is Element e && e.FindByName(name) is object found) return found;
            throw new DeferException($"x:Reference {name} not found");
        }

        /// <summary>Evaluates "{Name args}". targetObject/targetProperty are given for custom extensions.</summary>
        static object EvaluateMarkup(string text, XElement x, Context ctx, object targetObject, object targetProperty)
        {
            text = text.Trim();
            if (!text.StartsWith("{") || !text.EndsWith("}")) throw Error(x, $"Bad markup extension {text}");
            var inner = text.Substring(1, text.Length - 2).Trim();
            int sp = 0;
            while (sp < inner.Length && !char.IsWhiteSpace(inner[sp]) && inner[sp] != ',') sp++;
            var meName = inner.Substring(0, sp);
            var rest = inner.Substring(sp).Trim();
            var positional = new List<string>();
            var named = new List<KeyValuePair<string, string>>();
            foreach (var arg in SplitArgs(rest))
            {
                var eq = TopLevelEquals(arg);
                if (eq > 0) named.Add(new KeyValuePair<string, string>(arg.Substring(0, eq).Trim(), arg.Substring(eq + 1).Trim()));
                else positional.Add(arg.Trim());
            }
            object Val(string v) => IsMarkup(v) ? EvaluateMarkup(v, x, ctx, null, null) : Unquote(v);
            string Str(string v) => Val(v)?.ToString();
            string Get(string key, int pos = 0)
            {
                foreach (var kv in named) if (kv.Key == key) return kv.Value;
                return positional.Count > pos ? positional[pos] : null;
            }

            var colon = meName.IndexOf(':');
            var prefix = colon < 0 ? "" : meName.Substring(0, colon);
            var local = colon < 0 ? meName : meName.Substring(colon + 1);
            var ns = prefix.Length == 0 ? x.GetDefaultNamespace().NamespaceName : x.GetNamespaceOfPrefix(prefix)?.NamespaceName;
            if (ns == null) throw Error(x, $"Undeclared xmlns prefix '{prefix}' in {text}");

            if (IsX(ns))
            {
                switch (local)
                {
                    case "Null": case "NullExtension": return null;
                    case "Static": case "StaticExtension": return StaticMember(Str(Get("Member")), x, ctx);
                    case "Reference": case "ReferenceExtension": return Reference(Str(Get("Name")), x, ctx);
                    case "Type": case "TypeExtension": return ResolveTypeName(Str(Get("TypeName")), x, ctx);
                }
                throw Error(x, $"Unknown markup extension x:{local}");
            }
            if (ns == FormsNamespace)
            {
                switch (local)
                {
                    case "Binding":
                    case "BindingExtension":
                        {
                            var b = new Binding();
                            if (positional.Count > 0) b.Path = Unquote(positional[0]);
                            foreach (var kv in named)
                            {
                                switch (kv.Key)
                                {
                                    case "Path": b.Path = Str(kv.Value); break;
                                    case "Mode": b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), Str(kv.Value), true); break;
                                    case "Converter": b.Converter = (IValueConverter)Val(kv.Value); break;
                                    case "ConverterParameter": b.ConverterParameter = Val(kv.Value); break;
                                    case "StringFormat": b.StringFormat = Str(kv.Value); break;
                                    case "Source": b.Source = Val(kv.Value); break;
                                    case "TargetNullValue": b.TargetNullValue = Val(kv.Value); break;
                                    case "FallbackValue": b.FallbackValue = Val(kv.Value); break;
                                    case "UpdateSourceEventName": b.UpdateSourceEventName = Str(kv.Value); break;
                                    default: throw Error(x, $"Unknown Binding property {kv.Key}");
                                }
                            }
                            return b;
                        }
                    case "StaticResource":
                    case "StaticResourceExtension":
                        {
                            var key = Str(Get("Key"));
                            if (ctx.TryGetResource(key, out var v)) return v;
                            throw Error(x, $"StaticResource not found for key {key}");
                        }
                    case "DynamicResource":
                    case "DynamicResourceExtension":
                        return new DynamicResourceValue(Str(Get("Key")));
                    case "TemplateBinding":
                        throw Error(x, "TemplateBinding is not supported by this stand-in");
                }
            }
            // custom markup extension: <Name>Extension or <Name> implementing IMarkupExtension
            var asm = ctx.Root.GetType().Assembly;
            var type = ResolveType(ns, local + "Extension", asm) ?? ResolveType(ns, local, asm);
            if (type == null || !typeof(IMarkupExtension).IsAssignableFrom(type)) throw Error(x, $"Unknown markup extension {meName}");
            var me = (IMarkupExtension)Activator.CreateInstance(type);
            var cp = ContentPropertyName(type);
            if (positional.Count > 0 && cp != null) SetMeProperty(me, cp, Val(positional[0]));
            foreach (var kv in named) SetMeProperty(me, kv.Key, Val(kv.Value));
            return me.ProvideValue(new ServiceProvider { TargetObject = targetObject, TargetProperty = targetProperty, RootObject = ctx.Root });
        }

        static void SetMeProperty(object me, string name, object value)
        {
            var p = FindProperty(me.GetType(), name) ?? throw new XamlParseException($"No property {name} on {me.GetType().Name}");
            p.SetValue(me, XamlConverters.ConvertTo(value, p.PropertyType, p));
        }

        static string Unquote(string v)
        {
            if (v == null) return null;
            v = v.Trim();
            if (v.Length >= 2 && ((v[0] == '\'' && v[v.Length - 1] == '\'') || (v[0] == '"' && v[v.Length - 1] == '"')))
                v = v.Substring(1, v.Length - 2);
            return v.Replace("\\'", "'").Replace("\\,", ",").Replace("\\{", "{").Replace("\\}", "}");
        }

        static int TopLevelEquals(string arg)
        {
            int depth = 0; char quote = '\0';
            for (int i = 0; i < arg.Length; i++)
            {
                var ch = arg[i];
                if (quote != '\0') { if (ch == quote) quote = '\0'; continue; }
                if (ch == '\'' || ch == '"') return -1;
                if (ch == '{') { if (depth == 0) return -1; depth++; }
                else if (ch == '}') depth--;
                else if (ch == '=' && depth == 0) return i;
            }
            return -1;
        }

        static IEnumerable<string> SplitArgs(string s)
        {
            var sb = new StringBuilder();
            int depth = 0; char quote = '\0';
            for (int i = 0; i < s.Length; i++)
            {
                var ch = s[i];
                if (ch == '\\' && i + 1 < s.Length) { sb.Append(ch).Append(s[++i]); continue; }
                if (quote != '\0') { sb.Append(ch); if (ch == quote) quote = '\0'; continue; }
                if (ch == '\'' || ch == '"') { quote = ch; sb.Append(ch); continue; }
                if (ch == '{') depth++;
                if (ch == '}') depth--;
                if (ch == ',' && depth == 0) { if (sb.ToString().Trim().Length > 0) yield return sb.ToString().Trim(); sb.Clear(); continue; }
                sb.Append(ch);
            }
            if (sb.ToString().Trim().Length > 0) yield return sb.ToString().Trim();
        }
    }
}
