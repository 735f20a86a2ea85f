// Stand-in for the transforms of DotSpatial.Projections, written for this project from the
// published formulas of each projection. Not the real library.
using System;

namespace DotSpatial.Projections.Transforms
{
    /// <summary>
    /// Each Forward or Inverse call in this stub converts the one point at xy[i], xy[i + 1], while
    /// DotSpatial's ITransform methods take a start index and a count of points.
    /// </summary>
    public interface ITransform
    {
        string Proj4Name { get; }

        /// <summary>Takes the parameters and the spheroid from info.</summary>
        void Init(ProjectionInfo info);

        /// <summary>Longitude/latitude in degrees at xy[i], xy[i + 1] become x/y.</summary>
        void Forward(double[] xy, int i);

        /// <summary>x/y at xy[i], xy[i + 1] become longitude/latitude in degrees, or NaN.</summary>
        void Inverse(double[] xy, int i);
    }

    /// <summary>
    /// Shared parameters: semi-major axis A, eccentricity E, scale K0, origin Lam0/Phi0 (radians),
    /// false easting and northing X0/Y0.
    /// </summary>
    public abstract class Transform : ITransform
    {
        protected const double HalfPi = Math.PI / 2;
        protected const double Degree = Math.PI / 180;
        protected double A, E, Es, K0, Lam0, Phi0, LatTs, X0, Y0;

        public abstract string Proj4Name { get; }

        public virtual void Init(ProjectionInfo info)
        {
            Spheroid spheroid = info.GeographicInfo.Datum.Spheroid;
            A = spheroid.EquatorialRadius;
            Es = 1 - spheroid.PolarRadius * spheroid.PolarRadius / (A * A);
            E = Math.Sqrt(Es);
            K0 = info.ScaleFactor;
            Lam0 = info.Lam0 ?? 0;
            Phi0 = info.Phi0 ?? 0;
            LatTs = (info.lat_ts ?? 0) * Degree;
            X0 = info.FalseEasting ?? 0;
            Y0 = info.FalseNorthing ?? 0;
        }

        public void Forward(double[] xy, int i)
        {
            double lam = xy[i] * Degree - Lam0, phi = xy[i + 1] * Degree, x = double.NaN, y = double.NaN;
            if (Math.Abs(phi) <= HalfPi + 1e-12) OnForward(lam, Math.Max(-HalfPi, Math.Min(HalfPi, phi)), out x, out y);
            xy[i] = x + X0;
            xy[i + 1] = y + Y0;
        }

        public void Inverse(double[] xy, int i)
        {
            OnInverse(xy[i] - X0, xy[i + 1] - Y0, out double lam, out double phi);
            if (double.IsNaN(lam) || double.IsNaN(phi) || Math.Abs(phi) > HalfPi + 1e-12) lam = phi = double.NaN;
            xy[i] = (lam + Lam0) / Degree;
            xy[i + 1] = phi / Degree;
        }

        protected abstract void OnForward(double lam, double phi, out double x, out double y);

        protected abstract void OnInverse(double x, double y, out double lam, out double phi);

        protected static double Asinh(double x)
        {
            return Math.Sign(x) * Math.Log(Math.Abs(x) + Math.Sqrt(x * x + 1));
        }

        protected static double Atanh(double x)
        {
            return 0.5 * Math.Log((1 + x) / (1 - x));
        }

        /// <summary>Geodetic latitude from conformal latitude chi, by fixed-point iteration.</summary>
        protected double GeodeticFromConformal(double chi)
        {
            double phi = chi;
            for (int n = 0; n < 30; n++)
            {
                double sinPhi = E * Math.Sin(phi);
                double next = 2 * Math.Atan(Math.Tan(Math.PI / 4 + chi / 2) * Math.Pow((1 + sinPhi) / (1 - sinPhi), E / 2)) - HalfPi;
                bool done = Math.Abs(next - phi) < 1e-15;
                phi = next;
                if (done) break;
            }
            return phi;
        }
    }

    /// <summary>Longitude/latitude in degrees; Reproject passes these points through as they are.</summary>
    public class LongLat : Transform
    {
        public override string Proj4Name => "longlat";

        protected override void OnForward(double lam, double phi, out double x, out double y)
        {
            x = lam / Degree;
            y = phi / Degree;
        }

        protected override void OnInverse(double x, double y, out double lam, out double phi)
        {
            lam = x * Degree;
            phi = y * Degree;
        }
    }

    /// <summary>Mercator on the ellipsoid (on a sphere when E is 0); +lat_ts sets the scale.</summary>
    public class Mercator : Transform
    {
        public override string Proj4Name => "merc";

        public override void Init(ProjectionInfo info)
        {
            base.Init(info);
            if (info.lat_ts != null) K0 = Math.Cos(LatTs) / Math.Sqrt(1 - Es * Math.Sin(LatTs) * Math.Sin(LatTs));
        }

