// Stand-in for Silverlight's System.Windows.Media: colours, brushes and fonts as plain values.
using System;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        /// <summary>
        /// XAML form: "#RRGGBB", "#AARRGGBB" or a name from Colors.
        /// </summary>
        public static Color Parse(string text)
        {
            if (text.StartsWith("#"))
            {
                uint v = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
                if (text.Length == 7)
                {
                    v |= 0xFF000000;
                }
                return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            PropertyInfo named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null)
            {
                throw new FormatException("Unknown colour " + text);
            }
            return (Color)named.GetValue(null);
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class Brush
    {
        public double Opacity { get; set; } = 1;

        public static Brush Parse(string text)
        {
            return new SolidColorBrush(Color.Parse(text));
        }
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        public override string ToString()
        {
            return Color.ToString();
        }
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }
    }

    public struct FontWeight
    {
        internal string Name;

        public static FontWeight Parse(string text)
        {
            return (FontWeight)typeof(FontWeights).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).GetValue(null);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class FontWeights
    {
        public static FontWeight Normal { get { return new FontWeight { Name = "Normal" }; } }
        public static FontWeight Bold { get { return new FontWeight { Name = "Bold" }; } }
        public static FontWeight SemiBold { get { return new FontWeight { Name = "SemiBold" }; } }
        public static FontWeight Light { get { return new FontWeight { Name = "Light" }; } }
    }

    public class ImageSource
    {
    }

    public enum Stretch
    {
        None, Fill, Uniform, UniformToFill
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
    }

    /// <summary>
    /// An image named by its URI; nothing is decoded.
    /// </summary>
    public class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        public override string ToString()
        {
            return UriSource == null ? "" : UriSource.OriginalString;
        }
    }
}

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// Animations run nothing here; the namespace is imported by the project's files.
    /// </summary>
    public class Storyboard
    {
    }
}

namespace System.Windows.Ink
{
    /// <summary>
    /// Ink is not drawn here; the namespace is imported by the project's files.
    /// </summary>
    public class Stroke
    {
    }
}

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The files shipped with the app, by their path in its folder.
    /// </summary>
    public static class TitleContainer
    {
        public static System.IO.Stream OpenStream(string name)
        {
            return System.IO.File.OpenRead(System.IO.Path.Combine(AppContext.BaseDirectory, name.Replace('\\', '/')));
        }
    }

    /// <summary>
    /// XNA's update pump; the stand-in's sounds need none.
    /// </summary>
    public static class FrameworkDispatcher
    {
        public static void Update()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// A PCM WAV sound. Playing it puts it on the phone's list of played sounds, with the audio
    /// output it went to.
    /// </summary>
    public class SoundEffect
    {
        readonly string name;

        SoundEffect(string name, TimeSpan duration)
        {
            this.name = name;
            Duration = duration;
        }

        public static float MasterVolume { get; set; } = 1.0f;

        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Reads a RIFF WAVE file of PCM samples; anything else is refused.
        /// </summary>
        public static SoundEffect FromStream(System.IO.Stream stream)
        {
            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
            if (new string(reader.ReadChars(4)) != "RIFF" || reader.ReadInt32() < 0 || new string(reader.ReadChars(4)) != "WAVE")
            {
                throw new InvalidOperationException("Not a WAVE file");
            }
            int byteRate = 0;
            while (stream.Position < stream.Length)
            {
                string chunk = new string(reader.ReadChars(4));
                int size = reader.ReadInt32();
                if (chunk == "fmt ")
                {
                    short format = reader.ReadInt16();
                    reader.ReadInt16();
                    reader.ReadInt32();
                    byteRate = reader.ReadInt32();
                    reader.ReadBytes(size - 12);
                    if (format != 1)
                    {
                        throw new InvalidOperationException("Not PCM");
                    }
                }
                else if (chunk == "data" && byteRate > 0)
                {
                    System.IO.FileStream file = stream as System.IO.FileStream;
                    string name = file == null ? "sound" : System.IO.Path.GetRelativePath(AppContext.BaseDirectory, file.Name);
                    return new SoundEffect(name, TimeSpan.FromSeconds((double)size / byteRate));
                }
                else
                {
                    reader.ReadBytes(size);
                }
            }
            throw new InvalidOperationException("No PCM data");
        }

        /// <summary>
        /// Volume, pitch, pan and MasterVolume are ignored here, and the method always returns
        /// true. XNA applies them, throws for values out of range, and returns false when no voice
        /// is free.
        /// </summary>
        public bool Play(float volume, float pitch, float pan)
        {
            PhoneStandIn.Hardware.Play(name);
            return true;
        }

        public bool Play()
        {
            return Play(1, 0, 0);
        }

        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance(this);
        }
    }

    public enum SoundState
    {
        Playing,
        Paused,
        Stopped
    }

    /// <summary>
    /// One playing of a sound: Playing for the sound's duration, then Stopped.
    /// </summary>
    public class SoundEffectInstance : IDisposable
    {
        readonly SoundEffect effect;
        DateTime end;
        bool stopped = true;

        internal SoundEffectInstance(SoundEffect effect)
        {
            this.effect = effect;
        }

        public float Volume { get; set; } = 1.0f;

        public SoundState State
        {
            get { return stopped || DateTime.UtcNow >= end ? SoundState.Stopped : SoundState.Playing; }
        }

        public void Play()
        {
            effect.Play(Volume, 0, 0);
            end = DateTime.UtcNow + effect.Duration;
            stopped = false;
        }

        public void Stop()
        {
            stopped = true;
        }

        public void Dispose()
        {
            stopped = true;
        }
    }
}
