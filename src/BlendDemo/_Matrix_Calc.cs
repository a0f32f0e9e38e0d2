/*
 * Matrix arithmetic on _Matrix. Add, subtract, multiply and transpose write into a caller-supplied
 * result whose array must already be allocated, and return 1 on success or -1 when dimensions do
 * not match. det handles only 2x2 and 3x3 matrices. inverse uses Gauss-Jordan elimination on an
 * augmented copy.
 */
namespace BlendDemo
{
    class _Matrix_Calc
    {


        public _Matrix_Calc()
        {

        }


        public int add(ref _Matrix A, ref _Matrix B, ref _Matrix C)
        {
            int i = 0, j = 0;
            if (A.m != B.m || A.n != B.n || A.m != C.m || A.n != C.n)
            {
                return -1;
            }
            for (i = 0; i < C.m; i++)
                for (j = 0; j < C.n; j++)
                    C.write(i, j, A.read(i, j) + B.read(i, j));
            return 1;
        }

        public int subtract(ref _Matrix A, ref _Matrix B, ref _Matrix C)
        {
            int i = 0, j = 0;
            if (A.m != B.m || A.n != B.n || A.m != C.m || A.n != C.n)
            {
                return -1;
            }
            for (i = 0; i < C.m; i++)
                for (j = 0; j < C.n; j++)
                    C.write(i, j, A.read(i, j) - B.read(i, j));
            return 1;
        }

        public int multiply(ref _Matrix A, ref _Matrix B, ref _Matrix C)
        {
            int i = 0, j = 0;
            int k = 0;
            double val = 0;
            // Needs A (m x k), B (k x n) and C (m x n). For example, 2x3 times 3x4 fills a 2x4 C,
            // each entry a sum of 3 products.
            if (A.m != C.m || B.n != C.n || A.n != B.m)
            {
                return -1;
            }
            for (i = 0; i < C.m; i++)
                for (j = 0; j < C.n; j++)
                {
                    val = 0;
                    for (k = 0; k < A.n; k++)
                        val += A.read(i, k) * B.read(k, j);
                    C.write(i, j, val);
                }
            return 1;
        }

        public double det(ref _Matrix A)
        {
            double ret = 0;
            // A non-square matrix, or any size other than 2 or 3, returns -31415 rather than
            // throwing.
            if ((A.m != A.n) || (A.m != 2 && A.m != 3))
            {
                return -31415;
            }

            if (A.m == 2)
            {
                ret = A.read(0, 0) * A.read(1, 1) - A.read(0, 1) * A.read(1, 0);
            }
            else
            {
                // Rule of Sarrus: three forward diagonal products minus three backward ones. For
                // the identity this gives 1 + 0 + 0 - 0 - 0 - 0 = 1.
                ret = A.read(0, 0) * A.read(1, 1) * A.read(2, 2) + A.read(0, 1) * A.read(1, 2) * A.read(2, 0) +
                    A.read(0, 2) * A.read(1, 0) * A.read(2, 1) - A.read(0, 0) * A.read(1, 2) * A.read(2, 1) -
                    A.read(0, 1) * A.read(1, 0) * A.read(2, 2) - A.read(0, 2) * A.read(1, 1) * A.read(2, 0);
            }

            return ret;
        }



        public int transpos(ref _Matrix A, ref _Matrix B)
        {
            int i = 0, j = 0;
            // B must have A's dimensions swapped; a 2x3 A needs a 3x2 B.
            if ((A.m != B.n) || (A.n != B.m))
            {
                return -1;
            }
            for (i = 0; i < B.m; i++)
                for (j = 0; j < B.n; j++)
                    B.write(i, j, A.read(j, i));
            return 1;
        }

        public int inverse(ref _Matrix A, ref _Matrix B)
        {
            int i = 0, j = 0, k = 0;
            _Matrix C = new _Matrix(A.m, 2 * A.m);
            double tmp = 0;
            double val = 0;
            // A and B must be square and the same size, and B must already be allocated.
            if ((A.m != A.n) || (B.m != B.n) || (A.m != B.m))
            {
                return -1;
            }
            C.init_matrix();
            for (i = 0; i < C.m; i++)
            {
                for (j = 0; j < C.n; j++)
                {
                    if (j <= A.n - 1)
                    {
                        C.write(i, j, A.read(i, j));
                    }
                    else
                    {
                        if (i == j - A.n)
                        {
                            C.write(i, j, 1);
                        }
                        else
                        {
                            C.write(i, j, 0);
                        }
                    }

                }
            }


            // Forward pass: if a pivot is exactly zero, swap in the first lower row that has a
            // nonzero entry in that column, or return -1 if there is none. Then subtract multiples
            // of the pivot row to clear the entries below the pivot.
            for (k = 0; k < C.m - 1; k++)
            {
                if (C.read(k, k) == 0)
                {
                    for (i = k + 1; i < C.m; i++)
                    {
                        if (C.read(i, k) != 0) break;
                    }

                    if (i >= C.m)
                        return -1;
                    else
                    {
                        for (j = 0; j < C.n; j++)
                        {
                            tmp = C.read(k, j);
                            C.write(k, j, C.read(i, j));
                            C.write(i, j, tmp);
                        }
                    }
                }

                for (i = k + 1; i < C.m; i++)
                {
                    tmp = C.read(i, k) / C.read(k, k);
                    for (j = 0; j < C.n; j++)
                    {
                        val = C.read(i, j) - tmp * C.read(k, j);
                        C.write(i, j, val);
                    }
                }

            }

            // Backward pass: clears the entries above each pivot, leaving only the diagonal
            // nonzero on the left.
            for (k = C.m - 1; k > 0; k--)
            {
                if (C.read(k, k) == 0)
                {
                    for (i = k + 1; i < C.m; i++)
                    {
                        if (C.read(i, k) != 0) break;
                    }

                    if (i >= C.m)
                        return -1;
                    else
                    {
                        for (j = 0; j < C.n; j++)
                        {
                            tmp = C.read(k, j);
                            C.write(k, j, C.read(k + 1, j));
                            C.write(k + 1, j, tmp);
                        }
                    }
                }
                for (i = k - 1; i >= 0; i--)
                {
                    tmp = C.read(i, k) / C.read(k, k);
                    for (j = 0; j < C.n; j++)
                    {
                        val = C.read(i, j) - tmp * C.read(k, j);
                        C.write(i, j, val);
                    }
                }
            }

            // Divides each row by its diagonal entry. For A = [[2,0],[0,4]], rows [2,0,1,0] and
            // [0,4,0,1] become [1,0,0.5,0] and [0,1,0,0.25], giving B = [[0.5,0],[0,0.25]].
            for (i = 0; i < C.m; i++)
            {
                if (C.read(i, i) != 1)
                {
                    tmp = 1 / C.read(i, i);
                    for (j = 0; j < C.n; j++)
                    {
                        val = C.read(i, j) * tmp;
                        C.write(i, j, val);
                    }
                }
            }

            // Copies the right half, columns m to 2m-1, into B.
            for (i = 0; i < B.m; i++)
                for (j = 0; j < B.m; j++)
                {
                    B.write(i, j, C.read(i, j + C.m));
                }
            C.free_matrix();
            return 1;
        }





    }
}
