/*
 * A 3D point with public coordinates. The two-argument constructor scales only x and y by r, and
 * Getdis returns the Euclidean distance, for example 5 between (0,0,0) and (3,4,0).
 */
using System;

namespace LansaLia
{
    public class Point3
    {
        public double x = 0;
        public double y = 0;
        public double z = 0;
        public Point3()
        { }
        public Point3(double[] d)
        {
            x = d[0];
            y = d[1];
            z = d[2];
        }
        public Point3(double[] d,double r)
        {
            x = d[0]*r;
            y = d[1]*r;
            z = d[2];
        }
        public void print()
        {
            Console.WriteLine(string.Format("x:{0}\t  y:{1}\t z:{2}", x, y, z)); 
        }
        public static double Getdis(Point3 A, Point3 B)
        {
            return Math.Sqrt(Math.Pow(A.x - B.x, 2) + Math.Pow(A.y - B.y, 2) + Math.Pow(A.z - B.z, 2)); 
        }

    }
}
