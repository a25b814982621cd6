// The phone platform stand-in's renderer (what Silverlight's compositor does, much simplified), on
// SkiaSharp: walks the element tree (UIElement.LogicalChildren) with each element's LayoutSlot,
// RenderTransform, Opacity, Visibility and Clip, and draws backgrounds, borders, images, shapes and
// text. Used by WriteableBitmap(element, transform)/Render and by the shell's page snapshot (SavePng).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Layout;
using SkiaSharp;
using Matrix = System.Windows.Media.Matrix;
using Path = System.Windows.Shapes.Path;

namespace Rendering
{
    public static partial class PageRenderer
    {
        /// <summary>Lays the tree out at width x height and writes a PNG of it (black behind, open popups on top).</summary>
        public static void SavePng(UIElement root, double width, double height, string file)
        {
            LayoutManager.Arrange(root, width, height);
            int w = Math.Max(1, (int)Math.Ceiling(width)), h = Math.Max(1, (int)Math.Ceiling(height));
            using var bmp = new SKBitmap(new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Premul));
            using (var canvas = new SKCanvas(bmp))
            {
                canvas.Clear(SKColors.Black);
                var r = new Renderer(canvas);
                r.Draw(root, null);
                foreach (var p in Popup.OpenPopups.ToList()) if (p.parent == null && p != root) r.Draw(p, null);
                r.DrawDeferred();
            }
            using var img = SKImage.FromBitmap(bmp);
            using var data = img.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(file, data.ToArray());
        }

        /// <summary>Draws an element at the canvas's origin, through transform instead of its own placement (as WriteableBitmap does).</summary>
        internal static void DrawDetached(SKCanvas canvas, UIElement element, Transform transform)
        {
            var r = new Renderer(canvas);
            r.Draw(element, transform?.Value ?? Matrix.Identity);
            r.DrawDeferred();
        }

        /// <summary>Lays out the tree holding an element if it was not (or its top's Width/Height changed): at the top's Width/Height, else the size it wants.</summary>
        internal static void EnsureArranged(UIElement element)
        {
            var root = element;
            while (root.parent is UIElement u) root = u;
            var fe = root as FrameworkElement;
            double w = fe == null ? double.NaN : fe.Width, h = fe == null ? double.NaN : fe.Height;
            if (root.layoutRootSize is Size s && (double.IsNaN(w) || w == s.Width) && (double.IsNaN(h) || h == s.Height)) { LayoutManager.Update(root); return; }
            if (double.IsNaN(w) || double.IsNaN(h))
            {
                root.Measure(new Size(double.IsNaN(w) ? double.PositiveInfinity : w, double.IsNaN(h) ? double.PositiveInfinity : h));
                if (double.IsNaN(w)) w = root.DesiredSize.Width;
                if (double.IsNaN(h)) h = root.DesiredSize.Height;
            }
            LayoutManager.Arrange(root, w, h);
        }

        internal static SKMatrix ToSk(Matrix m)
        {
            return new SKMatrix((float)m.M11, (float)m.M21, (float)m.OffsetX, (float)m.M12, (float)m.M22, (float)m.OffsetY, 0, 0, 1);
        }

        sealed class Renderer
        {
            readonly SKCanvas c;
            readonly List<(SKMatrix, Popup)> deferred = new List<(SKMatrix, Popup)>();
            bool drawingDeferred;

            internal Renderer(SKCanvas canvas) { c = canvas; }

            internal void DrawDeferred()
            {
                drawingDeferred = true;
                for (int i = 0; i < deferred.Count; i++)
                {
                    c.Save();
                    c.SetMatrix(deferred[i].Item1);
                    Draw(deferred[i].Item2, Matrix.Identity);
                    c.Restore();
                }
            }

