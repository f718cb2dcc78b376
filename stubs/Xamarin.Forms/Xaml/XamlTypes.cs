// Part of the Xamarin.Forms stand-in: the attributes, interfaces and exception of the XAML support.
using System;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Xamarin.Forms
{
    /// <summary>Names the property that an element's XAML content (its child elements or text) sets.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { this.Name = name; }

        public string Name { get; }
    }
}

namespace Xamarin.Forms.Xaml
{
    [Flags]
    public enum XamlCompilationOptions
    {
        Skip = 1 << 0,
        Compile = 1 << 1,
    }

    // AllowMultiple: the build joins a page's halves from several copies, each of which carries the attribute.
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { this.XamlCompilationOptions = xamlCompilationOptions; }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute([CallerFilePath] string filePath = "") { this.FilePath = filePath; }

        public string FilePath { get; }
    }

    /// <summary>Ties an embedded XAML resource to its x:Class (written by the build step for each XAML file).</summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type)
        {
            this.ResourceId = resourceId;
            this.Path = path;
            this.Type = type;
        }

        public string ResourceId { get; set; }

        public string Path { get; set; }

        public Type Type { get; set; }
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }

        object TargetProperty { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(message, innerException)
        {
            this.XmlInfo = xmlInfo;
        }

        public IXmlLineInfo XmlInfo { get; }
    }
}
