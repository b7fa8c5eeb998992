/*
 * Defines three decorative UXML elements drawn with Painter2D in generateVisualContent: corner
 * brackets for a frame, a graduated slider scale with an orange pointer, and a dashed horizontal
 * rule. The frame and the rule ignore picking, so they take no pointer input, and the slider
 * repaints on every value change.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace LighthouseGame
{
    [UxmlElement]
    public partial class OpticalFrame : VisualElement
    {
        public OpticalFrame()
        {
            pickingMode = PickingMode.Ignore;
            generateVisualContent += Draw;
        }

        private void Draw(MeshGenerationContext context)
        {
            var p = context.painter2D;
            // The tab-corners class switches to shorter, thicker brackets.
            bool closeTabs = ClassListContains("tab-corners");
            float len = closeTabs ? 11.5f : 23, edge = closeTabs ? 1.5f : 1;
            float w = contentRect.width, h = contentRect.height;
            p.strokeColor = resolvedStyle.color;
            p.lineWidth = closeTabs ? 3 : 1.5f;
            var corners = new[] { new Vector2(edge, edge), new Vector2(w - edge, edge), new Vector2(edge, h - edge), new Vector2(w - edge, h - edge) };
            foreach (var c in corners)
            {
                // The signs point both arms inward; for example, the top-right corner gets sx = -1
                // and sy = 1, so its arms run left and down.
                float sx = c.x < w / 2 ? 1 : -1, sy = c.y < h / 2 ? 1 : -1;
                p.BeginPath(); p.MoveTo(c + new Vector2(0, sy * len)); p.LineTo(c); p.LineTo(c + new Vector2(sx * len, 0)); p.Stroke();
            }
        }
    }

    [UxmlElement]
    public partial class OpticalSlider : Slider
    {
        private static readonly Color Orange = new Color32(245, 154, 66, 255);

        public OpticalSlider() : base(0, 100, SliderDirection.Horizontal)
        {
            AddToClassList("optical-slider");
            RegisterValueChangedCallback(_ => MarkDirtyRepaint());
            generateVisualContent += Draw;
            RegisterCallback<KeyDownEvent>(evt =>
            {
                if (evt.keyCode != KeyCode.Home && evt.keyCode != KeyCode.End) return;
                value = evt.keyCode == KeyCode.Home ? lowValue : highValue;
                evt.StopPropagation();
            });
        }

        private void Draw(MeshGenerationContext context)
        {
            // Widths of 20 or less leave no room between the 10-pixel insets, so nothing is drawn.
            float w = contentRect.width, h = contentRect.height; if (w <= 20) return;
            var p = context.painter2D;
            float left = 10, right = w - 10, center = h * .5f;
            float valueX = Mathf.Lerp(left, right, Mathf.InverseLerp(lowValue, highValue, value));
            // Short graduations, orange up to the current value, plus longer major marks.
            int minor = Mathf.Max(8, Mathf.RoundToInt((right - left) / 8.6f));
            p.lineWidth = 3.5f;
            // Minor ticks are about 8.6 px apart, with at least 8 intervals. For example, a
            // 300-wide slider spans 280 px, and 280 / 8.6 ≈ 32.6 rounds to 33 intervals, or 34
            // ticks.
            for (int i = 0; i <= minor; i++)
            {
                float x = Mathf.Lerp(left, right, i / (float)minor);
                p.strokeColor = x <= valueX ? Orange : new Color(.83f, .82f, .76f, .42f);
                p.BeginPath(); p.MoveTo(new Vector2(x, center - 5)); p.LineTo(new Vector2(x, center + 5)); p.Stroke();
            }
            p.lineWidth = 1.3f; p.strokeColor = new Color(.96f, .94f, .86f, .75f);
            // Eight major marks split the span into seven equal parts, whatever the value range.
            for (int i = 0; i <= 7; i++)
            {
                float x = Mathf.Lerp(left, right, i / 7f);
                p.BeginPath(); p.MoveTo(new Vector2(x, center - 11)); p.LineTo(new Vector2(x, center + 11)); p.Stroke();
            }
            // The pointer is a downward triangle 20 px wide whose tip sits on the top end of the
            // minor ticks, at center - 5.
            p.fillColor = Orange; p.BeginPath(); p.MoveTo(new Vector2(valueX - 10, center - 24)); p.LineTo(new Vector2(valueX + 10, center - 24)); p.LineTo(new Vector2(valueX, center - 5)); p.ClosePath(); p.Fill();
        }
    }

    [UxmlElement]
    public partial class MenuRule : VisualElement
    {
        public MenuRule()
        {
            pickingMode = PickingMode.Ignore;
            generateVisualContent += context =>
            {
                var p = context.painter2D; p.lineWidth = 1; p.strokeColor = resolvedStyle.color;
                // Dashes are 2 px long, one every 5 px, along y = 0.5, so a 1-pixel stroke is
                // centred on a pixel row; the last dash is cut at the width.
                for (float x = 0; x < contentRect.width; x += 5)
                {
                    p.BeginPath(); p.MoveTo(new Vector2(x, .5f)); p.LineTo(new Vector2(Mathf.Min(x + 2, contentRect.width), .5f)); p.Stroke();
                }
            };
        }
    }
}