            /// <summary>Draws e and its children; placement replaces e's own LayoutSlot offset and RenderTransform when given.</summary>
            internal void Draw(UIElement e, Matrix? placement)
            {
                if (e.Visibility != Visibility.Visible || e.Opacity <= 0) return;
                if (e is Popup pop)
                {
                    if (!pop.IsOpen) return;
                    if (!drawingDeferred && placement == null)
                    {
                        c.Save(); c.Concat(ToSk(e.LocalToParent())); deferred.Add((c.TotalMatrix, pop)); c.Restore();
                        return;
                    }
                }
                double w = e.actualWidth, h = e.actualHeight;
                int saved = c.Save();
                var m = ToSk(placement ?? e.LocalToParent());
                c.Concat(m);
                // Only Opacity is applied, as one layer over the element and its children;
                // UIElement.OpacityMask, which Silverlight also renders, is never read by this
                // renderer.
                if (e.Opacity < 1) c.SaveLayer(new SKPaint { Color = SKColors.White.WithAlpha((byte)Math.Round(255 * e.Opacity)) });
                if (e.Clip != null) { using var cp = GeometryPath(e.Clip); c.ClipPath(cp, SKClipOperation.Intersect, true); }
                if (e is ScrollViewer) c.ClipRect(new SKRect(0, 0, (float)w, (float)h));
                DrawSelf(e, w, h);
                foreach (var child in e.LogicalChildren.Where(x => x != null).OrderBy(x => Canvas.GetZIndex(x)).ToList()) Draw(child, null);
                c.RestoreToCount(saved);
            }

            void DrawSelf(UIElement e, double w, double h)
            {
                var box = new SKRect(0, 0, (float)w, (float)h);
                switch (e)
                {
                    case Panel p: Fill(p.Background, box, null); break;
                    case Border b: DrawBox(b.Background, b.BorderBrush, b.BorderThickness, b.CornerRadius, box); break;
                    case Image img: DrawImage(img.Source as BitmapSource, img.Stretch, box, null, true); break;
                    case Microsoft.Phone.Controls.DrawingSurface ds when ds.ContentProvider is Windows.Phone.Graphics.Interop.IDrawingSurfaceContentProvider p: DrawImage(p.Frame, Stretch.UniformToFill, box, null, true); break;
                    // Only the size and weight reach the font here, while Silverlight's TextBlock
                    // also draws with its FontFamily and FontStyle.
                    case TextBlock tb: DrawText(tb.Lines, tb.FontSize, tb.FontWeight, tb.Foreground, tb.TextAlignment, tb.Padding, w, null); break;
                    case Shape s: DrawShape(s, box); break;
                    case Control ctl:
                        var thick = ctl.BorderThickness;
                        var border = ctl.BorderBrush;
                        if (ctl is ButtonBase && border == null && ctl.ReadLocalValue(Control.BorderThicknessProperty) == DependencyProperty.UnsetValue)
                        { border = new SolidColorBrush(Colors.White); thick = new Thickness(3); } // the phone theme's button frame
                        var back = ctl.Background;
                        if (ctl is TextBox && back == null && ctl.ReadLocalValue(Control.BackgroundProperty) == DependencyProperty.UnsetValue)
                            back = new SolidColorBrush(Color.FromArgb(0xBF, 255, 255, 255)); // the phone theme's text box
                        DrawBox(back, border, thick, new CornerRadius(0), box);
                        if (ctl is TextBox t)
                        {
                            var inner = t.Inset;
                            var lines = TextLayout.Lines(t.Text, t.FontSize, t.FontWeight, Math.Max(0, w - inner.Left - inner.Right), t.TextWrapping == TextWrapping.Wrap);
                            DrawText(lines, t.FontSize, t.FontWeight, t.Foreground, t.TextAlignment, inner, w, Colors.Black);
                        }
                        break;
                }
            }

