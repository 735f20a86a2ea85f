/*
 * Builds a regular grid of sample points over a box in one projection and transforms it into
 * another with DotSpatial, either for a whole raster or for one row. Points sit in one interleaved
 * x,y array, row by row from the north edge down. Both methods convert from the projection named
 * targetProjection into the one named sourceProjection.
 */
using DotSpatial.Projections;
using System;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace SyviMex.Maproom
{
    public class Projection
    {
        //View utils\ProjectionStartup.cs to see the code responsible for loading DotSpatial.Projections.dll in stead of importing
        //it in the proxy;

        public float[] ReprojectRaster(SwneD swneXY, Pixel sizetarget,
            string sourceProjection, string targetProjection)
        {
            // Each step is the box width or height over the cell count, and samples sit at cell
            // starts: w=0, e=100 and X=4 give x of 0, 25, 50 and 75, so the east edge is never
            // sampled.
            double xStep = (swneXY.e - swneXY.w) / sizetarget.X;
            double yStep = (swneXY.n - swneXY.s) / sizetarget.Y;
            int count = sizetarget.Y * sizetarget.X;
            double[] projectedPoints = new double[count * 2];
            double[] z = new double[count];
            Array.Clear(z, 0, count);
            int index = 0;
            for (int i = 0; i < sizetarget.Y; i++)
            {
                double Y = swneXY.n - i * yStep;

                for (int j = 0; j < sizetarget.X; j++, index += 2)
                {
                    projectedPoints[index] = swneXY.w + j * xStep;
                    projectedPoints[index + 1] = Y;
                }
            }
            ProjectionInfo pi_Target = ProjectionInfo.FromProj4String(targetProjection);
            ProjectionInfo pi_Source = ProjectionInfo.FromProj4String(sourceProjection);
            // ReprojectPoints takes the source and then the destination, so here the grid is read
            // as targetProjection coordinates and overwritten in place with sourceProjection
            // coordinates.
            Reproject.ReprojectPoints(projectedPoints, z, pi_Target, pi_Source, 0, count);
            Array.Clear(z, 0, 1);

            // The result is narrowed to float and holds 2*X*Y values, with row r, column c at
            // index 2*(r*X+c).
            float[] returnArray = Array.ConvertAll(projectedPoints, x => (float)x);
            Array.Clear(projectedPoints, 0, 1);
            return returnArray;
        }

        public double[] InverseProjectRasterRow(SwneD swneXY, Pixel sizetarget, int rowIndex,
            string sourceProjection, string targetProjection)
        {
            double xStep = (swneXY.e - swneXY.w) / sizetarget.X;
            double yStep = (swneXY.n - swneXY.s) / sizetarget.Y;
            int count = sizetarget.X;
            double[] projectedPoints = new double[count * 2];
            double[] z = new double[count];
            Array.Clear(z, 0, count);
            int index = 0;
            // Only row rowIndex is built, with the same step and edge rules as ReprojectRaster,
            // and the double results are returned without narrowing.
            double Y = swneXY.n - rowIndex * yStep;

            for (int j = 0; j < sizetarget.X; j++, index += 2)
            {
                projectedPoints[index] = swneXY.w + j * xStep;
                projectedPoints[index + 1] = Y;
            }
            ProjectionInfo pi_Target = ProjectionInfo.FromProj4String(targetProjection);
            ProjectionInfo pi_Source = ProjectionInfo.FromProj4String(sourceProjection);
            Reproject.ReprojectPoints(projectedPoints, z, pi_Target, pi_Source, 0, count);
            Array.Clear(z, 0, z.Length - 1);
            return projectedPoints;
        }
    }
}