        protected override void OnForward(double lam, double phi, out double x, out double y)
        {
            x = y = double.NaN;
            if (Math.Abs(phi) >= HalfPi - 1e-10) return;
            double eSinPhi = E * Math.Sin(phi);
            x = A * K0 * lam;
            y = A * K0 * Math.Log(Math.Tan(Math.PI / 4 + phi / 2) * Math.Pow((1 - eSinPhi) / (1 + eSinPhi), E / 2));
        }

        protected override void OnInverse(double x, double y, out double lam, out double phi)
        {
            lam = x / (A * K0);
            phi = GeodeticFromConformal(Math.Atan(Math.Sinh(y / (A * K0))));
        }
    }

    /// <summary>
    /// Transverse Mercator by the Krueger series to sixth order in the third flattening n, exact
    /// to well under a millimetre within a zone; on a sphere n is 0 and it is the spherical form.
    /// </summary>
    public class TransverseMercator : Transform
    {
        private double[] alpha, beta;
        private double rectifyingRadius, northingOfOrigin;

        public override string Proj4Name => "tmerc";

        public override void Init(ProjectionInfo info)
        {
            base.Init(info);
            Setup();
        }

        protected void Setup()
        {
            double f = 1 - Math.Sqrt(1 - Es);
            double n = f / (2 - f), n2 = n * n, n3 = n2 * n, n4 = n3 * n, n5 = n4 * n, n6 = n5 * n;
            rectifyingRadius = A / (1 + n) * (1 + n2 / 4 + n4 / 64 + n6 / 256);
            alpha = new[]
            {
                n / 2 - 2 * n2 / 3 + 5 * n3 / 16 + 41 * n4 / 180 - 127 * n5 / 288 + 7891 * n6 / 37800,
                13 * n2 / 48 - 3 * n3 / 5 + 557 * n4 / 1440 + 281 * n5 / 630 - 1983433 * n6 / 1935360,
                61 * n3 / 240 - 103 * n4 / 140 + 15061 * n5 / 26880 + 167603 * n6 / 181440,
                49561 * n4 / 161280 - 179 * n5 / 168 + 6601661 * n6 / 7257600,
                34729 * n5 / 80640 - 3418889 * n6 / 1995840,
                212378941 * n6 / 319334400
            };
            beta = new[]
            {
                n / 2 - 2 * n2 / 3 + 37 * n3 / 96 - n4 / 360 - 81 * n5 / 512 + 96199 * n6 / 604800,
                n2 / 48 + n3 / 15 - 437 * n4 / 1440 + 46 * n5 / 105 - 1118711 * n6 / 3870720,
                17 * n3 / 480 - 37 * n4 / 840 - 209 * n5 / 4480 + 5569 * n6 / 90720,
                4397 * n4 / 161280 - 11 * n5 / 504 - 830251 * n6 / 7257600,
                4583 * n5 / 161280 - 108847 * n6 / 3991680,
                20648693 * n6 / 638668800
            };
            northingOfOrigin = 0;
            OnForward(0, Phi0, out double x, out double y);
            northingOfOrigin = y;
        }

        protected override void OnForward(double lam, double phi, out double x, out double y)
        {
            lam = Math.IEEERemainder(lam, 2 * Math.PI);
            x = y = double.NaN;
            if (Math.Abs(lam) >= HalfPi) return;
            double t = Math.Sinh(Asinh(Math.Tan(phi)) - E * Atanh(E * Math.Sin(phi)));
            double xiPrime = Math.Atan2(t, Math.Cos(lam));
            double etaPrime = Atanh(Math.Sin(lam) / Math.Sqrt(1 + t * t));
            double xi = xiPrime, eta = etaPrime;
            for (int j = 1; j <= 6; j++)
            {
                xi += alpha[j - 1] * Math.Sin(2 * j * xiPrime) * Math.Cosh(2 * j * etaPrime);
                eta += alpha[j - 1] * Math.Cos(2 * j * xiPrime) * Math.Sinh(2 * j * etaPrime);
            }
            x = K0 * rectifyingRadius * eta;
            y = K0 * rectifyingRadius * xi - northingOfOrigin;
        }

        protected override void OnInverse(double x, double y, out double lam, out double phi)
        {
            double xi = (y + northingOfOrigin) / (K0 * rectifyingRadius), eta = x / (K0 * rectifyingRadius);
            double xiPrime = xi, etaPrime = eta;
            for (int j = 1; j <= 6; j++)
            {
                xiPrime -= beta[j - 1] * Math.Sin(2 * j * xi) * Math.Cosh(2 * j * eta);
                etaPrime -= beta[j - 1] * Math.Cos(2 * j * xi) * Math.Sinh(2 * j * eta);
            }
            lam = Math.Atan2(Math.Sinh(etaPrime), Math.Cos(xiPrime));
            phi = GeodeticFromConformal(Math.Asin(Math.Sin(xiPrime) / Math.Cosh(etaPrime)));
        }
    }

