/*
 * Builds a prefix tree over string values so that rows can be found by their first letters.
 * AddOfferRow puts a row into the root node for the first character and into one child for each
 * following character, up to MaxLevel levels deep. As a result, every node holds all rows whose
 * value starts with the characters on the path to it. Select walks the same path for a pattern and
 * returns that node's rows, filtering them by NativeID when the pattern is longer than the tree is
 * deep. Values and patterns are upper-cased the same way unless CaseSensitive is set, so the flag
 * needs the same value while indexing and while searching.
 */
using System;
using System.Collections.Generic;
using GingerCore;

namespace RaltaTec
{
    /// <summary>
    /// вершина в дереве поиска для предложений
    /// </summary>
    public class CharNodeOfferRows
    {
        public CharNodeOfferRows(char c)
        {
            CharValue = c;
        }

        public char CharValue { get; private set; }

        /// <summary>
        /// Set by AddChild to the node that created this one; root nodes made by CharNodeIndex keep
        /// null.
        /// </summary>
        public CharNodeOfferRows Parent { get; set; }

        public readonly Dictionary<char, CharNodeOfferRows> ChildNodes = new Dictionary<char, CharNodeOfferRows>();

        /// <summary>
        /// Rows whose indexed value passes through this node. There is no duplicate check, so
        /// adding the same row with the same value twice lists it twice.
        /// </summary>
        public readonly List<IOfferRow> RowsList = new List<IOfferRow>();

        /// <summary>
        /// Reuses the child for this character if it exists, otherwise creates it and links it back
        /// here. Either way the row is appended to the child, not to this node, and the child is
        /// returned so the caller can continue down the value.
        /// </summary>
        public CharNodeOfferRows AddChild(char value, IOfferRow row)
        {
            CharNodeOfferRows chNode;
            if (ChildNodes.ContainsKey(value))
            {
                chNode = ChildNodes[value];
            }
            else
            {
                chNode = new CharNodeOfferRows(value);
                chNode.Parent = this;
                ChildNodes.Add(value, chNode);
            }
            chNode.RowsList.Add(row);
            return chNode;
        }

        /// <summary>
        /// Clears the children depth-first, then drops this node's own references and detaches it
        /// from Parent. This node's own dictionary is emptied only after the loop, so its keys are
        /// not changed while they are being enumerated.
        /// </summary>
        public void Clear()
        {
            foreach(var ch in ChildNodes.Keys)
            {
                ChildNodes[ch].Clear();
            }
            RowsList.Clear();
            ChildNodes.Clear();
            Parent = null;
        }
    }

    /// <summary>
    /// класс индекса при поиске по первым буквам
    /// </summary>
    public class CharNodeIndex : Dictionary<char, CharNodeOfferRows>
    {
        /// <summary>
        /// учитывать регистры букв в строках при поиске
        /// </summary>
        public bool CaseSensitive { get; set; }

        /// <summary>
        /// Returns the existing root for c or adds a new one keyed by that character; root nodes
        /// have no Parent.
        /// </summary>
        public CharNodeOfferRows GetOrCreateRootNode(char c)
        {
            if (ContainsKey(c))
            {
                return this[c];
            }
            CharNodeOfferRows chNode = new CharNodeOfferRows(c);
            this.Add(chNode.CharValue, chNode);
            return chNode;
        }

        /// <summary>
        /// Null or empty values are ignored. Example with MaxLevel 3 and value "abcd",
        /// case-insensitive: "ABCD" puts the row in root 'A', then in children 'B' and 'C'; the
        /// loop stops at i = 3, so 'D' gets no node.
        /// </summary>
        public void AddOfferRow(string indexPropertyValue, IOfferRow offerRow)
        {
            if (String.IsNullOrEmpty(indexPropertyValue))
            {
                return;
            }

            string val;
            if (!CaseSensitive)
            {
                // Culture-sensitive upper-casing; Select uses the same call so that its keys
                // match.
                val = indexPropertyValue.ToUpper();
            }
            else
            {
                val = indexPropertyValue;
            }                

            CharNodeOfferRows chNode = GetOrCreateRootNode(val[0]);
            chNode.RowsList.Add(offerRow);
            int len = val.Length;
            // A MaxLevel of zero or less indexes the full length of the value.
            if (this.MaxLevel > 0)
            {
                len = this.MaxLevel;
            }
            for (int i = 1; i < len; ++i)
            {
                // Stops early when the value is shorter than MaxLevel.
                if(i >= val.Length)
                {
                    break;
                }
                chNode = chNode.AddChild(val[i], offerRow);
            }
        }

        /// <summary>
        /// поиск значения предложений по первым буквам
        /// </summary>
        public IOfferRow[] Select(string pattern)
        {
            // An empty pattern yields an empty array rather than every row.
            if (String.IsNullOrEmpty(pattern))
            {
                return new IOfferRow[0];
            }

            string tmpPattern;
            if (!CaseSensitive)
            {
                tmpPattern = pattern.ToUpper();
            }
            else
            {
                tmpPattern = pattern;
            }

            if (!ContainsKey(tmpPattern[0]))
            {
                return new IOfferRow[0];
            }

            var chNode = this[tmpPattern[0]];
            // Descends at most MaxLevel characters, and any missing child means no row starts with
            // the pattern. Example: "ab" with MaxLevel 3 ends at node 'B' and returns that node's
            // rows as they are.
            for (int i = 1; i < tmpPattern.Length; ++i)
            {
                if (i >= MaxLevel)
                    break;
                if (chNode.ChildNodes.ContainsKey(tmpPattern[i]))
                {
                    chNode = chNode.ChildNodes[tmpPattern[i]];
                    continue;
                }
                else
                {
                    return new IOfferRow[0];
                }
            }

            if(pattern.Length <= MaxLevel)
            {
                return chNode.RowsList.ToArray();
            }

            // The tree covers only the first MaxLevel characters, so for longer patterns each row
            // is checked against the whole pattern. This check uses the row's NativeID, not the
            // value that was passed to AddOfferRow.
            List<IOfferRow> listRows = new List<IOfferRow>();
            for(int i = 0; i < chNode.RowsList.Count; ++i)
            {
                if(CaseSensitive)
                {
                    if (chNode.RowsList[i].NativeID.StartsWith(pattern, StringComparison.CurrentCulture))
                    {
                        listRows.Add(chNode.RowsList[i]);
                    }
                }
                else
                {
                    if (chNode.RowsList[i].NativeID.StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase))
                    {
                        listRows.Add(chNode.RowsList[i]);
                    }
                }

            }
            return listRows.ToArray();
        }

        /// <summary>
        /// Hides Dictionary.Clear rather than overriding it, so the recursive node clearing runs
        /// only when Clear is called through a CharNodeIndex reference.
        /// </summary>
        public void Clear()
        {
            foreach(var ch in this.Keys)
            {
                this[ch].Clear();
            }
            base.Clear();
        }

        /// <summary>
        /// максимальный уровень, который будет отслеживать отдельные буквы
        /// </summary>
        public int MaxLevel
        {
            // Should stay the same between indexing and searching, because Select assumes the tree
            // is built to exactly this depth.
            get;
            set;
        } = 3;
    }
}
