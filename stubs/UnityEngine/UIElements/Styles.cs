// Stand-in for Unity's UI Toolkit: inline styles, the style value types and the resolved style.
using UnityEngine.TextCore.Text;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Unity's StyleKeyword also has None and Initial; only Undefined, Null and Auto exist here.
    /// </summary>
    public enum StyleKeyword { Undefined, Null, Auto }
    public enum DisplayStyle { Flex, None }
    public enum PickingMode { Position, Ignore }
    internal enum LengthUnit { Pixel, Percent }

    public struct Length
    {
        public float value { get; }
        internal LengthUnit unit { get; }

        public Length(float value) : this(value, LengthUnit.Pixel) { }
        internal Length(float value, LengthUnit unit) { this.value = value; this.unit = unit; }

        public static Length Percent(float value) => new(value, LengthUnit.Percent);

        // Pixels, or a percentage of the given size.
        internal float Resolve(float size) => unit == LengthUnit.Percent ? size * value / 100f : value;
    }

    public struct StyleLength
    {
        public Length value { get; }
        public StyleKeyword keyword { get; }

        /// <summary>
        /// Unlike Unity, there is no public constructor or implicit conversion from a Length, so a
        /// Length.Percent value can be given only through the internal constructor.
        /// </summary>
        public StyleLength(float v) : this(new Length(v), StyleKeyword.Undefined) { }
        public StyleLength(StyleKeyword keyword) : this(default, keyword) { }
        internal StyleLength(Length value, StyleKeyword keyword) { this.value = value; this.keyword = keyword; }

        internal bool IsSet => keyword == StyleKeyword.Undefined;

        public static implicit operator StyleLength(float v) => new(v);
        public static implicit operator StyleLength(StyleKeyword keyword) => new(keyword);
    }

    public struct StyleFloat
    {
        public float value { get; }
        public StyleKeyword keyword { get; }

        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        /// <summary>
        /// This constructor is internal and there is no conversion from StyleKeyword, unlike Unity,
        /// where StyleFloat, StyleEnum, StyleScale, StyleRotate, StyleTransformOrigin and
        /// StyleFontDefinition take a keyword publicly and convert from one implicitly.
        /// </summary>
        internal StyleFloat(StyleKeyword keyword) { value = 0f; this.keyword = keyword; }

        public static implicit operator StyleFloat(float v) => new(v);
    }

    public struct StyleEnum<T> where T : struct
    {
        public T value { get; }
        public StyleKeyword keyword { get; }

        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        internal StyleEnum(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public static implicit operator StyleEnum<T>(T v) => new(v);
    }

    public struct Scale
    {
        internal Vector3 value { get; }
        public Scale(Vector3 scale) { value = scale; }
    }

    public struct Angle
    {
        internal float value { get; }
        public Angle(float value) { this.value = value; }
        public static implicit operator Angle(float value) => new(value);
    }

    public struct Rotate
    {
        internal Angle angle { get; }
        public Rotate(Angle angle) { this.angle = angle; }
    }

    public struct TransformOrigin
    {
        internal Length x { get; }
        internal Length y { get; }
        internal float z { get; }
        public TransformOrigin(Length x, Length y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct FontDefinition
    {
        internal FontAsset fontAsset { get; private set; }
        internal Font font { get; private set; }

        public static FontDefinition FromSDFFont(FontAsset f) => new() { fontAsset = f };
        public static FontDefinition FromFont(Font f) => new() { font = f };
    }

    public struct StyleScale
    {
        public Scale value { get; }
        public StyleKeyword keyword { get; }
        /// <summary>
        /// Unlike Unity, neither StyleScale nor StyleRotate converts implicitly from its value
        /// type.
        /// </summary>
        public StyleScale(Scale v) { value = v; keyword = StyleKeyword.Undefined; }
        internal StyleScale(StyleKeyword keyword) { value = default; this.keyword = keyword; }
    }

    public struct StyleRotate
    {
        public Rotate value { get; }
        public StyleKeyword keyword { get; }
        public StyleRotate(Rotate v) { value = v; keyword = StyleKeyword.Undefined; }
        internal StyleRotate(StyleKeyword keyword) { value = default; this.keyword = keyword; }
    }

    public struct StyleTransformOrigin
    {
        public TransformOrigin value { get; }
        public StyleKeyword keyword { get; }
        public StyleTransformOrigin(TransformOrigin v) { value = v; keyword = StyleKeyword.Undefined; }
        internal StyleTransformOrigin(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public static implicit operator StyleTransformOrigin(TransformOrigin v) => new(v);
    }

    public struct StyleFontDefinition
    {
        public FontDefinition value { get; }
        public StyleKeyword keyword { get; }
        public StyleFontDefinition(FontDefinition v) { value = v; keyword = StyleKeyword.Undefined; }
        internal StyleFontDefinition(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public static implicit operator StyleFontDefinition(FontDefinition v) => new(v);
    }

    public interface IStyle
    {
        /// <summary>
        /// Only a subset of Unity's IStyle properties is declared; there is, for example, no color,
        /// no left or right margin and no border width.
        /// </summary>
        StyleEnum<DisplayStyle> display { get; set; }
        StyleFloat opacity { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength maxWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength fontSize { get; set; }
        StyleScale scale { get; set; }
        StyleRotate rotate { get; set; }
        StyleTransformOrigin transformOrigin { get; set; }
        StyleFontDefinition unityFontDefinition { get; set; }
    }

    // An element's inline style: every value starts as StyleKeyword.Null (not set).
    internal sealed class InlineStyle : IStyle
    {
        private static readonly StyleLength Unset = StyleKeyword.Null;

        public StyleEnum<DisplayStyle> display { get; set; } = new(StyleKeyword.Null);
        public StyleFloat opacity { get; set; } = new(StyleKeyword.Null);
        public StyleLength left { get; set; } = Unset;
        public StyleLength top { get; set; } = Unset;
        public StyleLength right { get; set; } = Unset;
        public StyleLength bottom { get; set; } = Unset;
        public StyleLength width { get; set; } = Unset;
        public StyleLength height { get; set; } = Unset;
        public StyleLength maxWidth { get; set; } = Unset;
        public StyleLength minHeight { get; set; } = Unset;
        public StyleLength marginTop { get; set; } = Unset;
        public StyleLength marginBottom { get; set; } = Unset;
        public StyleLength paddingLeft { get; set; } = Unset;
        public StyleLength paddingRight { get; set; } = Unset;
        public StyleLength paddingTop { get; set; } = Unset;
        public StyleLength paddingBottom { get; set; } = Unset;
        public StyleLength fontSize { get; set; } = Unset;
        public StyleScale scale { get; set; } = new(StyleKeyword.Null);
        public StyleRotate rotate { get; set; } = new(StyleKeyword.Null);
        public StyleTransformOrigin transformOrigin { get; set; } = new(StyleKeyword.Null);
        public StyleFontDefinition unityFontDefinition { get; set; } = new(StyleKeyword.Null);
    }

    public interface IResolvedStyle
    {
        Color color { get; }
        DisplayStyle display { get; }
        float width { get; }
        float height { get; }
    }
}
