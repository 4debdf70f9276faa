// Stand-in for the ColorMine colour-space library: Rgb, Xyz, Lab, Luv and the CIEDE2000 comparison (real maths).
using System;

namespace ColorMine.ColorSpaces
{
    public interface IColorSpace
    {
        void Initialize(IRgb color);
        IRgb ToRgb();
    }

    public interface IRgb : IColorSpace
    {
        double R { get; set; }
        double G { get; set; }
        double B { get; set; }
    }

    public abstract class ColorSpace : IColorSpace
    {
        public abstract void Initialize(IRgb color);
        public abstract IRgb ToRgb();

        public T To<T>() where T : IColorSpace, new()
        {
            // When the colour already is a T, this stub hands back the very same object, unlike
            // ColorMine, which returns a copy (MemberwiseClone), so changing the result here also
            // changes the source colour.
            if (this is T) return (T)(object)this;
            var result = new T();
            result.Initialize(ToRgb());
            return result;
        }

        public double Compare(IColorSpace other, Comparisons.IColorSpaceComparison comparison)
        {
            return comparison.Compare(this, other);
        }
    }

    /// <summary>sRGB, channels 0..255.</summary>
    public class Rgb : ColorSpace, IRgb
    {
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }

        public override void Initialize(IRgb color) { R = color.R; G = color.G; B = color.B; }
        public override IRgb ToRgb() { return this; }
    }

    /// <summary>CIE XYZ under D65, Y of white = 100.</summary>
    public class Xyz : ColorSpace
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        internal const double WhiteX = 95.047, WhiteY = 100.0, WhiteZ = 108.883;
        internal const double Epsilon = 216.0 / 24389.0, Kappa = 24389.0 / 27.0;

        static double Linear(double c)
        {
            c /= 255.0;
            return c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
        }

        static double Gamma(double c)
        {
            c = c <= 0.0031308 ? c * 12.92 : 1.055 * Math.Pow(c, 1 / 2.4) - 0.055;
            return Math.Max(0, Math.Min(255, c * 255.0));
        }

        public override void Initialize(IRgb color)
        {
            double r = Linear(color.R), g = Linear(color.G), b = Linear(color.B);
            X = (r * 0.4124564 + g * 0.3575761 + b * 0.1804375) * 100;
            Y = (r * 0.2126729 + g * 0.7151522 + b * 0.0721750) * 100;
            Z = (r * 0.0193339 + g * 0.1191920 + b * 0.9503041) * 100;
        }

        public override IRgb ToRgb()
        {
            double x = X / 100, y = Y / 100, z = Z / 100;
            double r = x * 3.2404542 - y * 1.5371385 - z * 0.4985314;
            double g = -x * 0.9692660 + y * 1.8760108 + z * 0.0415560;
            double b = x * 0.0556434 - y * 0.2040259 + z * 1.0572252;
            return new Rgb { R = Gamma(r), G = Gamma(g), B = Gamma(b) };
        }
    }

    /// <summary>CIE L*a*b* relative to D65.</summary>
    public class Lab : ColorSpace
    {
        public double L { get; set; }
        public double A { get; set; }
        public double B { get; set; }

        static double F(double t)
        {
            return t > Xyz.Epsilon ? Math.Pow(t, 1.0 / 3.0) : (Xyz.Kappa * t + 16) / 116;
        }

        public override void Initialize(IRgb color)
        {
            var xyz = new Xyz();
            xyz.Initialize(color);
            double fx = F(xyz.X / Xyz.WhiteX), fy = F(xyz.Y / Xyz.WhiteY), fz = F(xyz.Z / Xyz.WhiteZ);
            L = Math.Max(0, 116 * fy - 16);
            A = 500 * (fx - fy);
            B = 200 * (fy - fz);
        }

        public override IRgb ToRgb()
        {
            double fy = (L + 16) / 116, fx = fy + A / 500, fz = fy - B / 200;
            double fx3 = fx * fx * fx, fz3 = fz * fz * fz;
            double xr = fx3 > Xyz.Epsilon ? fx3 : (116 * fx - 16) / Xyz.Kappa;
            double yr = L > Xyz.Kappa * Xyz.Epsilon ? fy * fy * fy : L / Xyz.Kappa;
            double zr = fz3 > Xyz.Epsilon ? fz3 : (116 * fz - 16) / Xyz.Kappa;
            return new Xyz { X = xr * Xyz.WhiteX, Y = yr * Xyz.WhiteY, Z = zr * Xyz.WhiteZ }.ToRgb();
        }
    }

    /// <summary>CIE L*u*v* relative to D65.</summary>
    public class Luv : ColorSpace
    {
        public double L { get; set; }
        public double U { get; set; }
        public double V { get; set; }

        static void UV(double x, double y, double z, out double u, out double v)
        {
            double d = x + 15 * y + 3 * z;
            u = d == 0 ? 0 : 4 * x / d;
            v = d == 0 ? 0 : 9 * y / d;
        }

        public override void Initialize(IRgb color)
        {
            var xyz = new Xyz();
            xyz.Initialize(color);
            double yr = xyz.Y / Xyz.WhiteY;
            L = yr > Xyz.Epsilon ? 116 * Math.Pow(yr, 1.0 / 3.0) - 16 : Xyz.Kappa * yr;
            double u, v, un, vn;
            UV(xyz.X, xyz.Y, xyz.Z, out u, out v);
            UV(Xyz.WhiteX, Xyz.WhiteY, Xyz.WhiteZ, out un, out vn);
            U = 13 * L * (u - un);
            V = 13 * L * (v - vn);
        }

        public override IRgb ToRgb()
        {
            if (L <= 0) return new Rgb();
            double un, vn;
            UV(Xyz.WhiteX, Xyz.WhiteY, Xyz.WhiteZ, out un, out vn);
            double u = U / (13 * L) + un, v = V / (13 * L) + vn;
            double y = (L > Xyz.Kappa * Xyz.Epsilon ? Math.Pow((L + 16) / 116, 3) : L / Xyz.Kappa) * Xyz.WhiteY;
            double x = v == 0 ? 0 : y * 9 * u / (4 * v);
            double z = v == 0 ? 0 : y * (12 - 3 * u - 20 * v) / (4 * v);
            return new Xyz { X = x, Y = y, Z = z }.ToRgb();
        }
    }
}

