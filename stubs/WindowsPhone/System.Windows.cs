// Stands in for the Windows Phone SDK: the Silverlight types (System.Windows and below) that the
// app calls. Drawing and JPEG encoding are handed on to SkiaSharp.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SkiaSharp;

namespace System.Windows
{
    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class Application
    {
        // The host of a background agent is a plain Application; an app replaces it.
        public static Application Current { get; private set; } = new Application();

        public Application()
        {
            Current = this;
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();

        public static void LoadComponent(object component, Uri resourceLocator) => Xaml.Load(component, resourceLocator);
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs { }

    public static class MessageBox
    {
        // The phone shows the message: here it prints it.
        public static void Show(string messageBoxText) => Console.WriteLine(messageBoxText);
    }

    public class RoutedEventArgs : EventArgs { }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs { }

    public class UIElement
    {
        // Canvas.Left and Canvas.Top
        internal double Left, Top;
    }

    public class FrameworkElement : UIElement
    {
        public event EventHandler<RoutedEventArgs> Loaded;

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        /// <summary>
        /// Silverlight's BeginInvoke queues the action on the UI thread and returns at once. This
        /// stub runs the action right away on the calling thread before returning.
        /// </summary>
        public void BeginInvoke(Action a) => a();
    }
}

namespace System.Windows.Input
{
    public class ManipulationCompletedEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }
}

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class Canvas : Panel
    {
        public static void SetLeft(UIElement element, double length) => element.Left = length;
        public static void SetTop(UIElement element, double length) => element.Top = length;
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
    }

    public class Slider : FrameworkElement
    {
        private double _value;

        public double Minimum { get; set; }
        public double Maximum { get; set; }

        public double Value
        {
            get => _value;
            set
            {
                value = Math.Min(Math.Max(value, Minimum), Maximum);
                if (value == _value)
                    return;
                _value = value;
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>());
            }
        }

        public event EventHandler<RoutedPropertyChangedEventArgs<double>> ValueChanged;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        // The user drags the thumb to value and lets go.
        public void Drag(double value)
        {
            Value = value;
            ManipulationCompleted?.Invoke(this, new ManipulationCompletedEventArgs());
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public static class Colors
    {
        public static Color White => Color.FromArgb(255, 255, 255, 255);
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class Transform { }
}

namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap
    {
        private readonly List<UIElement> _rendered = new List<UIElement>();

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int PixelWidth { get; }
        public int PixelHeight { get; }
        // Premultiplied ARGB, one int a pixel
        public int[] Pixels { get; }

        // As on the phone, what is rendered reaches Pixels at Invalidate.
        public void Render(UIElement element, Transform transform) => _rendered.Add(element);

        // Draws the text blocks of the rendered canvases at their places, sizes and colours.
        public void Invalidate()
        {
            using var bitmap = ToSkia();
            using var canvas = new SKCanvas(bitmap);
            // Silverlight renders the whole element tree with the given transform. This stub
            // ignores the transform and draws only TextBlocks that are direct children of a
            // rendered panel.
            foreach (var text in _rendered.OfType<Panel>().SelectMany(p => p.Children).OfType<TextBlock>())
            {
                var color = ((SolidColorBrush)text.Foreground).Color;
                using var font = new SKFont(SKTypeface.Default, (float)text.FontSize);
                using var paint = new SKPaint { Color = new SKColor(color.R, color.G, color.B, color.A), IsAntialias = true };
                canvas.DrawText(text.Text, (float)text.Left, (float)text.Top - font.Metrics.Ascent, font, paint);
            }
            _rendered.Clear();
            Marshal.Copy(bitmap.GetPixels(), Pixels, 0, Pixels.Length);
        }

        internal SKBitmap ToSkia()
        {
            var bitmap = new SKBitmap(PixelWidth, PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul);
            Marshal.Copy(Pixels, 0, bitmap.GetPixels(), Pixels.Length);
            return bitmap;
        }
    }

    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using var pixels = bitmap.ToSkia();
            using var scaled = pixels.Resize(new SKImageInfo(targetWidth, targetHeight), SKSamplingOptions.Default);
            scaled.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
        }
    }
}
