namespace galverex.Storage2D.Byte
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Static Factory Class for creating Byte.Matrix instances
    /// </summary>
    public static class Factory
    {
        /// <summary>
        /// Set from the processor count in the static constructor; it gates every parallel branch,
        /// and a value of 1 or less forces serial loops.
        /// </summary>
        private static int _cpuCount = 1;

        static Factory() {
            _cpuCount = System.Environment.ProcessorCount;
        }

        /// <summary>
        /// Creates a matrix with zero entries
        /// </summary>
        /// <param name="rows">Number of Rows</param>
        /// <param name="cols">Number of Columns</param>
        public static Matrix Zero(int rows, int cols) {
            // The cell values are left at the defaults of the base constructor, which are zero for
            // byte.
            return new Matrix(rows, cols);
        }

        /// <summary>
        /// Creates a matrix with all entries being one
        /// </summary>
        /// <param name="rows">Number of Rows</param>
        /// <param name="cols">Number of Columns</param>
        public static Matrix Ones(int rows, int cols) {
            return new Matrix(rows, cols, 1);
        }

        /// <summary>
        /// Creates an identity matrix with given size
        /// </summary>
        /// <param name="size">Number of Rows and Columns</param>
        public static Matrix Eye(int size) {
            var mtx = new Matrix(size, size);

            for (var i = 0; i < size; i++) {
                mtx[i, i] = 1;
            }

            return mtx;
        }

        /// <summary>
        /// Creates a matrix with the values from diagVals as diagonal
        /// </summary>
        /// <param name="diagVals">Values for the diagonal</param>
        public static Matrix Diag(IEnumerable<byte> diagVals) {
            // Count() enumerates the sequence once to size the matrix and foreach enumerates it
            // again, so a sequence that yields different items each time can break this.
            var size = diagVals.Count();
            var i = 0;
            // An empty sequence gives size 0, and the base constructor is documented to throw for
            // dimensions below 1.
            var mtx = new Matrix(size, size);

            foreach (var d in diagVals) {
                mtx[i, i] = d;
                i++;
            }

            return mtx;
        }

        /// <summary>
        /// Creates a matrix with the values from diagVals as diagonal - explicit array overload
        /// </summary>
        /// <param name="diagVals">Values for the diagonal</param>
        public static Matrix Diag(byte[] diagVals) {
            // An empty array gives size 0, which the base constructor is documented to reject.
            var size = diagVals.Length;
            var mtx = new Matrix(size, size);

            for (var i = 0; i < size; i++) {
                mtx[i, i] = diagVals[i];
            }

            return mtx;
        }

        /// <summary>
        /// Creates a matrix of given size, each element containing a random value from [0, 255]
        /// </summary>
        /// <param name="rows">number of rows</param>
        /// <param name="cols">number of columns</param>
        /// <returns></returns>
        public static Matrix Rand(int rows, int cols) {
            var m = new Matrix(rows, cols);
            // Small matrices run serially because threading costs more than it saves; with 4 CPUs
            // the cut-off is 2500 / 4 = 625 cells.
            if (_cpuCount <= 1 || m.Size < 2500 / _cpuCount) {
                for (int i = 0; i < rows; i++) {
                    for (int j = 0; j < cols; j++) {
                        // Random.Next has an exclusive upper bound, so 256 makes 255 reachable.
                        m[i, j] = (byte)Maths.Rand.Next(0, 256);
                    }
                }
            } else if (cols >= rows) {
                // The parallel loop runs over the longer dimension so there are more independent
                // work items to share out.
                Parallel.For(0, cols, i => {
                    for (int j = 0; j < rows; j++) {
                        // Every thread calls the shared Maths.Rand generator, so the parallel
                        // branches depend on that generator being usable from several threads at
                        // once.
                        m[j, i] = (byte)Maths.Rand.Next(0, 256);
                    }
                });
            } else {
                Parallel.For(0, rows, j => {
                    for (int i = 0; i < cols; i++) {
                        m[j, i] = (byte)Maths.Rand.Next(0, 256);
                    }
                });
            }

            return m;
        }

        /// <summary>
        /// Creates a matrix of given size, each element containing a random value from [min, max]
        /// </summary>
        /// <param name="rows">number of rows</param>
        /// <param name="cols">number of columns</param>
        /// <param name="min">minimum value (inclusive)</param>
        /// <param name="max">maximum value (inclusive)</param>
        /// <returns></returns>
        public static Matrix Rand(int rows, int cols, byte min, byte max) {
            var m = new Matrix(rows, cols);
            // The same cut-off as the other Rand overload: 2500 / _cpuCount cells.
            if (_cpuCount <= 1 || m.Size < 2500 / _cpuCount) {
                for (int i = 0; i < rows; i++) {
                    for (int j = 0; j < cols; j++) {
                        // Next excludes its upper bound, so max + 1 makes max reachable, matching
                        // the inclusive range in the summary. min equal to max always
                        // gives min.
                        m[i, j] = (byte)Maths.Rand.Next(min, max + 1);
                    }
                }
            } else if (cols >= rows) {
                Parallel.For(0, cols, i => {
                    for (int j = 0; j < rows; j++) {
                        m[j, i] = (byte)Maths.Rand.Next(min, max + 1);
                    }
                });
            } else {
                Parallel.For(0, rows, j => {
                    for (int i = 0; i < cols; i++) {
                        m[j, i] = (byte)Maths.Rand.Next(min, max + 1);
                    }
                });
            }

            return m;
        }
    }
}
