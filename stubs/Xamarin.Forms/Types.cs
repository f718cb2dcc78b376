// Part of the Xamarin.Forms stand-in: value types (Color, Thickness, GridLength, LayoutOptions, Rectangle, Font, Keyboard) and image sources.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color : IEquatable<Color>
    {
        readonly bool _isDefault;

        Color(double r, double g, double b, double a, bool isDefault)
        {
            this.R = Clamp(r);
            this.G = Clamp(g);
            this.B = Clamp(b);
            this.A = Clamp(a);
            this._isDefault = isDefault;
        }

        public Color(double r, double g, double b, double a) : this(r, g, b, a, false) { }
        public Color(double r, double g, double b) : this(r, g, b, 1, false) { }
        public Color(double value) : this(value, value, value, 1, false) { }

        /// <summary>
        /// No Hue, Saturation or Luminosity, and no FromHsla, WithHue or MultiplyAlpha, all of
        /// which the Xamarin.Forms Color has.
        /// </summary>
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => this._isDefault;

        public static Color Default => new Color(-1, -1, -1, -1, true);

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

        /// <summary>#RGB, #ARGB, #RRGGBB or #AARRGGBB (the # is optional); anything else gives Default.</summary>
        public static Color FromHex(string hex)
        {
            hex = hex?.Trim().TrimStart('#');
            if (string.IsNullOrEmpty(hex) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _)) return Default;
            int Digit(int i) => Convert.ToInt32(hex.Substring(i, 1), 16) * 17;
            int Pair(int i) => Convert.ToInt32(hex.Substring(i, 2), 16);
            switch (hex.Length)
            {
                case 3: return FromRgb(Digit(0), Digit(1), Digit(2));
                case 4: return FromRgba(Digit(1), Digit(2), Digit(3), Digit(0));
                case 6: return FromRgb(Pair(0), Pair(2), Pair(4));
                case 8: return FromRgba(Pair(2), Pair(4), Pair(6), Pair(0));
                default: return Default;
            }
        }

        public string ToHex()
        {
            int ToByte(double v) => (int)Math.Round(v * 255);
            return $"#{ToByte(this.A):X2}{ToByte(this.R):X2}{ToByte(this.G):X2}{ToByte(this.B):X2}";
        }

        /// <summary>
        /// Only these nine named colors; Xamarin.Forms defines the full set of web color names.
        /// </summary>
        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Yellow = FromRgb(255, 255, 0);

        public static implicit operator Color(System.Drawing.Color color)
            => color.IsEmpty ? Default : FromRgba(color.R, color.G, color.B, color.A);

        public static implicit operator System.Drawing.Color(Color color)
        {
            if (color.IsDefault) return System.Drawing.Color.Empty;
            int ToByte(double v) => (int)Math.Round(v * 255);
            return System.Drawing.Color.FromArgb(ToByte(color.A), ToByte(color.R), ToByte(color.G), ToByte(color.B));
        }

        public bool Equals(Color other) => this._isDefault == other._isDefault && (this._isDefault || (this.R == other.R && this.G == other.G && this.B == other.B && this.A == other.A));
        public override bool Equals(object obj) => obj is Color c && this.Equals(c);
        public override int GetHashCode() => this._isDefault ? -1 : (this.R, this.G, this.B, this.A).GetHashCode();
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        /// <summary>
        /// Gives "#AARRGGBB" here, or "[Color: Default]" for the default color; Xamarin.Forms
        /// instead prints "[Color: A=…, R=…, G=…, B=…, Hue=…, Saturation=…, Luminosity=…]".
        /// </summary>
        public override string ToString() => this._isDefault ? "[Color: Default]" : this.ToHex();
    }

    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { this.Left = left; this.Top = top; this.Right = right; this.Bottom = bottom; }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double HorizontalThickness => this.Left + this.Right;
        public double VerticalThickness => this.Top + this.Bottom;

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

        public bool Equals(Thickness other) => this.Left == other.Left && this.Top == other.Top && this.Right == other.Right && this.Bottom == other.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && this.Equals(t);
        public override int GetHashCode() => (this.Left, this.Top, this.Right, this.Bottom).GetHashCode();
        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
        public override string ToString() => $"{this.Left}, {this.Top}, {this.Right}, {this.Bottom}";
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength : IEquatable<GridLength>
    {
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);

        public GridLength(double value) : this(value, GridUnitType.Absolute) { }

        public GridLength(double value, GridUnitType type)
        {
            if (value < 0 || double.IsNaN(value)) throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
            this.Value = value;
            this.GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => this.GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => this.GridUnitType == GridUnitType.Auto;
        public bool IsStar => this.GridUnitType == GridUnitType.Star;

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

        public bool Equals(GridLength other) => this.Value == other.Value && this.GridUnitType == other.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && this.Equals(g);
        public override int GetHashCode() => (this.Value, this.GridUnitType).GetHashCode();
        public override string ToString() => $"{this.Value}.{this.GridUnitType}";
    }

    public enum LayoutAlignment { Start = 0, Center = 1, End = 2, Fill = 3 }

    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public LayoutOptions(LayoutAlignment alignment, bool expands) { this.Alignment = alignment; this.Expands = expands; }

        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public bool Equals(LayoutOptions other) => this.Alignment == other.Alignment && this.Expands == other.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions o && this.Equals(o);
        public override int GetHashCode() => ((int)this.Alignment, this.Expands).GetHashCode();
        public override string ToString() => this.Alignment + (this.Expands ? "AndExpand" : "");
    }

    /// <summary>
    /// Only the coordinates, the edges and equality; Xamarin.Forms also offers Size, Location,
    /// Center, Contains, IntersectsWith, Intersect, Inflate and Offset.
    /// </summary>
    public struct Rectangle : IEquatable<Rectangle>
    {
        public Rectangle(double x, double y, double width, double height) { this.X = x; this.Y = y; this.Width = width; this.Height = height; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left => this.X;
        public double Top => this.Y;
        public double Right => this.X + this.Width;
        public double Bottom => this.Y + this.Height;

        public bool Equals(Rectangle other) => this.X == other.X && this.Y == other.Y && this.Width == other.Width && this.Height == other.Height;
        public override bool Equals(object obj) => obj is Rectangle r && this.Equals(r);
        public override int GetHashCode() => (this.X, this.Y, this.Width, this.Height).GetHashCode();
        public static bool operator ==(Rectangle a, Rectangle b) => a.Equals(b);
        public static bool operator !=(Rectangle a, Rectangle b) => !a.Equals(b);
        public override string ToString() => $"{{X={this.X} Y={this.Y} Width={this.Width} Height={this.Height}}}";
    }

    public enum NamedSize { Default = 0, Micro = 1, Small = 2, Medium = 3, Large = 4, Body = 5, Header = 6, Title = 7, Subtitle = 8, Caption = 9 }

    public struct Font : IEquatable<Font>
    {
        public string FontFamily { get; private set; }
        public double FontSize { get; private set; }
        public NamedSize NamedSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }
        public bool IsDefault => this.FontFamily == null && this.FontSize == 0 && this.NamedSize == NamedSize.Default && this.FontAttributes == FontAttributes.None;
        public bool UseNamedSize => this.FontSize <= 0;

        public static Font Default => default(Font);

        public Font WithAttributes(FontAttributes attributes) => new Font { FontFamily = this.FontFamily, FontSize = this.FontSize, NamedSize = this.NamedSize, FontAttributes = attributes };

        public static Font OfSize(string name, double size) => new Font { FontFamily = name, FontSize = size };
        public static Font OfSize(string name, NamedSize size) => new Font { FontFamily = name, NamedSize = size };
        public static Font SystemFontOfSize(double size) => new Font { FontSize = size };
        public static Font SystemFontOfSize(NamedSize size) => new Font { NamedSize = size };
        public static Font SystemFontOfSize(double size, FontAttributes attributes) => new Font { FontSize = size, FontAttributes = attributes };
        public static Font SystemFontOfSize(NamedSize size, FontAttributes attributes) => new Font { NamedSize = size, FontAttributes = attributes };

        public bool Equals(Font other) => this.FontFamily == other.FontFamily && this.FontSize == other.FontSize && this.NamedSize == other.NamedSize && this.FontAttributes == other.FontAttributes;
        public override bool Equals(object obj) => obj is Font f && this.Equals(f);
        public override int GetHashCode() => (this.FontFamily, this.FontSize, this.NamedSize, this.FontAttributes).GetHashCode();
        public static bool operator ==(Font a, Font b) => a.Equals(b);
        public static bool operator !=(Font a, Font b) => !a.Equals(b);
        public override string ToString() => $"FontFamily: {this.FontFamily}, FontSize: {(this.UseNamedSize ? this.NamedSize.ToString() : this.FontSize.ToString(CultureInfo.InvariantCulture))}, FontAttributes: {this.FontAttributes}";
    }

    /// <summary>The kind of on-screen keyboard an input view asks for; ToString gives its name.</summary>
    public class Keyboard
    {
        readonly string _name;

        internal Keyboard(string name) { this._name = name; }

        /// <summary>
        /// Only Default, Email and Numeric; Xamarin.Forms also has Chat, Plain, Telephone, Text and
        /// Url, plus Create with KeyboardFlags.
        /// </summary>
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");

        public override string ToString() => this._name;
    }

    public abstract class ImageSource : Element
    {
        protected ImageSource() { }

        public virtual bool IsEmpty => false;

        /// <summary>
        /// Only file and URI sources; Xamarin.Forms also has FromStream and FromResource.
        /// </summary>
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        public static ImageSource FromUri(Uri uri)
        {
            if (!uri.IsAbsoluteUri) throw new ArgumentException("uri is relative");
            return new UriImageSource { Uri = uri };
        }

        public static implicit operator ImageSource(string source)
            => source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);

        public static implicit operator ImageSource(Uri uri)
        {
            if (uri == null) return null;
            if (!uri.IsAbsoluteUri) throw new ArgumentException("uri is relative");
            return FromUri(uri);
        }
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create("File", typeof(string), typeof(FileImageSource), default(string));

        public string File { get => (string)this.GetValue(FileProperty); set => this.SetValue(FileProperty, value); }
        public override bool IsEmpty => string.IsNullOrEmpty(this.File);

        public static implicit operator FileImageSource(string file) => (FileImageSource)FromFile(file);
        public static implicit operator string(FileImageSource file) => file?.File;

        public override string ToString() => "File: " + this.File;
    }

    public sealed class UriImageSource : ImageSource
    {
        /// <summary>
        /// Only the Uri is stored; there is no CachingEnabled or CacheValidity as in Xamarin.Forms.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(Uri), typeof(UriImageSource), default(Uri));

        public Uri Uri { get => (Uri)this.GetValue(UriProperty); set => this.SetValue(UriProperty, value); }
        public override bool IsEmpty => this.Uri == null;

        public override string ToString() => "Uri: " + this.Uri;
    }
}
