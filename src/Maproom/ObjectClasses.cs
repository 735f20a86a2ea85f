/*
 * Defines plain geographic value types: two south-west-north-east bounding boxes, one with double
 * and one with integer edges, and a point. The point carries projected x/y/z,
 * longitude/latitude/altitude and an origin. These types only store and format values; none of
 * them checks ranges or converts between them.
 */
using System;


namespace SyviMex.Maproom {

    // Structure for bounding box fetch 
    //  - the bounding box - S W N E - as double
    //  - where theoritcally S -90....90, W -180...180, N -90...90, E -180...180
    public class SwneD {
        public double s { get; set; }
        public double w { get; set; }
        public double n { get; set; }
        public double e { get; set; }

        public bool   antipodal = false;


        public SwneD() {
        }
        public SwneD(double S, double W, double N, double E) {
            s = S;
            w = W;
            n = N;
            e = E;
        }
        /// <summary>
        /// This overloads ToString rather than overriding it, so code that holds the box as object
        /// gets the default type name. Each edge is rounded half away from zero, so with precision
        /// 0 an edge of 12.5 prints 13 and -12.5 prints -13.
        /// </summary>
        public string ToString(int precision = 3) {
            MidpointRounding averagerounding = MidpointRounding.AwayFromZero;

            string retstr = string.Format("{0} {1} {2} {3}", Math.Round(s, precision, averagerounding),
                                                             Math.Round(w, precision, averagerounding),
                                                             Math.Round(n, precision, averagerounding),
                                                             Math.Round(e, precision, averagerounding));

            return (retstr);
        }

    };


    // Structure for an integer bounding box - s,w,n,e
    public class SwneI {
        public int s { get; set; }
        public int w { get; set; }
        public int n { get; set; }
        public int e { get; set; }

        public bool antipodal = false;


        public SwneI() {
        }
        public SwneI(int S, int W, int N, int E) {
            s = S;
            w = W;
            n = N;
            e = E;
        }

        /// <summary>
        /// Unlike SwneD, this overrides ToString and prints the four integers space-separated in s
        /// w n e order, e.g. "10 20 30 40".
        /// </summary>
        override public string ToString() {
            string retstr = string.Format("{0} {1} {2} {3}", s, w, n, e);
            return (retstr);
        }
        
    };


    // Point structure containing all info wu might need
    public class GeoPoint {
        public double    x { get; set; }
        public double    y { get; set; }
        public double    z { get; set; }
        public double  lon { get; set; }
        public double  lat { get; set; }
        public double  alt { get; set; }
        public double lonOrigin { get; set; }
        public double latOrigin { get; set; }
        public double altOrigin { get; set; }


        public GeoPoint() {
            x         = 0;
            y         = 0;
            z         = 0;
            lon       = 0;
            lat       = 0;
            alt       = 0;
            lonOrigin = 0; 
            latOrigin = 0;
            altOrigin = 0;
        }
        public GeoPoint(double[] origin) {
            x         = 0;
            y         = 0;
            z         = 0;
            lon       = 0;
            lat       = 0;
            alt       = 0;
            // The origin array is read as longitude at index 0 and latitude at index 1. It needs
            // at least two elements or an IndexOutOfRangeException is thrown, and altOrigin stays
            // 0 in every constructor.
            lonOrigin = origin[0];
            latOrigin = origin[1];
            altOrigin = 0;
        }
        public GeoPoint(double[] origin, double[] location) {
            x         = 0;
            y         = 0;
            z         = 0;
            // location uses the same longitude-then-latitude order as origin and also needs at
            // least two elements.
            lon       = location[0];
            lat       = location[1];
            alt       = 0;
            lonOrigin = origin[0];
            latOrigin = origin[1];
            altOrigin = 0;
        }
        public GeoPoint(double theLon, double theLat) {
            x         = 0;
            y         = 0;
            z         = 0;
            lon       = theLon;
            lat       = theLat;
            alt       = 0;
            lonOrigin = 0;
            latOrigin = 0;
            altOrigin = 0;
        }
        /// <summary>
        /// Clears only longitude, latitude and the two origin coordinates; x, y, z, alt and
        /// altOrigin keep their values.
        /// </summary>
        public void Reset() {
            lon = 0;
            lat = 0;
            lonOrigin = 0;
            latOrigin = 0;
        }

        public override string ToString() {
            return string.Format("xy {0} {1}, lonlat {2} {3}", x, y, lon, lat);
        }
    }
}
