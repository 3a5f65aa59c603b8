/*
 * A lookup from letters to fixed arrays of eight float values. Init builds the table for a to z
 * and A to Z. GetChannels returns the array for a character, or a zero-filled array of the same
 * length for anything else. Init must run before GetChannels, since the dictionary is null until
 * then.
 */
using System.Collections.Generic;

namespace WaywardExtensions
{
    public static class WaveformAlpha
    {
        /// <summary>
        /// Keys are case-sensitive, so lowercase and uppercase letters map to separate arrays.
        /// Every stored array has eight entries, and each value lies between 0 and 10.
        /// </summary>
        static Dictionary<char, float[]> waveAlphabet;

        public static void Init()
        {
            // A new dictionary is created on each call, so calling Init again rebuilds the table
            // rather than failing on duplicate keys passed to Add.
            waveAlphabet = new Dictionary<char, float[]>();
            waveAlphabet.Add('a', new float[] { 7, 5, 3, 9, 3, 2, 1, 0 });
            waveAlphabet.Add('b', new float[] { 1, 0, 6, 5, 6, 7, 3, 2 });
            waveAlphabet.Add('c', new float[] { 2, 3, 4, 4, 3, 6, 5, 3 });
            waveAlphabet.Add('d', new float[] { 0, 3, 4, 4, 3, 3, 3, 2 });
            waveAlphabet.Add('e', new float[] { 0, 7, 7, 3, 2, 3, 3, 1 });
            waveAlphabet.Add('f', new float[] { 1, 10, 9, 8, 3, 2, 2, 2 });
            waveAlphabet.Add('g', new float[] { 1, 4, 3, 4, 4, 5, 2, 2 });
            waveAlphabet.Add('h', new float[] { 2, 6, 8, 9, 4, 0, 5, 3 });
            waveAlphabet.Add('i', new float[] { 5, 6, 7, 8, 9, 3, 2, 1 });
            waveAlphabet.Add('j', new float[] { 4, 5, 6, 7, 7, 6, 1, 1 });
            waveAlphabet.Add('k', new float[] { 1, 7, 6, 8, 9, 8, 6, 4 });
            waveAlphabet.Add('l', new float[] { 1, 8, 6, 7, 9, 5, 4, 1 });
            waveAlphabet.Add('m', new float[] { 3, 4, 4, 5, 5, 3, 2, 2 });
            waveAlphabet.Add('n', new float[] { 1, 6, 6, 5, 2, 2, 2, 0 });
            waveAlphabet.Add('o', new float[] { 0, 7, 7, 7, 5, 4, 3, 2 });
            waveAlphabet.Add('p', new float[] { 0, 0, 1, 1, 5, 4, 3, 2 });
            waveAlphabet.Add('q', new float[] { 0, 2, 2, 3, 5, 5, 4, 1 });
            waveAlphabet.Add('r', new float[] { 0, 0, 1, 5, 6, 4, 3, 2 });
            waveAlphabet.Add('s', new float[] { 4, 7, 6, 3, 0, 3, 2, 1 });
            waveAlphabet.Add('t', new float[] { 0, 3, 2, 4, 5, 3, 2, 1 });
            waveAlphabet.Add('u', new float[] { 1, 2, 3, 4, 4, 5, 6, 3 });
            waveAlphabet.Add('v', new float[] { 1, 1, 1, 2, 3, 4, 5, 3 });
            waveAlphabet.Add('w', new float[] { 1, 7, 6, 1, 3, 3, 2, 1 });
            waveAlphabet.Add('x', new float[] { 6, 7, 9, 2, 2, 4, 4, 1 });
            waveAlphabet.Add('y', new float[] { 1, 4, 7, 8, 9, 8, 4, 1 });
            waveAlphabet.Add('z', new float[] { 1, 1, 2, 3, 3, 2, 1, 0 });

            // Uppercase rows carry their own values; nothing here derives them from the lowercase
            // rows at runtime.
            waveAlphabet.Add('A', new float[] { 10, 8, 6, 10, 6, 4, 2, 0 });
            waveAlphabet.Add('B', new float[] { 2, 1, 10, 8, 10, 8, 6, 4 });
            waveAlphabet.Add('C', new float[] { 4, 6, 8, 8, 6, 9, 8, 8 });
            waveAlphabet.Add('D', new float[] { 1, 6, 8, 9, 6, 6, 5, 4 });
            waveAlphabet.Add('E', new float[] { 1, 10, 10, 6, 4, 5, 5, 3 });
            waveAlphabet.Add('F', new float[] { 2, 10, 10, 10, 6, 4, 4, 4 });
            waveAlphabet.Add('G', new float[] { 2, 8, 6, 8, 7, 9, 4, 4 });
            waveAlphabet.Add('H', new float[] { 4, 10, 8, 9, 4, 0, 5, 3 });
            waveAlphabet.Add('I', new float[] { 10, 8, 9, 8, 9, 6, 4, 2 });
            waveAlphabet.Add('J', new float[] { 8, 9, 8, 10, 10, 8, 4, 4 });
            waveAlphabet.Add('K', new float[] { 2, 10, 8, 10, 9, 8, 8, 8 });
            waveAlphabet.Add('L', new float[] { 2, 10, 8, 9, 10, 8, 6, 4 });
            waveAlphabet.Add('M', new float[] { 6, 8, 8, 10, 10, 4, 4, 4 });
            waveAlphabet.Add('N', new float[] { 2, 10, 10, 9, 4, 4, 4, 1 });
            waveAlphabet.Add('O', new float[] { 2, 10, 10, 10, 8, 6, 6, 5 });
            waveAlphabet.Add('P', new float[] { 2, 2, 2, 2, 10, 8, 6, 4 });
            waveAlphabet.Add('Q', new float[] { 0, 4, 4, 6, 10, 10, 8, 2 });
            waveAlphabet.Add('R', new float[] { 1, 1, 2, 10, 7, 8, 6, 4 });
            waveAlphabet.Add('S', new float[] { 8, 10, 8, 6, 2, 6, 4, 2 });
            waveAlphabet.Add('T', new float[] { 0, 6, 4, 8, 8, 6, 4, 2 });
            waveAlphabet.Add('U', new float[] { 2, 4, 6, 8, 8, 9, 8, 6 });
            waveAlphabet.Add('V', new float[] { 2, 2, 2, 4, 6, 9, 9, 6 });
            waveAlphabet.Add('W', new float[] { 2, 10, 8, 2, 6, 6, 4, 2 });
            waveAlphabet.Add('X', new float[] { 9, 8, 10, 4, 4, 8, 8, 2 });
            waveAlphabet.Add('Y', new float[] { 3, 7, 9, 10, 10, 9, 5, 2 });
            waveAlphabet.Add('Z', new float[] { 2, 2, 4, 5, 5, 6, 8, 3 });
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so a caller that writes into it changes
        /// what every later lookup of that character returns. Digits, spaces, punctuation and other
        /// characters fall through to a fresh zero array, which the caller may modify freely.
        /// </summary>
        public static float[] GetChannels(char character)
        {
            if (waveAlphabet.ContainsKey(character))
            {
                return waveAlphabet[character];
            }

            // Length 8 matches the table rows, so callers can index all eight channels without
            // checking which path was taken.
            return new float[8];
        }
    }
}
