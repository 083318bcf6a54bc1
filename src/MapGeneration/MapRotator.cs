/*
 * Rotates a square tile grid a quarter turn in either direction and rewrites each tile's x and z
 * to match its new cell.
 */
using Model;

namespace MapGeneration
{
    public static class MapRotator
    {
        public static Tile[,] RotateMatrix(this MapGenData mapGenData, Tile[,] matrix, bool clockwise = true)
        {
            
            // N comes from mapGenData.Size, not from the matrix, so the matrix must be at least
            // Size on each side.
            var N = mapGenData.Size;
            var result = new Tile[N, N];

            for (var i = 0; i < N; i++)
            {
                for (var j = 0; j < N; j++)
                {
                    if (clockwise)
                    {
                        // For N = 3, clockwise fills result[0,0] from matrix[2,0], and
                        // counter-clockwise fills it from matrix[0,2].
                        result[i, j] = matrix[N - j - 1, i];
                    }
                    else
                    {
                        result[i, j] = matrix[j, N - i - 1];
                    }

                    // The tile objects are shared with the input, so the input matrix's tiles see
                    // the new coordinates too.
                    result[i, j].x = i;
                    result[i, j].z = j;
                }
            }

            return result;
        }
    }
}
