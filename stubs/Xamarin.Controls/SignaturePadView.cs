// Stands in for Xamarin.Controls (SignaturePad): a view that gathers strokes from touch (down starts a stroke, move adds
// points, up ends it) and writes them as an image through SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using SkiaSharp;

namespace Xamarin.Controls
{
    public enum SignatureImageFormat
    {
        Jpeg = 0,
        Png = 1,
    }

    public partial class SignaturePadView : RelativeLayout
    {
        readonly List<List<SKPoint>> _strokes = new List<List<SKPoint>>();
        List<SKPoint> _current;

        /// <summary>
        /// ClearLabel is created but never added to the layout or wired to Clear. The real control
        /// shows it and clears the pad when it is tapped.
        /// </summary>
        public SignaturePadView(Context context) : base(context) { ClearLabel = new TextView(context) { Text = "Clear" }; }
        public SignaturePadView(Context context, IAttributeSet attrs) : this(context) { }

        /// <summary>
        /// CaptionText, SignaturePromptText, SignatureLineWidth and the strokes themselves are
        /// never drawn on screen here. SignaturePad shows the caption, prompt, line and ink as the
        /// user signs.
        /// </summary>
        public string CaptionText { get; set; }
        public string SignaturePromptText { get; set; }
        public float SignatureLineWidth { get; set; } = 1f;
        public Color StrokeColor { get; set; } = Color.Black;
        public float StrokeWidth { get; set; } = 2f;
        public TextView ClearLabel { get; }
        public bool IsBlank => _strokes.Count == 0;

        /// <summary>The strokes drawn so far (each a list of points in view coordinates).</summary>
        public IList<IList<(float X, float Y)>> Strokes => _strokes.Select(s => (IList<(float, float)>)s.Select(p => (p.X, p.Y)).ToList()).ToList();

        public void Clear() { _strokes.Clear(); _current = null; }

        /// <summary>A touch on the pad: down starts a stroke, move adds to it, up ends it.</summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled) return false;
            var p = new SKPoint(e.GetX(), e.GetY());
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _current = new List<SKPoint> { p };
                    _strokes.Add(_current);
                    break;
                case MotionEventActions.Move:
                    _current?.Add(p);
                    break;
                case MotionEventActions.Up:
                    _current?.Add(p);
                    _current = null;
                    break;
            }
            return true;
        }

        /// <summary>The strokes as an image: cropped to the strokes (plus the stroke width) when asked, scaled, on the fill colour.</summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor, float scale, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            return Task.Run<Stream>(() =>
            {
                var all = _strokes.SelectMany(s => s).ToList();
                if (all.Count == 0) return null;
                var pad = StrokeWidth;
                SKRect bounds = shouldCrop
                    ? new SKRect(all.Min(p => p.X) - pad, all.Min(p => p.Y) - pad, all.Max(p => p.X) + pad, all.Max(p => p.Y) + pad)
                    : new SKRect(0, 0, Math.Max(Width, (int)all.Max(p => p.X) + 1), Math.Max(Height, (int)all.Max(p => p.Y) + 1));
                int w = Math.Max(1, (int)Math.Ceiling(bounds.Width * scale)), h = Math.Max(1, (int)Math.Ceiling(bounds.Height * scale));
                using (var bmp = new SKBitmap(w, h))
                using (var canvas = new SKCanvas(bmp))
                using (var paint = new SKPaint { Color = new SKColor((uint)strokeColor.ToArgb()), StrokeWidth = StrokeWidth * scale, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round })
                {
                    canvas.Clear(new SKColor((uint)fillColor.ToArgb()));
                    canvas.Scale(scale);
                    canvas.Translate(-bounds.Left, -bounds.Top);
                    foreach (var s in _strokes)
                    {
                        if (s.Count == 1) { canvas.DrawPoint(s[0], paint); continue; }
                        using (var path = new SKPath())
                        {
                            path.MoveTo(s[0]);
                            foreach (var p in s.Skip(1)) path.LineTo(p);
                            canvas.DrawPath(path, paint);
                        }
                    }
                    canvas.Flush();
                    var ms = new MemoryStream();
                    using (var image = SKImage.FromBitmap(bmp))
                    using (var data = image.Encode(format == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 90))
                        data.SaveTo(ms);
                    ms.Position = 0;
                    return ms;
                }
            });
        }
    }
}
