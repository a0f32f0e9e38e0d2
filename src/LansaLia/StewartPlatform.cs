/*
 * Converts a platform pose into leg-length changes. initPoint fixes the moving and base attachment
 * points, the rest length L0 and the stroke. GetAxisMoveLength applies the pose as a homogeneous
 * transform to each moving point and measures its distance to the matching base point.
 * GetAxisnormalization divides those lengths by the stroke. Only the first AxisCounts points are
 * used, and an unreachable pose yields null.
 */
using System;

namespace LansaLia
{
    class StewartPlatform
    {
        double DW = 2000;      //动平台宽度
        double DL = 2000;      //动平台长度
        double Ra = 950 / Math.Cos(30 * Math.PI / 180); //动平台半径
        double Rb = 850 / Math.Cos(30 * Math.PI / 180);  //静平台半径
        double wa = 0; //动平台初始角度
        double wb = 0; //静平台初始角度
        double h = 1000; //高度
        double L0 = 1430;   //初始杆长度

        Point3[] PlatformPoint3 = new Point3[6]; //动平台初始位置坐标
        Point3[] NewPoint3 = new Point3[6]; //输入位置后动平台坐标
        Point3[] BasePoint3 = new Point3[6];     //静平台坐标
        /// <summary>
        /// initPoint gives nonzero points only to indexes 0 and 1; values above 6 throw an index
        /// error.
        /// </summary>
        public int AxisCounts = 2;  //轴数量
        double xingcheng = 255;//行程
        double Xmax = 100;//X方向最大位移
        double Ymax = 100;//Y方向最大位移
        /// <summary>
        /// The stroke is computed from Zmax once, in the constructor; changing Zmax afterwards does
        /// not change the stroke.
        /// </summary>
        public double Zmax = 100;//Z方向最大位移
        public double CenterZ = 100;//结束点的Z方向值
        double Amax = 0; //绕X转动最大角度
        double Bmax = 0; //绕Y转动最大角度
        double Cmax = 0; //绕Z转动最大角度

        double[] Adir = new double[4];
        double[][] DRMatrix = new double[4][];
        public StewartPlatform()
        {
            initPoint();
        }

        /// <summary>
        /// 初始化位置
        /// </summary>
        private void initPoint()
        {
            int diaoshengxing = -100;
            int csswidthl = 290;
            double[] d1 = new double[3] { csswidthl, -csswidthl, 0 };
            double[] d2 = new double[3] { -csswidthl, -csswidthl, 0 };
            double[] d3 = new double[3] { 0, 0, 0 };
            double[] d4 = new double[3] { 0, 0, 0 };
            double[] d5 = new double[3] { 0, 0, 0 };
            double[] d6 = new double[3] { 0, 0, 0 };

            PlatformPoint3[0] = new Point3(d1);
            PlatformPoint3[1] = new Point3(d2);
            PlatformPoint3[2] = new Point3(d3);
            PlatformPoint3[3] = new Point3(d4);
            PlatformPoint3[4] = new Point3(d5);
            PlatformPoint3[5] = new Point3(d6);


            double[] d4s1 = new double[3] { (csswidthl), -csswidthl, diaoshengxing };
            double[] d4s2 = new double[3] { (-csswidthl), -csswidthl, diaoshengxing };
            double[] d4s3 = new double[3] { 0, 0, 0 };

            double[] d4s4 = new double[3] { 0, 0, 0 };
            double[] d4s5 = new double[3] { 0, 0, 0 };
            double[] d4s6 = new double[3] { 0, 0, 0 };

            BasePoint3[0] = new Point3(d4s1);
            BasePoint3[1] = new Point3(d4s2);
            BasePoint3[2] = new Point3(d4s3);
            BasePoint3[3] = new Point3(d4s4);
            BasePoint3[4] = new Point3(d4s5);
            BasePoint3[5] = new Point3(d4s6);

            // The rest leg runs from (290,-290,0) to (290,-290,-100), so L0 is 100.
            L0 = Point3.Getdis(PlatformPoint3[0], BasePoint3[0]);

            Point3 max = new Point3(new double[] { PlatformPoint3[0].x, PlatformPoint3[0].y, 2 * Zmax });
            // The stroke is the extra length when the point rises to z = 2*Zmax: the distance from
            // (290,-290,200) to the base point is 300, minus L0 gives 200.
            xingcheng = Point3.Getdis(max, BasePoint3[0]) - L0;
        }

