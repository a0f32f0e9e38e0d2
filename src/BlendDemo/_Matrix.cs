/*
 * Stores an m-by-n matrix of doubles in one row-major array, so element (i, j) sits at index i*n +
 * j; in a 2x3 matrix, (1, 2) is index 5. The dimensions must be set before init_matrix allocates
 * the array.
 */
namespace BlendDemo
{
    class _Matrix
    {
        public int m;
        public int n;
        public double[] arr;


        public _Matrix()
        {
            m = 0;
            n = 0;
        }
        public _Matrix(int mm, int nn)
        {
            m = mm;
            n = nn;

        }
        public void set_mn(int mm, int nn)
        {
            m = mm;
            n = nn;
        }
        public void set_m(int mm)
        {
            m = mm;

        }

        public void set_n(int nn)
        {

            n = nn;
        }


        public void init_matrix()
        {


            arr = new double[m * n];//remenber init
        }
        public void free_matrix()
        {
        }


        public double read(int i, int j)
        {

            // Indexes at or past m or n return -31415 instead of throwing.
            if (i >= m || j >= n)
            {
                return -31415;
            }
            else
                return arr[i * n + j];
        }

        public int write(int i, int j, double val)
        {
            if (i >= m || j >= n)
            {
                return -1;

            }
            else
                arr[i * n + j] = val;
            return 1;
        }





    }
}
