// Stand-in for Xamarin.Forms.Color (Xamarin.Forms is not served): a colour as red, green, blue and alpha
// from 0 to 1, made from 0-255 components as Color.FromRgb makes it.
namespace Xamarin.Forms
{
    public struct Color
    {
        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0, 1);
    }
}
