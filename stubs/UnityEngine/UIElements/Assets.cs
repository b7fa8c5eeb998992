// Stand-in for Unity's UI Toolkit: the assets that Resources.Load reads (VisualTreeAsset from
// .uxml, built into elements with System.Xml; StyleSheet from .uss and ThemeStyleSheet from .tss,
// kept and used only for display: none; VectorImage from a placeholder .svg) and [UxmlElement].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    // Marks a script's element for UXML; the stand-in finds such elements by class name.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class UxmlElementAttribute : Attribute { }

    public class VectorImage : ScriptableObject
    {
        internal static readonly string[] ResourceExtensions = { ".svg" };
        /// <summary>
        /// The path is never read: each .svg gives an empty VectorImage, while Unity's VectorImage
        /// holds the imported vector geometry.
        /// </summary>
        internal static VectorImage FromResourceFile(string path) => new();
    }

    public class StyleSheet : ScriptableObject
    {
        internal static readonly string[] ResourceExtensions = { ".uss" };
        // Classes named alone in a rule (".hidden { display: none; }") that sets display: none.
        private readonly HashSet<string> m_HiddenClasses = new();

        internal static StyleSheet FromResourceFile(string path) => Read(new StyleSheet(), path);

        internal static T Read<T>(T sheet, string path) where T : StyleSheet
        {
            string text = Regex.Replace(File.ReadAllText(path), @"/\*.*?\*/", "", RegexOptions.Singleline);
            text = Regex.Replace(text, @"@[^;{]*;", "");
            foreach (Match rule in Regex.Matches(text, @"([^{}]+)\{([^{}]*)\}"))
            {
                if (!Regex.IsMatch(rule.Groups[2].Value, @"(^|[;\s])display\s*:\s*none\b")) continue;
                // Only a lone class selector counts: in ".a, Label.b, .c .d { display: none; }"
                // just a is kept, while Unity's USS also applies compound and descendant
                // selectors.
                foreach (string selector in rule.Groups[1].Value.Split(','))
                    if (Regex.IsMatch(selector.Trim(), @"^\.[A-Za-z_][\w-]*$")) sheet.m_HiddenClasses.Add(selector.Trim()[1..]);
            }
            return sheet;
        }

        internal bool Hides(List<string> classes)
        {
            if (m_HiddenClasses.Count == 0) return false;
            foreach (string c in classes)
                if (m_HiddenClasses.Contains(c)) return true;
            return false;
        }
    }

    public class ThemeStyleSheet : StyleSheet
    {
        internal new static readonly string[] ResourceExtensions = { ".tss" };
        internal new static ThemeStyleSheet FromResourceFile(string path) => Read(new ThemeStyleSheet(), path);
    }

    public class VisualTreeAsset : ScriptableObject
    {
        internal static readonly string[] ResourceExtensions = { ".uxml" };
        private static readonly Dictionary<string, Type> s_Types = new();
        private XElement m_Root;

        internal static VisualTreeAsset FromResourceFile(string path)
        {
            try { return new VisualTreeAsset { m_Root = XDocument.Load(path).Root }; }
            catch (XmlException exception)
            {
                Debug.LogError($"Invalid UXML in {path}: {exception.Message}");
                return null;
            }
        }

        public TemplateContainer CloneTree()
        {
            var container = new TemplateContainer();
            CloneTree(container);
            return container;
        }

        public void CloneTree(VisualElement target)
        {
            if (target is null) throw new ArgumentNullException(nameof(target));
            foreach (XElement child in m_Root.Elements()) Build(child, target);
        }

        // Style and Template elements are skipped (sheets are added by the scripts).
        private void Build(XElement x, VisualElement parent)
        {
            // An Instance element is not expanded from its Template as in Unity; it goes to Create
            // like any other tag and, with no matching type, becomes an empty VisualElement.
            if (x.Name.LocalName is "Style" or "Template") return;
            VisualElement element = Create(x);
            Apply(element, x);
            parent.Add(element);
            foreach (XElement child in x.Elements()) Build(child, element);
        }

        private VisualElement Create(XElement x)
        {
            string kind = x.Name.LocalName;
            switch (kind)
            {
                case "VisualElement": return new VisualElement();
                case "TextElement": return new TextElement();
                case "Label": return new Label();
                case "Button": return new Button();
                case "Image": return new Image();
                case "Slider": return new Slider();
                case "Toggle": return new Toggle();
                case "ScrollView": return new ScrollView();
                case "TemplateContainer": return new TemplateContainer();
            }
            Type type = FindType(kind, x.Name.NamespaceName);
            if (type is null)
            {
                Debug.LogWarning($"UXML {name}: no element type '{kind}'; a VisualElement stands in for it.");
                return new VisualElement();
            }
            try { return (VisualElement)Activator.CreateInstance(type); }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception);
                return new VisualElement();
            }
        }

        // The project's own elements: a VisualElement type with a parameterless constructor, by full
        // name ("LighthouseGame.OpticalSlider") or by class name, the XML namespace breaking ties.
        private static Type FindType(string kind, string xmlNamespace)
        {
            string key = xmlNamespace + "|" + kind;
            if (s_Types.TryGetValue(key, out Type cached)) return cached;
            Type found = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly != typeof(VisualElement).Assembly && !assembly.GetReferencedAssemblies().Any(a => a.Name == "UnityEngine")) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException exception) { types = exception.Types.Where(t => t is not null).ToArray(); }
                foreach (Type t in types)
                {
                    if (t.IsAbstract || !typeof(VisualElement).IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) is null) continue;
                    if (t.FullName == kind) return s_Types[key] = t;
                    if (t.Name == kind && (found is null || t.Namespace == xmlNamespace)) found = t;
                }
            }
            return s_Types[key] = found;
        }

        // UXML attributes: name, class, text, tooltip, focusable, tabindex, picking-mode, enabled,
        // style (inline), label (Slider, Toggle), value (Toggle), and low-value, high-value, value,
        // page-size, direction (Slider). Others are ignored.
        private void Apply(VisualElement e, XElement x)
        {
            foreach (XAttribute a in x.Attributes())
            {
                if (a.IsNamespaceDeclaration) continue;
                string v = a.Value;
                try
                {
                    switch (a.Name.LocalName)
                    {
                        case "name": e.name = v; break;
                        case "class":
                            foreach (string c in v.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c);
                            break;
                        case "text":
                            if (e is TextElement textElement) textElement.text = v;
                            else if (e is Toggle textToggle) textToggle.text = v;
                            break;
                        case "tooltip": e.tooltip = v; break;
                        case "focusable": e.focusable = bool.Parse(v); break;
                        case "tabindex": e.tabIndex = int.Parse(v, CultureInfo.InvariantCulture); break;
                        case "picking-mode": e.pickingMode = Enum.Parse<PickingMode>(v, true); break;
                        case "enabled": e.SetEnabled(bool.Parse(v)); break;
                        case "style": ApplyInline(e.style, v); break;
                        case "label":
                            if (e is Slider labelSlider) labelSlider.SetLabel(v);
                            else if (e is Toggle labelToggle) labelToggle.SetLabel(v);
                            break;
                        case "value" when e is Toggle toggle: toggle.SetValueWithoutNotify(bool.Parse(v)); break;
                        case "page-size" when e is Slider slider: slider.pageSize = Number(v); break;
                        // SliderDirection has only Horizontal here, so direction="Vertical", which
                        // Unity accepts, fails to parse and is logged and ignored.
                        case "direction" when e is Slider slider: slider.m_Direction = Enum.Parse<SliderDirection>(v, true); break;
                    }
                }
                catch (Exception exception) when (exception is FormatException or ArgumentException or OverflowException)
                {
                    Debug.LogWarning($"UXML {name}: attribute {a.Name.LocalName}=\"{v}\" ignored ({exception.Message})");
                }
            }
            if (e is not Slider range) return;
            // The range before the value, so the value is not clamped to the default range.
            try
            {
                if (x.Attribute("low-value") is { } low) range.lowValue = Number(low.Value);
                if (x.Attribute("high-value") is { } high) range.highValue = Number(high.Value);
                if (x.Attribute("value") is { } value) range.SetValueWithoutNotify(Number(value.Value));
            }
            catch (FormatException exception) { Debug.LogWarning($"UXML {name}: slider range ignored ({exception.Message})"); }
        }

        private static float Number(string v) => float.Parse(v.Trim().Replace("px", "").TrimEnd('%'), CultureInfo.InvariantCulture);

        private static StyleLength LengthOf(string v) =>
            v.Trim() == "auto" ? StyleKeyword.Auto
            : v.Trim().EndsWith("%") ? new StyleLength(Length.Percent(Number(v)), StyleKeyword.Undefined)
            : new StyleLength(Number(v));

        // An inline style attribute: display, opacity and the lengths that IStyle holds.
        private static void ApplyInline(IStyle style, string text)
        {
            foreach (string declaration in text.Split(';'))
            {
                int colon = declaration.IndexOf(':');
                if (colon < 0) continue;
                string property = declaration[..colon].Trim(), v = declaration[(colon + 1)..].Trim();
                // Any other property, such as color or margin-left, is passed over silently; Unity
                // applies every USS property in an inline style.
                switch (property)
                {
                    case "display": style.display = v == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
                    case "opacity": style.opacity = Number(v); break;
                    case "left": style.left = LengthOf(v); break;
                    case "top": style.top = LengthOf(v); break;
                    case "right": style.right = LengthOf(v); break;
                    case "bottom": style.bottom = LengthOf(v); break;
                    case "width": style.width = LengthOf(v); break;
                    case "height": style.height = LengthOf(v); break;
                    case "max-width": style.maxWidth = LengthOf(v); break;
                    case "min-height": style.minHeight = LengthOf(v); break;
                    case "margin-top": style.marginTop = LengthOf(v); break;
                    case "margin-bottom": style.marginBottom = LengthOf(v); break;
                    case "padding-left": style.paddingLeft = LengthOf(v); break;
                    case "padding-right": style.paddingRight = LengthOf(v); break;
                    case "padding-top": style.paddingTop = LengthOf(v); break;
                    case "padding-bottom": style.paddingBottom = LengthOf(v); break;
                    case "font-size": style.fontSize = LengthOf(v); break;
                }
            }
        }
    }
}
