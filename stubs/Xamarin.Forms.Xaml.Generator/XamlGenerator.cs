// Stand-in for Xamarin.Forms (not the real library): replaces XamlG (Xamarin.Forms.Build.Tasks) as a Roslyn source generator.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Xamarin.Forms.Xaml.Generator
{
    /// <summary>
    /// For each AdditionalFiles item ending .xaml whose root has x:Class: a partial class with a private field per x:Name
    /// (outside DataTemplate content; none for names the class already declares), the XAML text as the
    /// constant __xamlText, and InitializeComponent() that loads it and assigns the fields with FindByName (unless the
    /// class already declares InitializeComponent).
    /// </summary>
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const string X2009 = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string X2006 = "http://schemas.microsoft.com/winfx/2006/xaml";

        static readonly DiagnosticDescriptor BadXaml = new DiagnosticDescriptor("XFG001", "XAML not readable",
            "XAML file '{0}' could not be read: {1}", "Xamarin.Forms.Xaml", DiagnosticSeverity.Warning, true);

        static readonly DiagnosticDescriptor Duplicate = new DiagnosticDescriptor("XFG002", "Duplicate x:Class",
            "XAML file '{0}' declares x:Class {1} already generated from '{2}'; skipped", "Xamarin.Forms.Xaml", DiagnosticSeverity.Warning, true);

        sealed class NamedElement
        {
            public string Name, TypeName, Modifier;
        }

        sealed class XamlFile
        {
            public string Path, Text, ClassName, RootTypeName, Error;
            public List<NamedElement> Names = new List<NamedElement>();
        }

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(t => t.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((t, ct) => Read(t.Path, t.GetText(ct)?.ToString()))
                .Where(f => f != null);
            context.RegisterSourceOutput(files.Collect().Combine(context.CompilationProvider), (spc, pair) =>
            {
                // one partial per class: a second .xaml with the same x:Class is reported and skipped
                foreach (var g in pair.Left.GroupBy(f => f.ClassName ?? f.Path))
                {
                    var list = g.OrderBy(f => f.Path, StringComparer.Ordinal).ToList();
                    Emit(spc, list[0], pair.Right);
                    foreach (var dup in list.Skip(1))
                        spc.ReportDiagnostic(Diagnostic.Create(Duplicate, Location.None, dup.Path, dup.ClassName, list[0].Path));
                }
            });
        }

        static XamlFile Read(string path, string text)
        {
            if (text == null) return null;
            var f = new XamlFile { Path = path, Text = text };
            XDocument doc;
            try { doc = XDocument.Parse(text); }
            catch (XmlException e) { f.Error = e.Message; return f; }
            var root = doc.Root;
            var cls = root.Attribute(XName.Get("Class", X2009)) ?? root.Attribute(XName.Get("Class", X2006));
            if (cls == null) return null;
            if (root.Name.NamespaceName == "http://schemas.microsoft.com/winfx/2006/xaml/presentation") return null; // UWP XAML, not Forms
            f.ClassName = cls.Value.Trim();
            f.RootTypeName = TypeNameOf(root);
            Collect(root, f, true);
            return f;
        }

        static void Collect(XElement e, XamlFile f, bool isRoot)
        {
            var name = e.Attribute(XName.Get("Name", X2009)) ?? e.Attribute(XName.Get("Name", X2006));
            if (name != null && !f.Names.Any(n => n.Name == name.Value))
            {
                var mod = (e.Attribute(XName.Get("FieldModifier", X2009)) ?? e.Attribute(XName.Get("FieldModifier", X2006)))?.Value;
                f.Names.Add(new NamedElement { Name = name.Value.Trim(), TypeName = isRoot ? null : TypeNameOf(e), Modifier = string.IsNullOrEmpty(mod) ? "private" : mod.ToLowerInvariant() });
            }
            foreach (var c in e.Elements())
            {
                var ln = c.Name.LocalName;
                if (ln == "DataTemplate") continue; // template content gets its own name scope
                Collect(c, f, false);
            }
        }

        /// <summary>The C# type name for an element: Forms xmlns → global::Xamarin.Forms.X, clr-namespace/using → that namespace.</summary>
        static string TypeNameOf(XElement e)
        {
            var ns = e.Name.NamespaceName;
            var local = e.Name.LocalName;
            if (e.Attribute(XName.Get("TypeArguments", X2009)) != null) return "global::System.Object";
            if (ns == FormsNs || ns.Length == 0) return "global::Xamarin.Forms." + local;
            if (ns == X2009 || ns == X2006)
            {
                switch (local)
                {
                    case "String": return "global::System.String";
                    case "Int32": return "global::System.Int32";
                    case "Double": return "global::System.Double";
                    case "Boolean": return "global::System.Boolean";
                    default: return "global::System.Object";
                }
            }
            string clrNs = null;
            if (ns.StartsWith("clr-namespace:")) clrNs = ns.Substring("clr-namespace:".Length).Split(';')[0].Trim();
            else if (ns.StartsWith("using:")) clrNs = ns.Substring("using:".Length).Trim();
            return clrNs == null ? "global::System.Object" : "global::" + clrNs + "." + local;
        }

        static void Emit(SourceProductionContext spc, XamlFile f, Compilation compilation)
        {
            if (f.Error != null)
            {
                spc.ReportDiagnostic(Diagnostic.Create(BadXaml, Location.None, f.Path, f.Error));
                return;
            }
            var dot = f.ClassName.LastIndexOf('.');
            var ns = dot > 0 ? f.ClassName.Substring(0, dot) : null;
            var cls = dot > 0 ? f.ClassName.Substring(dot + 1) : f.ClassName;
            var symbol = compilation.GetTypeByMetadataName(f.ClassName);
            var element = compilation.GetTypeByMetadataName("Xamarin.Forms.Element");
            var rootType = ResolveSymbol(compilation, f.RootTypeName);

            bool isElement = symbol != null ? DerivesFrom(symbol, element) : rootType != null && DerivesFrom(rootType, element);
            bool declaresInit = symbol != null && symbol.GetMembers("InitializeComponent").OfType<IMethodSymbol>().Any(m => m.Parameters.Length == 0);
            bool declaresText = symbol != null && symbol.GetMembers("__xamlText").Any();
            string baseClause = "";
            if ((symbol == null || symbol.BaseType == null || symbol.BaseType.SpecialType == SpecialType.System_Object) && rootType != null)
                baseClause = " : " + rootType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);

            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated/> Stand-in for Xamarin.Forms (not the real library): generated from " + Path.GetFileName(f.Path) + " by Xamarin.Forms.Xaml.Generator.");
            sb.AppendLine("#pragma warning disable");
            if (ns != null) sb.Append("namespace ").Append(ns).AppendLine(" {");
            sb.Append("partial class ").Append(cls).Append(baseClause).AppendLine(" {");
            if (!declaresText)
                sb.Append("    internal const string __xamlText = @\"").Append(f.Text.Replace("\"", "\"\"")).AppendLine("\";");

            var assigns = new List<string>();
            foreach (var n in f.Names)
            {
                if (!IsIdentifier(n.Name)) continue;
                string typeName;
                var existing = symbol?.GetMembers(n.Name).FirstOrDefault();
                if (existing != null)
                {
                    if (existing is IFieldSymbol fs && !fs.IsReadOnly && !fs.IsConst) typeName = fs.Type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
                    else if (existing is IPropertySymbol ps && ps.SetMethod != null) typeName = ps.Type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
                    else continue;
                }
                else
                {
                    var t = n.TypeName == null ? (symbol ?? rootType) : ResolveSymbol(compilation, n.TypeName);
                    typeName = t != null ? t.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat) : (n.TypeName ?? "global::System.Object");
                    sb.Append("    ").Append(n.Modifier).Append(' ').Append(typeName).Append(' ').Append(n.Name).AppendLine(";");
                }
                if (isElement) assigns.Add($"        this.{n.Name} = this.FindByName<{typeName}>(\"{n.Name}\");");
            }

            if (!declaresInit)
            {
                sb.AppendLine("    private void InitializeComponent()");
                sb.AppendLine("    {");
                sb.AppendLine("        global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, __xamlText);");
                foreach (var a in assigns) sb.AppendLine(a);
                sb.AppendLine("    }");
            }
            sb.AppendLine("}");
            if (ns != null) sb.AppendLine("}");

            uint h = 2166136261;
            foreach (var ch in f.Path) h = (h ^ ch) * 16777619;
            var hint = f.ClassName + "." + h.ToString("x8") + ".xaml.g.cs";
            spc.AddSource(hint, SourceText.From(sb.ToString(), Encoding.UTF8));
        }

        static INamedTypeSymbol ResolveSymbol(Compilation c, string globalName)
        {
            if (globalName == null) return null;
            var n = globalName.StartsWith("global::") ? globalName.Substring(8) : globalName;
            return c.GetTypeByMetadataName(n);
        }

        static bool DerivesFrom(INamedTypeSymbol t, INamedTypeSymbol baseType)
        {
            if (baseType == null) return false;
            for (var x = t; x != null; x = x.BaseType) if (SymbolEqualityComparer.Default.Equals(x, baseType)) return true;
            return false;
        }

        static bool IsIdentifier(string s)
            => s.Length > 0 && (char.IsLetter(s[0]) || s[0] == '_') && s.All(ch => char.IsLetterOrDigit(ch) || ch == '_');
    }
}