            void DrawBox(Brush background, Brush border, Thickness t, CornerRadius cr, SKRect box)
            {
                var rr = new SKRoundRect();
                var radii = new[] { R(cr.TopLeft), R(cr.TopRight), R(cr.BottomRight), R(cr.BottomLeft) };
                rr.SetRectRadii(box, radii);
                Fill(background, box, rr);
                // Each side of the border is stroked at the widest side's thickness, while
                // Silverlight draws each side at its own width. For example, a Thickness of
                // 1,4,1,1 gives a 4-pixel line all round.
                double bw = Math.Max(Math.Max(t.Left, t.Right), Math.Max(t.Top, t.Bottom));
                if (border == null || bw <= 0) return;
                var inset = new SKRect(box.Left + (float)t.Left / 2, box.Top + (float)t.Top / 2, box.Right - (float)t.Right / 2, box.Bottom - (float)t.Bottom / 2);
                var rb = new SKRoundRect();
                rb.SetRectRadii(inset, radii);
                using var paint = MakePaint(border, box);
                if (paint == null) return;
                paint.Style = SKPaintStyle.Stroke; paint.StrokeWidth = (float)bw;
                c.DrawRoundRect(rb, paint);
            }

            static SKPoint R(double r) { return new SKPoint((float)r, (float)r); }

            void Fill(Brush b, SKRect box, SKRoundRect shape)
            {
                if (b == null || box.Width <= 0 || box.Height <= 0) return;
                if (b is ImageBrush ib)
                {
                    c.Save();
                    if (shape != null) c.ClipRoundRect(shape, SKClipOperation.Intersect, true); else c.ClipRect(box);
                    DrawImage(ib.ImageSource as BitmapSource, ib.Stretch, box, ib.Opacity, false);
                    c.Restore();
                    return;
                }
                using var paint = MakePaint(b, box);
                if (paint == null) return;
                if (shape != null) c.DrawRoundRect(shape, paint); else c.DrawRect(box, paint);
            }

            /// <summary>A paint for a solid, gradient or image brush over the given box (null: draws nothing).</summary>
            static SKPaint MakePaint(Brush b, SKRect box)
            {
                var paint = new SKPaint { IsAntialias = true };
                byte alpha = (byte)Math.Round(255 * Math.Max(0, Math.Min(1, b.Opacity)));
                switch (b)
                {
                    case SolidColorBrush s:
                        var col = s.Color;
                        paint.Color = new SKColor(col.R, col.G, col.B, (byte)(col.A * alpha / 255));
                        return paint;
                    // Start and end points are always taken as fractions of the box, and the ends
                    // always clamp. Silverlight also honours MappingMode Absolute and a
                    // SpreadMethod of Reflect or Repeat, which are ignored here.
                    case LinearGradientBrush g when g.GradientStops.Count > 0:
                        var stops = g.GradientStops.OrderBy(x => x.Offset).ToList();
                        SKPoint P(Point p) { return new SKPoint(box.Left + (float)p.X * box.Width, box.Top + (float)p.Y * box.Height); }
                        paint.Shader = SKShader.CreateLinearGradient(P(g.StartPoint), P(g.EndPoint),
                            stops.Select(x => new SKColor(x.Color.R, x.Color.G, x.Color.B, x.Color.A)).ToArray(), stops.Select(x => (float)x.Offset).ToArray(), SKShaderTileMode.Clamp);
                        paint.Color = SKColors.White.WithAlpha(alpha);
                        return paint;
                    case ImageBrush ib when ib.ImageSource is BitmapSource src && src.PixelWidth > 0 && src.PixelHeight > 0:
                        using (var img = ToImage(src))
                        {
                            var dest = Fit(src.PixelWidth, src.PixelHeight, ib.Stretch, box);
                            var sm = SKMatrix.CreateScaleTranslation(dest.Width / src.PixelWidth, dest.Height / src.PixelHeight, dest.Left, dest.Top);
                            paint.Shader = img.ToShader(SKShaderTileMode.Decal, SKShaderTileMode.Decal, new SKSamplingOptions(SKFilterMode.Linear), sm);
                        }
                        paint.Color = SKColors.White.WithAlpha(alpha);
                        return paint;
                }
                // Any other brush, such as a RadialGradientBrush that Silverlight paints, gets no
                // paint here, so the fill or stroke is simply skipped.
                paint.Dispose();
                return null;
            }

            internal static SKImage ToImage(BitmapSource src)
            {
                var info = new SKImageInfo(src.PixelWidth, src.PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul);
                var handle = GCHandle.Alloc(src.PixelBuffer, GCHandleType.Pinned);
                try { return SKImage.FromPixelCopy(info, handle.AddrOfPinnedObject(), info.RowBytes); }
                finally { handle.Free(); }
            }