namespace ColorMine.ColorSpaces.Comparisons
{
    public interface IColorSpaceComparison
    {
        double Compare(IColorSpace a, IColorSpace b);
    }

    /// <summary>CIEDE2000 colour difference (kL = kC = kH = 1).</summary>
    public class CieDe2000Comparison : IColorSpaceComparison
    {
        static double Deg(double rad) { return rad * 180 / Math.PI; }
        static double Rad(double deg) { return deg * Math.PI / 180; }

        static Lab ToLab(IColorSpace c)
        {
            var lab = c as Lab;
            if (lab != null) return lab;
            lab = new Lab();
            lab.Initialize(c.ToRgb());
            return lab;
        }

        static double Hue(double b, double a)
        {
            if (a == 0 && b == 0) return 0;
            double h = Deg(Math.Atan2(b, a));
            return h < 0 ? h + 360 : h;
        }

        public double Compare(IColorSpace colorA, IColorSpace colorB)
        {
            Lab p = ToLab(colorA), q = ToLab(colorB);
            double c1 = Math.Sqrt(p.A * p.A + p.B * p.B), c2 = Math.Sqrt(q.A * q.A + q.B * q.B);
            double cBar7 = Math.Pow((c1 + c2) / 2, 7);
            double g = 0.5 * (1 - Math.Sqrt(cBar7 / (cBar7 + Math.Pow(25, 7))));
            double a1 = (1 + g) * p.A, a2 = (1 + g) * q.A;
            double c1p = Math.Sqrt(a1 * a1 + p.B * p.B), c2p = Math.Sqrt(a2 * a2 + q.B * q.B);
            double h1 = Hue(p.B, a1), h2 = Hue(q.B, a2);

            double dL = q.L - p.L, dC = c2p - c1p, dh;
            if (c1p * c2p == 0) dh = 0;
            else if (Math.Abs(h2 - h1) <= 180) dh = h2 - h1;
            else if (h2 - h1 > 180) dh = h2 - h1 - 360;
            else dh = h2 - h1 + 360;
            double dH = 2 * Math.Sqrt(c1p * c2p) * Math.Sin(Rad(dh / 2));

            double lBar = (p.L + q.L) / 2, cBarP = (c1p + c2p) / 2, hBar;
            if (c1p * c2p == 0) hBar = h1 + h2;
            else if (Math.Abs(h1 - h2) <= 180) hBar = (h1 + h2) / 2;
            else if (h1 + h2 < 360) hBar = (h1 + h2 + 360) / 2;
            else hBar = (h1 + h2 - 360) / 2;

            double t = 1 - 0.17 * Math.Cos(Rad(hBar - 30)) + 0.24 * Math.Cos(Rad(2 * hBar))
                       + 0.32 * Math.Cos(Rad(3 * hBar + 6)) - 0.20 * Math.Cos(Rad(4 * hBar - 63));
            double dTheta = 30 * Math.Exp(-Math.Pow((hBar - 275) / 25, 2));
            double cBarP7 = Math.Pow(cBarP, 7);
            double rc = 2 * Math.Sqrt(cBarP7 / (cBarP7 + Math.Pow(25, 7)));
            double l50 = (lBar - 50) * (lBar - 50);
            double sl = 1 + 0.015 * l50 / Math.Sqrt(20 + l50);
            double sc = 1 + 0.045 * cBarP;
            double sh = 1 + 0.015 * cBarP * t;
            double rt = -Math.Sin(Rad(2 * dTheta)) * rc;

            double x = dL / sl, y = dC / sc, z = dH / sh;
            return Math.Sqrt(x * x + y * y + z * z + rt * y * z);
        }
    }
}
