// Stand-in for the phone SDK's markup compiler: for each .xaml with x:Class, writes the partial class's named fields and InitializeComponent().
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Text;

namespace XamlCompiler
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        const string XNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string McNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        static readonly string[] PresentationNs = { "http://schemas.microsoft.com/winfx/2006/xaml/presentation", "http://schemas.microsoft.com/client/2007" };
        static readonly string[] DefaultClrNs = { "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows" };
        static readonly HashSet<string> Templates = new HashSet<string> { "DataTemplate", "ControlTemplate", "ItemsPanelTemplate", "HierarchicalDataTemplate" };

        static readonly DiagnosticDescriptor BadXaml = new DiagnosticDescriptor("XAMLC001", "Malformed XAML", "{0}: {1}", "Xaml", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor NoType = new DiagnosticDescriptor("XAMLC002", "Unknown XAML element type", "{0}: no type found for element '{1}' named '{2}'; no field generated", "Xaml", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor NotPartial = new DiagnosticDescriptor("XAMLC004", "x:Class is not a partial class in source", "{0}: class '{1}' is not declared partial in this project; nothing generated", "Xaml", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor DupClass = new DiagnosticDescriptor("XAMLC003", "Duplicate x:Class", "{0}: x:Class '{1}' is already generated from {2}; skipped", "Xaml", DiagnosticSeverity.Warning, true);

        sealed class XElem { public string Ns, Local; public int Line, Col; }
        sealed class XamlFile
        {
            public string Path, AppPath, Class, Error;
            public int ErrLine, ErrCol;
            public XElem Root;
            public List<KeyValuePair<string, XElem>> Names = new List<KeyValuePair<string, XElem>>();
        }

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(t => t.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Combine(context.AnalyzerConfigOptionsProvider)
                .Select((p, ct) =>
                {
                    p.Right.GetOptions(p.Left).TryGetValue("build_metadata.AdditionalFiles.AppPath", out var app);
                    if (string.IsNullOrWhiteSpace(app)) app = System.IO.Path.GetFileName(p.Left.Path);
                    return Parse(p.Left.Path, app.Replace('\\', '/').TrimStart('/'), p.Left.GetText(ct)?.ToString());
                });
            context.RegisterSourceOutput(files.Collect().Combine(context.CompilationProvider), (spc, p) => Emit(spc, p.Left, p.Right));
        }

        static XamlFile Parse(string path, string appPath, string text)
        {
            var f = new XamlFile { Path = path, AppPath = appPath };
            if (text == null) { f.Error = "cannot read file"; return f; }
            try
            {
                var doc = XDocument.Parse(text, LoadOptions.SetLineInfo);
                var root = doc.Root;
                f.Class = (string)root.Attribute(XName.Get("Class", XNs));
                f.Root = Elem(root);
                Walk(root, f, IgnorableNs(root));
            }
            catch (XmlException e) { f.Error = e.Message; f.ErrLine = e.LineNumber; f.ErrCol = e.LinePosition; }
            catch (Exception e) { f.Error = e.Message; }
            return f;
        }

        static HashSet<string> IgnorableNs(XElement root)
        {
            var set = new HashSet<string>();
            var ign = (string)root.Attribute(XName.Get("Ignorable", McNs));
            if (ign != null)
                foreach (var pfx in ign.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                { var ns = root.GetNamespaceOfPrefix(pfx); if (ns != null) set.Add(ns.NamespaceName); }
            return set;
        }

        static XElem Elem(XElement e)
        {
            var li = (IXmlLineInfo)e;
            return new XElem { Ns = e.Name.NamespaceName, Local = e.Name.LocalName, Line = li.LineNumber, Col = li.LinePosition };
        }

        static void Walk(XElement e, XamlFile f, HashSet<string> ignorable)
        {
            if (ignorable.Contains(e.Name.NamespaceName)) return;
            var local = e.Name.LocalName;
            if (!local.Contains('.')) // property elements (Owner.Prop) carry no name
            {
                if (Templates.Contains(local)) return; // template content has its own namescope
                var name = (string)e.Attribute(XName.Get("Name", XNs)) ?? (string)e.Attribute("Name");
                if (!string.IsNullOrEmpty(name) && SyntaxFacts.IsValidIdentifier(name) && !f.Names.Any(n => n.Key == name))
                    f.Names.Add(new KeyValuePair<string, XElem>(name, Elem(e)));
            }
            foreach (var c in e.Elements()) Walk(c, f, ignorable);
        }

        static INamedTypeSymbol Resolve(Compilation c, XElem e)
        {
            if (PresentationNs.Contains(e.Ns))
                return DefaultClrNs.Select(n => Find(c, n + "." + e.Local)).FirstOrDefault(t => t != null);
            if (e.Ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                var ns = e.Ns.Substring(14).Split(';')[0].Trim();
                return Find(c, ns.Length == 0 ? e.Local : ns + "." + e.Local);
            }
            return null;
        }

        static INamedTypeSymbol Find(Compilation c, string meta)
        {
            var t = c.GetTypeByMetadataName(meta);
            if (t != null) return t;
            var all = c.GetTypesByMetadataName(meta); // ambiguous across references: prefer own assembly, then an accessible one
            return all.FirstOrDefault(x => SymbolEqualityComparer.Default.Equals(x.ContainingAssembly, c.Assembly))
                ?? all.FirstOrDefault(x => c.IsSymbolAccessibleWithin(x, c.Assembly));
        }

        static bool HasFindName(ITypeSymbol t)
        {
            for (; t != null; t = t.BaseType)
                if (t.GetMembers("FindName").OfType<IMethodSymbol>().Any(m => !m.IsStatic && m.Parameters.Length == 1)) return true;
            return false;
        }

        static Location Loc(XamlFile f, int line, int col)
        {
            var lp = new LinePosition(Math.Max(line - 1, 0), Math.Max(col - 1, 0));
            return Location.Create(f.Path, default(TextSpan), new LinePositionSpan(lp, lp));
        }

        // on a duplicate x:Class, the file named after the class wins
        static bool MatchesClass(XamlFile f) => f.Class != null && System.IO.Path.GetFileNameWithoutExtension(f.AppPath) == f.Class.Trim().Substring(f.Class.Trim().LastIndexOf('.') + 1);

        static string Fq(ITypeSymbol t) => t.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);

        static void Emit(SourceProductionContext spc, ImmutableArray<XamlFile> files, Compilation comp)
        {
            var done = new Dictionary<string, string>();
            var hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in files.OrderBy(x => MatchesClass(x) ? 0 : 1).ThenBy(x => x.AppPath, StringComparer.Ordinal))
            {
                spc.CancellationToken.ThrowIfCancellationRequested();
                if (f.Error != null) { spc.ReportDiagnostic(Diagnostic.Create(BadXaml, Loc(f, f.ErrLine, f.ErrCol), f.AppPath, f.Error)); continue; }
                if (string.IsNullOrWhiteSpace(f.Class)) continue;
                var cls = f.Class.Trim();
                if (done.TryGetValue(cls, out var first)) { spc.ReportDiagnostic(Diagnostic.Create(DupClass, Loc(f, f.Root.Line, f.Root.Col), f.AppPath, cls, first)); continue; }
                done[cls] = f.AppPath;
                var dot = cls.LastIndexOf('.');
                var ns = dot < 0 ? null : cls.Substring(0, dot);
                var name = cls.Substring(dot + 1);
                if (!SyntaxFacts.IsValidIdentifier(name)) { spc.ReportDiagnostic(Diagnostic.Create(BadXaml, Loc(f, f.Root.Line, f.Root.Col), f.AppPath, "invalid x:Class '" + cls + "'")); continue; }

                var existing = comp.GetTypeByMetadataName(cls); // the compilation a generator sees holds no generated code
                if (existing != null && existing.GetMembers("InitializeComponent").Any()) continue;
                if (existing != null && !existing.DeclaringSyntaxReferences.Any(r => r.GetSyntax(spc.CancellationToken) is TypeDeclarationSyntax td && td.Modifiers.Any(SyntaxKind.PartialKeyword)))
                { spc.ReportDiagnostic(Diagnostic.Create(NotPartial, Loc(f, f.Root.Line, f.Root.Col), f.AppPath, cls)); continue; }
                var rootType = Resolve(comp, f.Root);
                bool emitBase = rootType != null && (existing == null || existing.BaseType == null || existing.BaseType.SpecialType == SpecialType.System_Object);
                bool findName = HasFindName(existing != null && !emitBase ? (ITypeSymbol)existing : rootType);

                var fields = new StringBuilder();
                var assigns = new StringBuilder();
                foreach (var n in f.Names)
                {
                    var own = existing?.GetMembers(n.Key).FirstOrDefault();
                    if (own != null)
                    {   // the code-behind declares it: assign it if it is a writable instance field or property
                        var mt = own is IFieldSymbol fs && !fs.IsStatic && !fs.IsReadOnly && !fs.IsConst ? fs.Type
                               : own is IPropertySymbol ps && !ps.IsStatic && ps.SetMethod != null ? ps.Type : null;
                        if (findName && mt != null && mt.IsReferenceType)
                            assigns.Append("            this.").Append(n.Key).Append(" = (").Append(Fq(mt)).Append(")this.FindName(\"").Append(n.Key).AppendLine("\");");
                        continue;
                    }
                    var t = Resolve(comp, n.Value);
                    if (t == null)
                    {
                        spc.ReportDiagnostic(Diagnostic.Create(NoType, Loc(f, n.Value.Line, n.Value.Col), f.AppPath, n.Value.Local, n.Key));
                        continue;
                    }
                    fields.Append("        internal ").Append(Fq(t)).Append(' ').Append(n.Key).AppendLine(";");
                    if (findName)
                        assigns.Append("            this.").Append(n.Key).Append(" = (").Append(Fq(t)).Append(")this.FindName(\"").Append(n.Key).AppendLine("\");");
                }

                var sb = new StringBuilder("// <auto-generated/>\n#pragma warning disable\n");
                if (ns != null) sb.Append("namespace ").Append(ns).Append("\n{\n");
                sb.Append("    partial class ").Append(name);
                if (emitBase) sb.Append(" : ").Append(Fq(rootType));
                sb.Append("\n    {\n").Append(fields).Append("        private bool _contentLoaded;\n\n");
                sb.Append("        [global::System.Diagnostics.DebuggerNonUserCode]\n        public void InitializeComponent()\n        {\n");
                sb.Append("            if (_contentLoaded) return;\n            _contentLoaded = true;\n");
                sb.Append("            global::System.Windows.Application.LoadComponent(this, new global::System.Uri(\"/")
                  .Append(comp.AssemblyName).Append(";component/").Append(f.AppPath.Replace("\"", "\\\"")).Append("\", global::System.UriKind.Relative));\n");
                sb.Append(assigns).Append("        }\n    }\n");
                if (ns != null) sb.Append("}\n");

                var hint = new string(f.AppPath.Select(ch => char.IsLetterOrDigit(ch) || ch == '.' || ch == '_' ? ch : '_').ToArray());
                while (!hints.Add(hint)) hint += "_";
                spc.AddSource(hint + ".g.cs", SourceText.From(sb.ToString(), Encoding.UTF8));
            }
        }
    }
}