            /// <summary>Where a pw x ph picture goes in box for a Stretch (centred when it keeps its aspect).</summary>
            static SKRect Fit(double pw, double ph, Stretch stretch, SKRect box)
            {
                double sx = box.Width / pw, sy = box.Height / ph;
                switch (stretch)
                {
                    case Stretch.Fill: return box;
                    case Stretch.None: sx = sy = 1; break;
                    case Stretch.Uniform: sx = sy = Math.Min(sx, sy); break;
                    default: sx = sy = Math.Max(sx, sy); break;
                }
                double w = pw * sx, h = ph * sy, x = box.Left + (box.Width - w) / 2, y = box.Top + (box.Height - h) / 2;
                return new SKRect((float)x, (float)y, (float)(x + w), (float)(y + h));
            }

            void DrawImage(BitmapSource src, Stretch stretch, SKRect box, double? opacity, bool clip)
            {
                if (src == null || src.PixelWidth <= 0 || src.PixelHeight <= 0 || box.Width <= 0 || box.Height <= 0) return;
                var dest = Fit(src.PixelWidth, src.PixelHeight, stretch, box);
                c.Save();
                if (clip) c.ClipRect(box);
                using var img = ToImage(src);
                using var paint = new SKPaint { Color = SKColors.White.WithAlpha((byte)Math.Round(255 * (opacity ?? 1))) };
                c.DrawImage(img, dest, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), paint);
                c.Restore();
            }

            void DrawText(List<string> lines, double size, FontWeight weight, Brush fg, TextAlignment align, Thickness pad, double w, Color? fallback)
            {
                if (lines.Count == 0) return;
                using var font = TextLayout.Font(size, weight);
                double lh = TextLayout.LineHeight(size);
                var metrics = font.Metrics;
                var box = new SKRect((float)pad.Left, (float)pad.Top, (float)Math.Max(pad.Left, w - pad.Right), (float)(pad.Top + lh * lines.Count));
                using var paint = fg != null ? MakePaint(fg, box) : null;
                using var def = new SKPaint { IsAntialias = true, Color = fallback is Color f ? new SKColor(f.R, f.G, f.B, f.A) : SKColors.White };
                for (int i = 0; i < lines.Count; i++)
                {
                    float lw = TextLayout.Draw(null, font, lines[i], 0, 0, null);
                    float x = box.Left;
                    if (align == TextAlignment.Center) x = box.Left + (box.Width - lw) / 2;
                    else if (align == TextAlignment.Right) x = box.Right - lw;
                    float y = (float)(pad.Top + i * lh + (lh - (metrics.Descent - metrics.Ascent)) / 2 - metrics.Ascent);
                    TextLayout.Draw(c, font, lines[i], x, y, paint ?? def);
                }
            }

