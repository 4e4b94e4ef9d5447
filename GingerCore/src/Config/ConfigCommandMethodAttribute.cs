/*
 * Attribute that holds one, two or three CommandMethod values in constructor order. Readers take
 * the first through Method, test membership with Contains, or walk all of them with
 * AvailableMethods and the indexer.
 */
using System.Collections.Generic;

namespace GingerCore.Config
{
    public class ConfigCommandMethodAttribute: System.Attribute
    {
        List<CommandMethod> _methodList = new List<CommandMethod>();

        public ConfigCommandMethodAttribute(CommandMethod method)
        {
            _methodList.Add(method);
        }


        public ConfigCommandMethodAttribute(CommandMethod method1, CommandMethod method2)
        {
            _methodList.Add(method1);
            _methodList.Add(method2);
        }

        public ConfigCommandMethodAttribute(CommandMethod method1, CommandMethod method2, CommandMethod method3)
        {
            _methodList.Add(method1);
            _methodList.Add(method2);
            _methodList.Add(method3);
        }

        /// <summary>
        /// Every constructor adds at least one value, so this always returns the first one given.
        /// </summary>
        public CommandMethod Method
        {
            get { return _methodList[0]; }
        }


        public int AvailableMethods
        {
            get { return _methodList.Count; }
        }

        public bool Contains(CommandMethod method)
        {
            return _methodList.Contains(method);
        }

        /// <summary>
        /// Valid indexes run from 0 to AvailableMethods minus 1; any other index makes the list
        /// throw.
        /// </summary>
        public CommandMethod this[int index]
        {
            get { return _methodList[index]; }
        }

    }
}
