/*
 * Shuffles a list or a char array in place. Each index is swapped with a random index at or after
 * it, using Unity's random generator.
 */
using UnityEngine;
using System.Collections;

public static class Utility
{
    public static void Shuffle<T>(this System.Collections.Generic.IList<T> list)  
    {
        for (int i = 0; i < list.Count; i++) 
        {
            // With int arguments, Range excludes the upper bound, so swap_index stays between i
            // and Count-1. An empty list skips the loop.
            int swap_index = UnityEngine.Random.Range(i, list.Count);
 
            T temp = list[i];
            list[i] = list[swap_index];
            list[swap_index] = temp;
        }
    }
        
    public static void ShuffleArray(char[] char_array)  
    {
        for (int i = 0; i < char_array.Length; i++) 
        {
            int swap_index = UnityEngine.Random.Range(i, char_array.Length);
 
            char temp = char_array[i];
            char_array[i] = char_array[swap_index];
            char_array[swap_index] = temp;
        }
    }
}
