// Part of the Xamarin.Forms stand-in: the markup extensions that XAML names ({StaticResource}, {Binding}, {x:Static} ...).
using System;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    [ContentProperty("Key")]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        /// <summary>
        /// Outside this loader, which must supply its own XamlServiceProvider, the call throws
        /// InvalidOperationException in this stub, unlike Xamarin.Forms, whose extension reads the
        /// services it needs from any IServiceProvider.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) => XamlServiceProvider.Of(serviceProvider).FindResource(this.Key);
    }

    [ContentProperty("Key")]
    public sealed class DynamicResourceExtension : IMarkupExtension<DynamicResource>
    {
        public string Key { get; set; }

        public DynamicResource ProvideValue(IServiceProvider serviceProvider) => new DynamicResource(this.Key);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this.ProvideValue(serviceProvider);
    }

    [ContentProperty("Path")]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = ".";

        public BindingMode Mode { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public string StringFormat { get; set; }

        public object Source { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider) =>
            new Binding(this.Path, this.Mode, this.Converter, this.ConverterParameter, this.StringFormat, this.Source);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this.ProvideValue(serviceProvider);
    }

    /// <summary>{x:Static prefix:Type.Member}: a static field, constant or property.</summary>
    [ContentProperty("Member")]
    public sealed class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var xaml = XamlServiceProvider.Of(serviceProvider);
            int dot = this.Member?.LastIndexOf('.') ?? -1;
            if (dot <= 0) throw new FormatException($"x:Static needs Type.Member, not \"{this.Member}\"");
            var type = xaml.ResolveTypeName(this.Member.Substring(0, dot));
            var name = this.Member.Substring(dot + 1);
            var field = type.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            if (field != null) return field.GetValue(null);
            var property = type.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            if (property != null) return property.GetValue(null);
            throw new ArgumentException($"x:Static: {type.FullName} has no static member {name}");
        }
    }

    /// <summary>{x:Reference name}: an object named in the page (also from inside its templates).</summary>
    [ContentProperty("Name")]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider) => XamlServiceProvider.Of(serviceProvider).FindName(this.Name);
    }

    [ContentProperty("TypeName")]
    public sealed class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }

        public Type ProvideValue(IServiceProvider serviceProvider) => XamlServiceProvider.Of(serviceProvider).ResolveTypeName(this.TypeName);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this.ProvideValue(serviceProvider);
    }

    public sealed class NullExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => null;
    }

    /// <summary>{OnPlatform iOS=…, Android=…, WinPhone=…, Default=…}: the value for the running platform, converted to the target's type.</summary>
    public sealed class OnPlatformExtension : IMarkupExtension
    {
        public object Default { get; set; }

        public object Android { get; set; }

        public object iOS { get; set; }

        public object WinPhone { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var platform = Device.RuntimePlatform;
            // In this stub the WinPhone value also serves UWP. Xamarin.Forms's OnPlatformExtension
            // has no WinPhone property; it has separate properties for UWP and for other platforms
            // such as macOS, GTK, Tizen and WPF.
            var value = platform == Device.Android ? this.Android : platform == Device.iOS ? this.iOS
                : platform == Device.UWP || platform == "WinPhone" ? this.WinPhone : null;
            return XamlServiceProvider.Of(serviceProvider).Convert(value ?? this.Default);
        }
    }

    /// <summary>The app's {Color R=…, G=…, B=…, A=…} form, components 0–255.</summary>
    public sealed class ColorExtension : IMarkupExtension<Color>
    {
        public int R { get; set; }

        public int G { get; set; }

        public int B { get; set; }

        public int A { get; set; } = 255;

        public Color ProvideValue(IServiceProvider serviceProvider) => Color.FromRgba(this.R, this.G, this.B, this.A);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this.ProvideValue(serviceProvider);
    }
}
