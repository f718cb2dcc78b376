// Part of the Xamarin.Forms stand-in: name scopes (x:Name) and FindByName.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);

        void RegisterName(string name, object scopedElement);
    }

    /// <summary>The names of one XAML page, or of one instance of a template.</summary>
    public class NameScope : INameScope
    {
        static readonly ConditionalWeakTable<BindableObject, INameScope> Scopes = new ConditionalWeakTable<BindableObject, INameScope>();
        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public object FindByName(string name) => this.names.TryGetValue(name, out var value) ? value : null;

        void INameScope.RegisterName(string name, object scopedElement)
        {
            if (this.names.ContainsKey(name))
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope", nameof(name));
            this.names[name] = scopedElement;
        }

        public static INameScope GetNameScope(BindableObject bindable) => Scopes.TryGetValue(bindable, out var scope) ? scope : null;

        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            Scopes.Remove(bindable);
            if (value != null)
                Scopes.Add(bindable, value);
        }
    }
}

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        /// <summary>Finds a named object in the nearest name scope of the element or of its parents.</summary>
        public static T FindByName<T>(this Element element, string name)
        {
            for (Element e = element ?? throw new ArgumentNullException(nameof(element)); e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null)
                    return (T)scope.FindByName(name);
            }
            return default(T);
        }
    }
}
