/*
 * Walks every index tuple of a multidimensional array in odometer order, with dimension 0 changing
 * fastest, by keeping a current Position and each dimension's highest index.
 */
using System;

namespace System.ArrayExtensions
{
    class ArrayTraverse
    {
        public int[] Position;
        private int[] maxLengths;
        
        public ArrayTraverse(Array array)
        {
            maxLengths = new int[array.Rank];
            for (int i = 0; i < array.Rank; ++i)
            {
                maxLengths[i] = array.GetLength(i) - 1;
            }
            Position = new int[array.Rank];
        }
        
        /// <summary>
        /// Advances the lowest dimension that can still grow and resets all lower ones to zero,
        /// e.g. a 2x3 array goes (0,0),(1,0),(0,1); returns false once all dimensions are at their
        /// maxima.
        /// </summary>
        public bool Step()
        {
            for(int i = 0; i < Position.Length; ++i) 
            {
                if (Position[i] < maxLengths[i]) 
                {
                    Position[i]++;
                    for (int j = 0; j < i; j++) 
                    {
                        Position[j] = 0;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