        /// <summary>
        /// 设置位置，并返回修改值[轴数量]，超行程返回null,单位为毫米mm
        /// </summary>
        /// <param name="position6"></param>
        /// <returns></returns>
        public double[] GetAxisMoveLength(my6pos position6)
        {
            double Cz = position6.C;
            double By = position6.B;
            double Ax = position6.A;
            double deltaX = position6.X;
            double deltaY = position6.Y;
            double deltaZ = position6.Z;

            for (int i = 0; i < 4; i++)
            {
                DRMatrix[i] = new double[4];
            }

            // Each dRow becomes one column of the rotation part, built from A, B and C in radians.
            double[] dRow1 = new double[4] { Math.Cos(By) * Math.Cos(Cz), Math.Cos(By) * Math.Sin(Cz), -Math.Sin(By), 0 };
            double[] dRow2 = new double[4] { Math.Sin(Ax) * Math.Sin(By) * Math.Cos(Cz) - Math.Cos(Ax) * Math.Sin(Cz), Math.Sin(Ax) * Math.Sin(By) * Math.Sin(Cz) + Math.Cos(Ax) * Math.Cos(Cz), Math.Sin(Ax) * Math.Cos(By), 0 };
            double[] dRow3 = new double[4] { Math.Cos(Ax) * Math.Sin(By) * Math.Cos(Cz) + Math.Sin(Ax) * Math.Sin(Cz), Math.Cos(Ax) * Math.Sin(By) * Math.Sin(Cz) - Math.Sin(Ax) * Math.Cos(Cz), Math.Cos(Ax) * Math.Cos(By), 0 };

            double[] dRow4 = new double[4] { deltaX, deltaY, deltaZ, 1 };  //位移

            // After these loops, DRMatrix rows are the rotation rows followed by dx, dy, dz, plus
            // a final row (0,0,0,1): the translation sits in the last column.
            for (int j = 0; j < 4; j++)
            {
                DRMatrix[j][0] = dRow1[j];
            }
            for (int j = 0; j < 4; j++)
            {
                DRMatrix[j][1] = dRow2[j];
            }
            for (int j = 0; j < 4; j++)
            {
                DRMatrix[j][2] = dRow3[j];
            }
            for (int j = 0; j < 4; j++)
            {
                DRMatrix[j][3] = dRow4[j];
            }
            for (int i = 0; i < AxisCounts; i++)
            {
                NewPoint3[i] = CalTrans(this.PlatformPoint3[i], DRMatrix);
            }
            double[] d = new double[AxisCounts];
            for (int i = 0; i < AxisCounts; i++)
            {
                d[i] = Point3.Getdis(NewPoint3[i], BasePoint3[i]) - L0;
                // Rejects the pose if a leg would pass the stroke or a point would drop below z =
                // 0. With no rotation and Z = 50, point 0 moves to (290,-290,50), its leg is 150,
                // and 50 is returned. Z = 250 gives 250, which exceeds 200, so the result is null.
                if ((d[i] > xingcheng) || (NewPoint3[i].z < 0))
                {
                    return null;
                }
            }
            return d;
        }

        /// <summary>
        /// 设置位置归一化要设置的长度，比如：0.5，为行程的一半
        /// </summary>
        /// <param name="position6"></param>
        /// <returns></returns>
        public double[] GetAxisnormalization(my6pos position6)
        {
            double[] d = GetAxisMoveLength(position6);
            if (d == null)
            {
                return null;
            }
            double[] dd = new double[d.Length];
            for (int i = 0; i < d.Length; i++)
            {
                // 0 means rest length and 1 means full stroke; for example, 50 / 200 = 0.25.
                dd[i] = d[i] / xingcheng;
            }
            return dd;

        }

        /// <summary>
        /// 帮助函数，坐标变换
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="_R"></param>
        /// <returns></returns>
        private Point3 CalTrans(Point3 pin, double[][] _R)
        {
            double[] d = new double[3];
            double[] mid = new double[4] { pin.x, pin.y, pin.z, 1 };
            // Multiplies the first three rows of R by (x, y, z, 1), which rotates the point and
            // then shifts it by the translation column.
            for (int i = 0; i < 3; i++)
            { d[i] = 0; for (int j = 0; j < 4; j++) { d[i] = d[i] + mid[j] * _R[i][j]; } }
            return new Point3(d);
        }
    }
}
