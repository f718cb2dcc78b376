// Part of the Xamarin.Forms stand-in: the run-time XAML loader behind LoadFromXaml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        /// <summary>Builds the XAML embedded for <paramref name="callingType"/> (see XamlResourceIdAttribute) into <paramref name="view"/>.</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }
    }

    /// <summary>What a markup extension gets: its target, and the loader for resources, names and types.</summary>
    internal sealed class XamlServiceProvider : IServiceProvider, IProvideValueTarget
    {
        readonly XamlLoader _loader;
        readonly XObject _node;
        readonly Type _targetType;

        internal XamlServiceProvider(XamlLoader loader, XObject node, object target, XamlLoader.Member member)
        {
            this._loader = loader;
            this._node = node;
            this.TargetObject = target;
            this.TargetProperty = member == null ? null : (object)member.Bp ?? member.Prop;
            this._targetType = member == null ? typeof(object) : loader.ValueType(target, member);
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        /// <summary>
        /// In this stub only the services this object implements are answered, namely
        /// IServiceProvider and IProvideValueTarget; a request for IXamlTypeResolver or
        /// IXmlLineInfoProvider gives null, while the Xamarin.Forms service provider supplies them.
        /// </summary>
        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

        internal static XamlServiceProvider Of(IServiceProvider serviceProvider) =>
            serviceProvider as XamlServiceProvider ?? throw new InvalidOperationException("this markup extension works only inside XAML");

        internal object FindResource(string key) => this._loader.FindResource(key, this._node);

        internal object FindName(string name) => this._loader.FindName(name, this._node);

        internal Type ResolveTypeName(string name) => this._loader.ResolveTypeName(name, this._node);

        internal object Convert(object value) => this._loader.ConvertValue(value, this._targetType, this._node, this.TargetObject);
    }

    internal sealed class XamlLoader
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        static readonly string[] XamlNs = { "http://schemas.microsoft.com/winfx/2009/xaml", "http://schemas.microsoft.com/winfx/2006/xaml" };
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly Forms = typeof(BindableObject).Assembly;
        static readonly Dictionary<Type, KeyValuePair<XElement, string>> Documents = new Dictionary<Type, KeyValuePair<XElement, string>>();
        static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();
        static readonly Dictionary<string, Member> MemberCache = new Dictionary<string, Member>();
        static readonly Dictionary<string, string> ContentProperties = new Dictionary<string, string>
        {
            ["ContentPage"] = "Content", ["ContentView"] = "Content", ["ScrollView"] = "Content", ["ContentPresenter"] = "Content",
            ["Layout`1"] = "Children", ["ViewCell"] = "View", ["FormattedString"] = "Spans", ["Style"] = "Setters",
            ["TriggerBase"] = "Setters", ["OnPlatform`1"] = "Platforms", ["Label"] = "Text", ["Span"] = "Text",
        };

        readonly string _path;
        readonly object _root;                  // the code-behind instance: event handlers are its methods
        readonly Assembly _local;               // clr-namespace without assembly=
        readonly INameScope _scope;
        readonly XamlLoader _outer;             // for a template instance: the loader of the page around it
        readonly List<object> _ancestors;       // the objects being filled, outermost first (StaticResource lookup)
        readonly Dictionary<XElement, object> _named = new Dictionary<XElement, object>();
        readonly HashSet<XAttribute> _consumed = new HashSet<XAttribute>();

        XamlLoader(string path, object root, Assembly local, INameScope scope, XamlLoader outer, List<object> ancestors)
        {
            this._path = path;
            this._root = root;
            this._local = local;
            this._scope = scope;
            this._outer = outer;
            this._ancestors = ancestors;
        }

        internal static void Load(object view, Type type)
        {
            var document = Document(type);
            var scope = new NameScope();
            if (view is BindableObject bindable)
                NameScope.SetNameScope(bindable, scope);
            var loader = new XamlLoader(document.Value, view, type.Assembly, scope, null, new List<object>());
            loader.Register(document.Key, view);
            loader._ancestors.Add(view);
            loader.Fill(view, document.Key);
        }

        static KeyValuePair<XElement, string> Document(Type type)
        {
            lock (Documents)
            {
                if (Documents.TryGetValue(type, out var document)) return document;
                var id = type.Assembly.GetCustomAttributes<XamlResourceIdAttribute>().FirstOrDefault(a => a.Type == type)
                    ?? throw new XamlParseException($"No XAML is embedded for {type.FullName} (no XamlResourceIdAttribute names it)", null);
                using (var stream = type.Assembly.GetManifestResourceStream(id.ResourceId)
                    ?? throw new XamlParseException($"{id.Path}: the embedded resource {id.ResourceId} is missing", null))
                    document = new KeyValuePair<XElement, string>(XDocument.Load(stream, LoadOptions.SetLineInfo).Root, id.Path);
                return Documents[type] = document;
            }
        }

        // First pass: every x:Name of this scope is created and registered, so that {x:Reference} may point forward.
        void Register(XElement e, object instance)
        {
            if (!IsPropertyElement(e))
            {
                var name = Directive(e, "Name");
                if (name != null)
                {
                    instance = instance ?? this.CreateInstance(e, out _);
                    this._named[e] = instance;
                    this._scope.RegisterName(name, instance);
                }
                if (IsTemplate(this.ElementType(e))) return;
            }
            foreach (var child in e.Elements()) this.Register(child, null);
        }

        /// <summary>The value an object element stands for.</summary>
        object Build(XElement e, object target, Member member)
        {
            try
            {
                bool complete = false;
                if (!this._named.TryGetValue(e, out var instance))
                    instance = this.CreateInstance(e, out complete);
                if (!complete)
                {
                    this._ancestors.Add(instance);
                    try { this.Fill(instance, e); }
                    finally { this._ancestors.RemoveAt(this._ancestors.Count - 1); }
                }
                if (instance is IMarkupExtension extension)
                    instance = extension.ProvideValue(new XamlServiceProvider(this, e, target, member));
                return ResolveOnPlatform(instance);
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                throw this.Error(e, ex.Message, ex);
            }
        }

        object CreateInstance(XElement e, out bool complete)
        {
            var type = this.ElementType(e);
            complete = true;
            if (!e.HasElements && !string.IsNullOrWhiteSpace(e.Value) && ContentPropertyName(type) == null)
                return this.FromString(e.Value.Trim(), type, e, null);
            if (IsTemplate(type))
            {
                var content = e.Elements().Where(c => !IsPropertyElement(c)).ToList();
                if (content.Count != 1) throw this.Error(e, $"a {type.Name} holds exactly one element");
                var ancestors = new List<object>(this._ancestors);
                Func<object> load = () => this.LoadTemplate(content[0], ancestors);
                return Activator.CreateInstance(type, load);
            }
            if (type == typeof(string)) return e.Value;
            complete = false;
            // a constructor whose parameters are all given as attributes (XF's [Parameter]: Style/DataTrigger TargetType, ListView CachingStrategy)
            foreach (var ctor in type.GetConstructors().Where(c => c.GetParameters().Length > 0).OrderByDescending(c => c.GetParameters().Length))
            {
                var attributes = ctor.GetParameters().Select(p => e.Attributes().FirstOrDefault(a =>
                    a.Name.Namespace == XNamespace.None && string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
                if (attributes.Any(a => a == null)) continue;
                var args = ctor.GetParameters().Select((p, i) => this.AttributeValue(attributes[i], null, new Member(p.Name, null, null, p.ParameterType))).ToArray();
                foreach (var a in attributes) this._consumed.Add(a);
                return ctor.Invoke(args);
            }
            if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(type);
            throw this.Error(e, $"{type.FullName} has no constructor XAML can call");
        }

        object LoadTemplate(XElement content, List<object> ancestors)
        {
            var scope = new NameScope();
            var loader = new XamlLoader(this._path, this._root, this._local, scope, this, new List<object>(ancestors));
            loader.Register(content, null);
            var value = loader.Build(content, null, null);
            if (value is BindableObject bindable && loader._named.Count > 0)
                NameScope.SetNameScope(bindable, scope);
            return value;
        }

        void Fill(object instance, XElement e)
        {
            foreach (var resources in e.Elements().Where(c => IsPropertyElement(c) && c.Name.LocalName.EndsWith(".Resources")))
                this.SetPropertyElement(instance, resources);
            foreach (var a in e.Attributes().OrderBy(a => a.Name.LocalName == "Property" ? 0 : 1))
            {
                // Any attribute in the x: namespace is passed over here, so in this stub
                // x:FactoryMethod calls no factory method, unlike Xamarin.Forms, which builds the
                // object through it.
                if (a.IsNamespaceDeclaration || XamlNs.Contains(a.Name.NamespaceName) || this._consumed.Contains(a)) continue;
                this.SetAttribute(instance, e, a);
            }
            foreach (var child in e.Elements())
            {
                try
                {
                    if (!IsPropertyElement(child))
                        this.SetContent(instance, e, child);
                    else if (!child.Name.LocalName.EndsWith(".Resources"))
                        this.SetPropertyElement(instance, child);
                }
                catch (Exception ex) when (!(ex is XamlParseException))
                {
                    throw this.Error(child, ex.Message, ex);
                }
            }
            if (!e.HasElements && !string.IsNullOrWhiteSpace(e.Value))
            {
                var member = this.ContentMember(instance, e);
                this.Assign(instance, member, this.FromString(e.Value.Trim(), this.ValueType(instance, member), e, instance), e);
            }
        }

        void SetAttribute(object instance, XElement e, XAttribute a)
        {
            try
            {
                if (a.Name.Namespace != XNamespace.None) throw this.Error(a, $"unknown attribute {a.Name}");
                var name = a.Name.LocalName;
                Member member;
                int dot = name.LastIndexOf('.');
                if (dot > 0)
                    member = this.QualifiedMember(instance, e.GetDefaultNamespace(), name.Substring(0, dot), name.Substring(dot + 1), a);
                else
                {
                    var ev = instance.GetType().GetEvent(name);
                    if (ev != null)
                    {
                        this.WireEvent(instance, ev, a.Value.Trim(), a);
                        return;
                    }
                    member = FindMember(instance.GetType(), name)
                        ?? throw this.Error(a, $"{instance.GetType().Name} has no property or event named {name}");
                }
                this.Assign(instance, member, this.AttributeValue(a, instance, member), a);
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                throw this.Error(a, ex.Message, ex);
            }
        }

        object AttributeValue(XAttribute a, object instance, Member member)
        {
            var raw = a.Value;
            if (raw.StartsWith("{}")) return this.FromString(raw.Substring(2), this.ValueType(instance, member), a, instance);
            if (!raw.StartsWith("{")) return this.FromString(raw, this.ValueType(instance, member), a, instance);
            int pos = 0;
            var markup = Markup.Parse(raw, ref pos);
            if (raw.Substring(pos).Trim().Length > 0) throw new FormatException("text after the closing '}'");
            return this.Evaluate(markup, a, instance, member);
        }

        object Evaluate(Markup markup, XObject node, object target, Member member)
        {
            var type = this.MarkupType(markup.Name, node);
            var extension = Activator.CreateInstance(type);
            foreach (var arg in markup.Args)
            {
                var name = arg.Key ?? ContentPropertyName(type) ?? throw new FormatException($"{markup.Name} takes no positional argument");
                var m = FindMember(type, name) ?? throw new FormatException($"{markup.Name} has no property {name}");
                var value = arg.Value is Markup inner ? this.Evaluate(inner, node, extension, m) : this.FromString((string)arg.Value, m.Type, node, extension);
                this.Assign(extension, m, value, node);
            }
            return extension is IMarkupExtension me ? me.ProvideValue(new XamlServiceProvider(this, node, target, member)) : extension;
        }

        void SetPropertyElement(object instance, XElement pe)
        {
            var local = pe.Name.LocalName;
            int dot = local.LastIndexOf('.');
            var member = this.QualifiedMember(instance, pe.Name.Namespace, local.Substring(0, dot), local.Substring(dot + 1), pe);
            var children = pe.Elements().ToList();
            if (children.Count == 0)
            {
                this.Assign(instance, member, this.FromString(pe.Value.Trim(), this.ValueType(instance, member), pe, instance), pe);
                return;
            }
            foreach (var child in children)
                this.SetOrAdd(instance, member, this.Build(child, instance, member), child, children.Count > 1);
        }

        void SetContent(object instance, XElement e, XElement child)
        {
            if (instance is ResourceDictionary dictionary)
            {
                this.Add(dictionary, this.Build(child, instance, null), child);
                return;
            }
            var member = this.ContentMember(instance, e);
            this.SetOrAdd(instance, member, this.Build(child, instance, member), child, false);
        }

        // A collection property gets the value added; any other property is set to it.
        void SetOrAdd(object instance, Member member, object value, XElement node, bool several)
        {
            var current = member.Get(instance);
            bool collection = current is ResourceDictionary || current is IList || CollectionAdd(current) != null;
            if (collection && (several || !member.Type.IsInstanceOfType(value) || !member.CanSet))
                this.Add(current, value, node);
            else
                this.Assign(instance, member, value, node);
        }

        void Add(object collection, object value, XElement node)
        {
            // A Style without x:Key throws in this stub, unlike Xamarin.Forms, which adds it as an
            // implicit style keyed by its TargetType.
            if (collection is ResourceDictionary dictionary)
                dictionary.Add(Directive(node, "Key") ?? throw this.Error(node, "a resource needs an x:Key"), value);
            else if (collection is IList list)
                list.Add(value);
            else
            {
                var add = CollectionAdd(collection);
                add.Invoke(collection, new[] { this.ConvertValue(value, add.GetParameters()[0].ParameterType, node, collection) });
            }
        }

        static MethodInfo CollectionAdd(object collection) => collection?.GetType().GetInterfaces()
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>))?.GetMethod("Add");

        Member ContentMember(object instance, XElement e)
        {
            var name = ContentPropertyName(instance.GetType()) ?? throw this.Error(e, $"{instance.GetType().Name} takes no content");
            return FindMember(instance.GetType(), name) ?? throw this.Error(e, $"{instance.GetType().Name} has no content property {name}");
        }

        static string ContentPropertyName(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var attribute = t.GetCustomAttribute<ContentPropertyAttribute>(false);
                if (attribute != null) return attribute.Name;
                if (t.Assembly == Forms && ContentProperties.TryGetValue(t.Name, out var name)) return name;
            }
            return null;
        }

        Member QualifiedMember(object instance, XNamespace ns, string owner, string name, XObject node)
        {
            for (var t = instance.GetType(); t != null; t = t.BaseType)
                if ((t.Name == owner || t.Name.StartsWith(owner + "`")) && FindMember(instance.GetType(), name) is Member own)
                    return own;
            var ownerType = this.ResolveType(ns, owner, null, node);
            var bp = BindablePropertyOf(ownerType, name) ?? throw this.Error(node, $"{ownerType.Name} has no attached property {name}");
            return new Member(name, bp, null, bp.ReturnType);
        }

        /// <summary>The type a value for the member is converted to (Setter.Value: its property's type; On.Value: the OnPlatform's T).</summary>
        internal Type ValueType(object instance, Member member)
        {
            if (member.Name == "Value" && member.Type == typeof(object))
            {
                if (instance is Setter setter && setter.Property != null) return setter.Property.ReturnType;
                var parent = this._ancestors.Count > 1 && instance is On ? this._ancestors[this._ancestors.Count - 2].GetType() : null;
                if (parent != null && parent.IsGenericType && parent.GetGenericTypeDefinition() == typeof(OnPlatform<>)) return parent.GetGenericArguments()[0];
            }
            return member.Type;
        }

        void Assign(object instance, Member member, object value, XObject node)
        {
            if (member.Bp != null && instance is BindableObject bindable)
            {
                if (value is BindingBase binding)
                {
                    bindable.SetBinding(member.Bp, binding);
                    return;
                }
                if (value is DynamicResource dynamic)
                {
                    (instance as Element ?? throw this.Error(node, "a DynamicResource needs an Element"))
                        .SetDynamicResource(member.Bp, dynamic.Key);
                    return;
                }
            }
            if (!(value is BindingBase) && !(value is DynamicResource))
                value = this.ConvertValue(value, this.ValueType(instance, member), node, instance);
            if (member.Bp != null && instance is BindableObject target)
                target.SetValue(member.Bp, value);
            else if (member.CanSet)
                member.Prop.SetValue(instance, value);
            else
                throw this.Error(node, $"{instance.GetType().Name}.{member.Name} cannot be set");
        }

        void WireEvent(object instance, EventInfo ev, string handler, XObject node)
        {
            MethodInfo method = null;
            for (var t = this._root.GetType(); t != null && method == null; t = t.BaseType)
                method = t.GetMethods(AnyInstance).Where(m => m.Name == handler).OrderBy(m => Math.Abs(m.GetParameters().Length - 2)).FirstOrDefault();
            if (method == null) throw this.Error(node, $"{this._root.GetType().Name} has no method {handler} for the {ev.Name} event");
            // When the handler's parameters don't fit the event, this stub still wires it through
            // Adapter; Xamarin.Forms creates the delegate directly from the method and fails on
            // such a mismatch.
            var handlerDelegate = Delegate.CreateDelegate(ev.EventHandlerType, this._root, method, false) ?? this.Adapter(ev.EventHandlerType, method);
            ev.AddEventHandler(instance, handlerDelegate);
        }

        // A handler whose parameters don't fit the event (ViewCell.Tapped handled with ItemTappedEventArgs) gets a compatible argument.
        Delegate Adapter(Type delegateType, MethodInfo method)
        {
            var root = this._root;
            var parameters = method.GetParameters();
            Action<object, object> call = (sender, args) =>
            {
                var values = parameters.Select((p, i) => i == 0 && p.ParameterType.IsInstanceOfType(sender) ? sender
                    : p.ParameterType.IsInstanceOfType(args) ? args : CompatibleArgument(p.ParameterType, sender)).ToArray();
                try { method.Invoke(root, values); }
                catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            };
            var ps = delegateType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var body = Expression.Invoke(Expression.Constant(call),
                Expression.Convert(ps[0], typeof(object)), Expression.Convert(ps[1], typeof(object)));
            return Expression.Lambda(delegateType, body, ps).Compile();
        }

        static object CompatibleArgument(Type type, object sender)
        {
            var item = (sender as BindableObject)?.BindingContext;
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var args = ctor.GetParameters().Select(p => p.Name == "item" ? item
                    : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
                try { return ctor.Invoke(args); }
                catch (TargetInvocationException) { }
            }
            return null;
        }

        internal object FindResource(string key, XObject node)
        {
            for (int i = this._ancestors.Count - 1; i >= 0; i--)
            {
                var dictionary = this._ancestors[i] as ResourceDictionary ?? ResourcesOf(this._ancestors[i]);
                if (dictionary != null && dictionary.TryGetValue(key, out var value)) return value;
            }
            var app = Application.Current?.Resources;
            if (app != null && app.TryGetValue(key, out var appValue)) return appValue;
            throw this.Error(node, $"StaticResource not found for key {key}");
        }

        static ResourceDictionary ResourcesOf(object o) => o is VisualElement || o is Application
            ? o.GetType().GetProperty("Resources", BindingFlags.Public | BindingFlags.Instance)?.GetValue(o) as ResourceDictionary : null;

        internal object FindName(string name, XObject node)
        {
            for (var loader = this; loader != null; loader = loader._outer)
            {
                var value = loader._scope.FindByName(name);
                if (value != null) return value;
            }
            throw this.Error(node, $"x:Reference: no object is named {name}");
        }

        // ---- types ----

        Type ElementType(XElement e)
        {
            var args = Directive(e, "TypeArguments");
            var typeArgs = args?.Split(',').Select(a => this.ResolveTypeName(a.Trim(), e)).ToArray();
            return this.TryResolveType(e.Name.Namespace, e.Name.LocalName, typeArgs)
                ?? this.TryResolveType(e.Name.Namespace, e.Name.LocalName + "Extension", typeArgs)
                ?? throw this.Error(e, $"type {e.Name.LocalName} not found in xmlns {e.Name.NamespaceName}");
        }

        Type MarkupType(string name, XObject node)
        {
            int colon = name.IndexOf(':');
            var ns = colon < 0 ? Context(node).GetDefaultNamespace() : this.Prefix(name.Substring(0, colon), node);
            var local = name.Substring(colon + 1);
            return this.TryResolveType(ns, local + "Extension", null) ?? this.TryResolveType(ns, local, null)
                ?? throw this.Error(node, $"markup extension {name} not found");
        }

        internal Type ResolveTypeName(string name, XObject node)
        {
            int colon = name.IndexOf(':');
            var ns = colon < 0 ? Context(node).GetDefaultNamespace() : this.Prefix(name.Substring(0, colon), node);
            return this.ResolveType(ns, name.Substring(colon + 1), null, node);
        }

        Type ResolveType(XNamespace ns, string name, Type[] args, XObject node) =>
            this.TryResolveType(ns, name, args) ?? throw this.Error(node, $"type {name} not found in xmlns {ns.NamespaceName}");

        XNamespace Prefix(string prefix, XObject node) =>
            Context(node).GetNamespaceOfPrefix(prefix) ?? throw this.Error(node, $"undeclared xmlns prefix {prefix}");

        Type TryResolveType(XNamespace ns, string name, Type[] args)
        {
            var uri = ns.NamespaceName;
            var key = uri + "|" + name + "|" + (args == null ? "" : string.Join(",", args.Select(a => a.AssemblyQualifiedName))) + "|" + this._local.FullName;
            lock (TypeCache)
                if (TypeCache.TryGetValue(key, out var cached)) return cached;
            var clrName = args == null ? name : name + "`" + args.Length;
            Type type = null;
            // This stub looks only in the Xamarin.Forms and Xamarin.Forms.Xaml namespaces of the
            // assembly that holds BindableObject, unlike Xamarin.Forms, which maps its XML
            // namespace to further CLR namespaces through XmlnsDefinitionAttribute.
            if (uri == FormsNs)
                type = Forms.GetType("Xamarin.Forms." + clrName) ?? Forms.GetType("Xamarin.Forms.Xaml." + clrName);
            else if (XamlNs.Contains(uri))
                type = typeof(object).Assembly.GetType("System." + clrName) is Type system && (system.IsPrimitive || system == typeof(string)
                    || system == typeof(object) || system == typeof(decimal) || system == typeof(TimeSpan) || system == typeof(DateTime))
                    ? system : Forms.GetType("Xamarin.Forms.Xaml." + clrName);
            else if (uri.StartsWith("clr-namespace:") || uri.StartsWith("using:"))
            {
                var parts = uri.Substring(uri.IndexOf(':') + 1).Split(';');
                var assemblyName = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="))?.Substring(9);
                var assembly = assemblyName == null ? this._local : LoadAssembly(assemblyName);
                type = assembly.GetType(parts[0].Trim() + "." + clrName);
            }
            if (type != null && args != null) type = type.MakeGenericType(args);
            lock (TypeCache)
                TypeCache[key] = type;
            return type;
        }

        static Assembly LoadAssembly(string name) =>
            name == "mscorlib" || name == "netstandard" || name == "System.Runtime" ? typeof(object).Assembly
            : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.Load(new AssemblyName(name));

        static bool IsTemplate(Type type) => type.GetConstructor(new[] { typeof(Func<object>) }) != null;

        // ---- members ----

        internal sealed class Member
        {
            public Member(string name, BindableProperty bp, PropertyInfo prop, Type type)
            {
                this.Name = name;
                this.Bp = bp;
                this.Prop = prop;
                this.Type = type;
            }

            public string Name { get; }

            public BindableProperty Bp { get; }

            public PropertyInfo Prop { get; }

            public Type Type { get; }

            public bool CanSet => this.Prop?.GetSetMethod() != null;

            public object Get(object instance) => this.Prop != null && this.Prop.GetGetMethod() != null ? this.Prop.GetValue(instance)
                : this.Bp != null && instance is BindableObject bindable ? bindable.GetValue(this.Bp) : null;
        }

        static Member FindMember(Type type, string name)
        {
            var key = type.AssemblyQualifiedName + "|" + name;
            lock (MemberCache)
                if (MemberCache.TryGetValue(key, out var cached)) return cached;
            var bp = BindablePropertyOf(type, name);
            PropertyInfo prop = null;
            for (var t = type; t != null && prop == null; t = t.BaseType)
                prop = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            var member = bp == null && prop == null ? null : new Member(name, bp, prop, prop?.PropertyType ?? bp.ReturnType);
            lock (MemberCache)
                MemberCache[key] = member;
            return member;
        }

        static BindableProperty BindablePropertyOf(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field != null && field.FieldType == typeof(BindableProperty)) return (BindableProperty)field.GetValue(null);
            }
            return null;
        }

        BindableProperty ResolveProperty(string text, XObject node)
        {
            text = text.Trim();
            int dot = text.LastIndexOf('.');
            Type owner = dot > 0 ? this.ResolveTypeName(text.Substring(0, dot), node)
                : this._ancestors.AsEnumerable().Reverse().Select(a => a.GetType().GetProperty("TargetType")?.GetValue(a) as Type).FirstOrDefault(t => t != null)
                ?? throw this.Error(node, $"property {text}: no TargetType around it");
            var name = text.Substring(dot + 1);
            return BindablePropertyOf(owner, name) ?? throw this.Error(node, $"{owner.Name} has no bindable property {name}");
        }

        // ---- values ----

        internal object ConvertValue(object value, Type type, XObject node, object instance)
        {
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (value is string text) return this.FromString(text, type, node, instance);
            var target = Nullable.GetUnderlyingType(type) ?? type;
            var op = Implicit(value.GetType(), value.GetType(), target) ?? Implicit(target, value.GetType(), target);
            if (op != null) return op.Invoke(null, new[] { value });
            if (value is IConvertible && (target.IsPrimitive || target == typeof(decimal) || target == typeof(string)))
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            throw this.Error(node, $"a {value.GetType().Name} cannot be used as a {type.Name}");
        }

        static MethodInfo Implicit(Type owner, Type from, Type to) => owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
            .FirstOrDefault(m => m.Name == "op_Implicit" && to.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

        static object ResolveOnPlatform(object value)
        {
            var type = value?.GetType();
            if (type == null || !type.IsGenericType || type.GetGenericTypeDefinition() != typeof(OnPlatform<>)) return value;
            return Implicit(type, type, type.GetGenericArguments()[0]).Invoke(null, new[] { value });
        }

        object FromString(string s, Type type, XObject node, object instance)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            var invariant = CultureInfo.InvariantCulture;
            if (t == typeof(string) || t == typeof(object)) return s;
            var trimmed = s.Trim();
            if (t.IsEnum) return Enum.Parse(t, trimmed, true);
            if (t == typeof(bool)) return bool.Parse(trimmed);
            // In this stub a NamedSize name such as "Large" is accepted for any double member.
            // Xamarin.Forms accepts it only where FontSizeConverter applies, as on font size
            // properties.
            if (t == typeof(double) && !double.TryParse(trimmed, NumberStyles.Float, invariant, out _) && Enum.TryParse(trimmed, out NamedSize named))
                return Device.GetNamedSize(named, instance?.GetType() ?? typeof(Label));
            if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(trimmed, t, invariant);
            if (t == typeof(Type)) return this.ResolveTypeName(trimmed, node);
            if (t == typeof(BindableProperty)) return this.ResolveProperty(trimmed, node);
            if (t == typeof(Color) && trimmed.StartsWith("#")) return Color.FromHex(trimmed);
            if (t == typeof(Thickness))
            {
                var d = Numbers(trimmed);
                if (d.Length == 1) return new Thickness(d[0]);
                if (d.Length == 2) return new Thickness(d[0], d[1]);
                if (d.Length == 4) return new Thickness(d[0], d[1], d[2], d[3]);
            }
            if (t == typeof(GridLength))
            {
                if (trimmed.EndsWith("*"))
                    return new GridLength(trimmed == "*" ? 1 : double.Parse(trimmed.TrimEnd('*'), invariant), GridUnitType.Star);
                if (double.TryParse(trimmed, NumberStyles.Float, invariant, out var absolute)) return new GridLength(absolute);
            }
            if (t == typeof(Rectangle))
            {
                var d = Numbers(trimmed);
                if (d.Length == 4) return new Rectangle(d[0], d[1], d[2], d[3]);
            }
            if (t == typeof(Font)) return ParseFont(trimmed);
            if (t == typeof(DateTime)) return DateTime.Parse(trimmed, invariant);
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(trimmed, invariant);
            if (t == typeof(Uri)) return new Uri(trimmed, UriKind.RelativeOrAbsolute);
            if (t.IsAssignableFrom(typeof(List<string>))) return trimmed.Split(',').Select(p => p.Trim()).ToList();
            // named values: Color.White, LayoutOptions.FillAndExpand, Keyboard.Email, GridLength.Auto ...
            foreach (var comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
            {
                var field = t.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => t.IsAssignableFrom(f.FieldType) && string.Equals(f.Name, trimmed, comparison));
                if (field != null) return field.GetValue(null);
                var property = t.GetProperties(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(p => t.IsAssignableFrom(p.PropertyType) && string.Equals(p.Name, trimmed, comparison));
                if (property != null) return property.GetValue(null);
            }
            var op = Implicit(t, typeof(string), t);
            if (op != null) return op.Invoke(null, new object[] { s });
            throw this.Error(node, $"\"{s}\" is not a {type.Name}");
        }

        static double[] Numbers(string s) => s.Split(',').Select(p => double.Parse(p.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();

        // "12", "Micro", "FontRegularSmall" (a family), "Bold, 12"
        static Font ParseFont(string s)
        {
            double size = -1;
            NamedSize named = NamedSize.Default;
            string family = null;
            var attributes = FontAttributes.None;
            foreach (var part in s.Split(',').Select(p => p.Trim()))
            {
                if (double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) size = number;
                else if (Enum.TryParse(part, true, out NamedSize n)) named = n;
                else if (Enum.TryParse(part, true, out FontAttributes a)) attributes |= a;
                else family = part;
            }
            var font = family != null ? (size > 0 ? Font.OfSize(family, size) : Font.OfSize(family, named))
                : size > 0 ? Font.SystemFontOfSize(size) : Font.SystemFontOfSize(named);
            return attributes == FontAttributes.None ? font : font.WithAttributes(attributes);
        }

        // ---- helpers ----

        static bool IsPropertyElement(XElement e) => e.Name.LocalName.Contains(".");

        static string Directive(XElement e, string name) =>
            XamlNs.Select(ns => (string)e.Attribute(XName.Get(name, ns))).FirstOrDefault(v => v != null);

        static XElement Context(XObject node) => node as XElement ?? node.Parent;

        XamlParseException Error(XObject node, string message, Exception inner = null)
        {
            if (node is XAttribute attribute) message = $"{attribute.Name.LocalName}=\"{attribute.Value}\": {message}";
            var info = node as IXmlLineInfo;
            var where = info != null && info.HasLineInfo() ? $"{this._path}({info.LineNumber},{info.LinePosition})" : this._path;
            return new XamlParseException($"{where}: {message}", info, inner);
        }

        /// <summary>A parsed {Name arg, Key=value, Key={Nested}} markup; values are strings or nested markups.</summary>
        sealed class Markup
        {
            public string Name;
            public readonly List<KeyValuePair<string, object>> Args = new List<KeyValuePair<string, object>>();

            public static Markup Parse(string s, ref int i)
            {
                i++;
                SkipSpace(s, ref i);
                int start = i;
                while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',') i++;
                var markup = new Markup { Name = s.Substring(start, i - start) };
                while (true)
                {
                    SkipSpace(s, ref i);
                    if (i >= s.Length) throw new FormatException($"markup \"{s}\" lacks its closing '}}'");
                    if (s[i] == '}') { i++; return markup; }
                    if (s[i] == ',') { i++; continue; }
                    string key = null;
                    int j = i;
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '.' || s[j] == ':')) j++;
                    int k = j;
                    SkipSpace(s, ref k);
                    if (j > i && k < s.Length && s[k] == '=')
                    {
                        key = s.Substring(i, j - i);
                        i = k + 1;
                        SkipSpace(s, ref i);
                    }
                    markup.Args.Add(new KeyValuePair<string, object>(key, ParseValue(s, ref i)));
                }
            }

            static object ParseValue(string s, ref int i)
            {
                if (i < s.Length && s[i] == '{') return Parse(s, ref i);
                var sb = new System.Text.StringBuilder();
                if (i < s.Length && (s[i] == '\'' || s[i] == '"'))
                {
                    char quote = s[i++];
                    for (; i < s.Length && s[i] != quote; i++) sb.Append(s[i] == '\\' && i + 1 < s.Length ? s[++i] : s[i]);
                    if (i++ >= s.Length) throw new FormatException($"markup \"{s}\" lacks a closing quote");
                    return sb.ToString();
                }
                for (; i < s.Length && s[i] != ',' && s[i] != '}'; i++) sb.Append(s[i] == '\\' && i + 1 < s.Length ? s[++i] : s[i]);
                return sb.ToString().Trim();
            }

            static void SkipSpace(string s, ref int i)
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            }
        }
    }
}