            void DrawShape(Shape s, SKRect box)
            {
                double st = s.Stroke != null ? s.StrokeThickness : 0;
                var inner = new SKRect(box.Left + (float)st / 2, box.Top + (float)st / 2, box.Right - (float)st / 2, box.Bottom - (float)st / 2);
                using var path = new SKPath();
                bool fillable = true;
                switch (s)
                {
                    case Rectangle r:
                        if (inner.Width <= 0 || inner.Height <= 0) return;
                        path.AddRoundRect(inner, (float)r.RadiusX, (float)r.RadiusY); break;
                    case Ellipse _:
                        if (inner.Width <= 0 || inner.Height <= 0) return;
                        path.AddOval(inner); break;
                    case Line l: path.MoveTo((float)l.X1, (float)l.Y1); path.LineTo((float)l.X2, (float)l.Y2); fillable = false; break;
                    // Path and Polyline are drawn in their own coordinates. Shape.Stretch, which
                    // Silverlight uses to scale them into the element's box, is not applied.
                    case Path p when p.Data != null: using (var g = GeometryPath(p.Data)) path.AddPath(g); path.FillType = g0(p.Data); break;
                    case Polyline pl when pl.Points.Count > 0:
                        path.MoveTo(Pt(pl.Points[0]));
                        foreach (var q in pl.Points.Skip(1)) path.LineTo(Pt(q));
                        path.FillType = pl.FillRule == FillRule.EvenOdd ? SKPathFillType.EvenOdd : SKPathFillType.Winding;
                        break;
                    default: return;
                }
                var bounds = path.Bounds;
                if (fillable && s.Fill != null)
                    using (var fp = MakePaint(s.Fill, bounds)) if (fp != null) c.DrawPath(path, fp);
                if (s.Stroke != null && st > 0)
                    using (var sp = MakePaint(s.Stroke, bounds))
                        if (sp != null)
                        {
                            sp.Style = SKPaintStyle.Stroke; sp.StrokeWidth = (float)st;
                            // StrokeStartLineCap sets the cap at both ends of each stroke, while
                            // Silverlight also has a separate StrokeEndLineCap for the end.
                            sp.StrokeCap = s.StrokeStartLineCap == PenLineCap.Round ? SKStrokeCap.Round : s.StrokeStartLineCap == PenLineCap.Square ? SKStrokeCap.Square : SKStrokeCap.Butt;
                            sp.StrokeJoin = s.StrokeLineJoin == PenLineJoin.Round ? SKStrokeJoin.Round : s.StrokeLineJoin == PenLineJoin.Bevel ? SKStrokeJoin.Bevel : SKStrokeJoin.Miter;
                            var dash = s.StrokeDashArray;
                            if (dash != null && dash.Count > 0)
                            {
                                var iv = dash.Concat(dash.Count % 2 == 1 ? dash : Enumerable.Empty<double>()).Select(d => (float)Math.Max(0.01, d * st)).ToArray();
                                sp.PathEffect = SKPathEffect.CreateDash(iv, 0);
                            }
                            c.DrawPath(path, sp);
                        }
            }

            static SKPathFillType g0(Geometry g)
            {
                var rule = g is GeometryGroup gg ? gg.FillRule : g is PathGeometry pg ? pg.FillRule : FillRule.EvenOdd;
                return rule == FillRule.EvenOdd ? SKPathFillType.EvenOdd : SKPathFillType.Winding;
            }

            static SKPoint Pt(Point p) { return new SKPoint((float)p.X, (float)p.Y); }

            /// <summary>A geometry as a Skia path, in the geometry's coordinates after its Transform.</summary>
            internal static SKPath GeometryPath(Geometry g)
            {
                var path = new SKPath { FillType = g0(g) };
                switch (g)
                {
                    case RectangleGeometry r:
                        var rect = r.Rect;
                        var sr = new SKRect((float)rect.X, (float)rect.Y, (float)(rect.X + rect.Width), (float)(rect.Y + rect.Height));
                        if (r.RadiusX > 0 || r.RadiusY > 0) path.AddRoundRect(sr, (float)r.RadiusX, (float)r.RadiusY); else path.AddRect(sr);
                        break;
                    case EllipseGeometry e:
                        path.AddOval(new SKRect((float)(e.Center.X - e.RadiusX), (float)(e.Center.Y - e.RadiusY), (float)(e.Center.X + e.RadiusX), (float)(e.Center.Y + e.RadiusY)));
                        break;
                    case LineGeometry l: path.MoveTo(Pt(l.StartPoint)); path.LineTo(Pt(l.EndPoint)); break;
                    case GeometryGroup gg:
                        foreach (var child in gg.Children) if (child != null) using (var cp = GeometryPath(child)) path.AddPath(cp);
                        break;
                    case PathGeometry pg:
                        foreach (var f in pg.Figures)
                        {
                            path.MoveTo(Pt(f.StartPoint));
                            foreach (var seg in f.Segments) foreach (var q in seg.DrawPoints()) path.LineTo(Pt(q));
                            if (f.IsClosed) path.Close();
                        }
                        break;
                }
                if (g.Transform != null) path.Transform(ToSk(g.Transform.Value));
                return path;
            }
        }
    }
}
