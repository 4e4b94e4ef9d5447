/*
 * Carries one LexemJoin to event handlers; it is set once in the constructor and exposed read-only
 * through LexemComb.
 */
using System;


namespace RaltaTec.ZenlaToCore
{
    public class LexemCombinationEventArgs : EventArgs
    {
        #region Fields
        LexemJoin _lexemCombination;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Stores the reference as given; null is not rejected.
        /// </summary>
        public LexemCombinationEventArgs(LexemJoin value)
        {
            _lexemCombination = value;
        }
        #endregion Constructors

        #region Properties
        public LexemJoin LexemComb
        {
            get { return _lexemCombination; }
        }
        #endregion Properties

    }
}
