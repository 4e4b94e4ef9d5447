/*
 * Records one dictionary match: the matched text and item, the token position and token count, and
 * the space count and weight derived from them.
 */
using System;
using GingerCore;
using GingerCore.Config;
using GingerCore.ZenlaTo;


namespace RaltaTec.Models
{
    public class ParfumPropertyLexem<T> where T: IZenlaToGingerItem
    {
       
        /// <summary>
        /// Counts only ' ' characters, so "A B C" gives 2.
        /// </summary>
        private int detectSpacesCount(string lexem)
        {
            int result = 0;
            for (int i = 0; i < lexem.Length; i++)
            {
                if (lexem[i].Equals(' '))
                {
                    result++;
                }
            }
            return result;
        }
        public ParfumPropertyLexem(string lexem, T item, int start, int lenght)
        {
            Lexem = lexem;
            Item = item;
            Start = start;
            Length = lenght;
            SpacesCount = detectSpacesCount(lexem);
            // For example, start 1, length 2 and "A B" give 1 + 2 + 1 = 4.
            LexemWeight = Start + Length + SpacesCount;
        }

        public string Lexem { get; }
        public T Item { get; }
        public int Length { get; }
        public int Start { get; }
        public int SpacesCount { get; }
        public int LexemWeight { get; }



    }
}
