/*
 * Generic record pairing a four-element corner key with a result and a Y rotation in degrees.
 * Helpers convert the key between flat and 2x2 forms, rotate it and hash it.
 */
using System.Linq;
using Sirenix.Serialization;
using UnityEngine;

namespace View.Tiles.New.Landscape
{
    public class VariantWithKey<T1, T2>
    {
        public T2 result;

        public int rotation;

        public T1[] key = new T1[4];

        public VariantWithKey()
        {
        }

        /// <summary>
        /// The key array is copied, but the result is shared.
        /// </summary>
        public VariantWithKey(VariantWithKey<T1, T2> other)
        {
            key = other.key.ToArray();
            result = other.result;
            rotation = other.rotation;
        }

        public T1[] To1DArray(T1[,] arr)
        {
            return new[] {arr[0, 0], arr[1, 0], arr[0, 1], arr[1, 1]};
        }

        /// <summary>
        /// Uses index i+2j: key[0] goes to [0,0], key[1] to [1,0], key[2] to [0,1] and key[3] to
        /// [1,1], the inverse of To1DArray.
        /// </summary>
        public T1[,] To2DArray()
        {
            T1[,] retVal = new T1[2, 2];
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    retVal[i, j] = key[i + j * 2];
                }
            }

            return retVal;
        }

        /// <summary>
        /// Moves [1,0] to [0,0], [0,0] to [0,1], [1,1] to [1,0] and [0,1] to [1,1], a quarter turn
        /// of the 2x2 grid.
        /// </summary>
        public T1[,] RotateMatrix(T1[,] mat)
        {
            return new T1[,] {{mat[1, 0], mat[0, 0]}, {mat[1, 1], mat[0, 1]}};
        }

        public override int GetHashCode()
        {
            return HashCode(key);
        }

        /// <summary>
        /// Folds the four elements by multiplying by 397 and XOR-ing. A null key gives 0, and a key
        /// shorter than four throws.
        /// </summary>
        public static int HashCode(T1[] key)
        {
            return key == null ? 0 : (((key[0].GetHashCode() * 397) ^ key[1].GetHashCode()) * 397 ^ key[2].GetHashCode()) * 397 ^ key[3]
                .GetHashCode();
        }
    }
}