    /// <summary>Transverse Mercator of a 6-degree zone: scale 0.9996, x_0 500000, y_0 10000000 in the south.</summary>
    public class UniversalTransverseMercator : TransverseMercator
    {
        public override string Proj4Name => "utm";

        public override void Init(ProjectionInfo info)
        {
            base.Init(info);
            int zone = info.Zone ?? 1;
            Lam0 = ((zone - 1) * 6 - 180 + 3) * Degree;
            Phi0 = 0;
            K0 = 0.9996;
            X0 = 500000;
            Y0 = info.IsSouth ? 10000000 : 0;
            Setup();
        }
    }

    /// <summary>Mollweide, spherical with radius A.</summary>
    public class Mollweide : Transform
    {
        public override string Proj4Name => "moll";

        protected override void OnForward(double lam, double phi, out double x, out double y)
        {
            double theta = phi, target = Math.PI * Math.Sin(phi);
            for (int n = 0; n < 50 && Math.Abs(phi) < HalfPi - 1e-9; n++)
            {
                double step = (2 * theta + Math.Sin(2 * theta) - target) / (2 + 2 * Math.Cos(2 * theta));
                theta -= step;
                if (Math.Abs(step) < 1e-15) break;
            }
            x = A * 2 * Math.Sqrt(2) / Math.PI * lam * Math.Cos(theta);
            y = A * Math.Sqrt(2) * Math.Sin(theta);
        }

        protected override void OnInverse(double x, double y, out double lam, out double phi)
        {
            lam = phi = double.NaN;
            double s = y / (A * Math.Sqrt(2));
            if (Math.Abs(s) > 1) return;
            double theta = Math.Asin(s);
            phi = Math.Asin((2 * theta + Math.Sin(2 * theta)) / Math.PI);
            lam = Math.Cos(theta) == 0 ? 0 : Math.PI * x / (2 * Math.Sqrt(2) * A * Math.Cos(theta));
            if (Math.Abs(lam) > Math.PI + 1e-12) lam = phi = double.NaN;
        }
    }

    /// <summary>Equidistant cylindrical (plate carree when lat_ts is 0), spherical with radius A.</summary>
    public class EquidistantCylindrical : Transform
    {
        public override string Proj4Name => "eqc";

        protected override void OnForward(double lam, double phi, out double x, out double y)
        {
            x = A * lam * Math.Cos(LatTs);
            y = A * (phi - Phi0);
        }

        protected override void OnInverse(double x, double y, out double lam, out double phi)
        {
            lam = x / (A * Math.Cos(LatTs));
            phi = y / A + Phi0;
        }
    }

    /// <summary>Gall stereographic, spherical with radius A.</summary>
    public class GallStereographic : Transform
    {
        private static readonly double YScale = 1 + Math.Sqrt(2) / 2;

        public override string Proj4Name => "gall";

        protected override void OnForward(double lam, double phi, out double x, out double y)
        {
            x = A * lam / Math.Sqrt(2);
            y = A * YScale * Math.Tan(phi / 2);
        }

        protected override void OnInverse(double x, double y, out double lam, out double phi)
        {
            lam = Math.Sqrt(2) * x / A;
            phi = 2 * Math.Atan(y / (A * YScale));
        }
    }

    /// <summary>Cylindrical equal area with standard parallel lat_ts, spherical with radius A.</summary>
    public class CylindricalEqualArea : Transform
    {
        public override string Proj4Name => "cea";

        protected override void OnForward(double lam, double phi, out double x, out double y)
        {
            x = A * lam * Math.Cos(LatTs);
            y = A * Math.Sin(phi) / Math.Cos(LatTs);
        }

        protected override void OnInverse(double x, double y, out double lam, out double phi)
        {
            lam = phi = double.NaN;
            double s = y * Math.Cos(LatTs) / A;
            if (Math.Abs(s) > 1) return;
            phi = Math.Asin(s);
            lam = x / (A * Math.Cos(LatTs));
        }
    }

    /// <summary>Kavrayskiy VII, spherical with radius A.</summary>
    public class Kavraisky7 : Transform
    {
        public override string Proj4Name => "kav7";

        protected override void OnForward(double lam, double phi, out double x, out double y)
        {
            x = A * 3 * lam / (2 * Math.PI) * Math.Sqrt(Math.PI * Math.PI / 3 - phi * phi);
            y = A * phi;
        }

        protected override void OnInverse(double x, double y, out double lam, out double phi)
        {
            phi = y / A;
            lam = x / A * 2 * Math.PI / (3 * Math.Sqrt(Math.PI * Math.PI / 3 - phi * phi));
            if (Math.Abs(phi) > HalfPi || Math.Abs(lam) > Math.PI + 1e-12) lam = phi = double.NaN;
        }
    }
}
