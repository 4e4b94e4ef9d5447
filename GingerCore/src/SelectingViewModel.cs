/*
 * Describes how a list of objects of one type is shown for selection: a title, a description, the
 * property to display, extra properties for more columns, and a single or multiple selection mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GingerCore
{
    public class SelectingViewModel
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public PropertyInfo DisplayProperty { get; }

        public PropertyInfo[] AddedProperies { get;  }

        public Type SelectingType
        {
            get; set;
        }

        public enum SelectingMode
        {
            single, array
        }

        /// <summary>
        /// Properties are found by reflection on objectsType; added member names with no public
        /// property are dropped, while an unknown display member leaves DisplayProperty null.
        /// </summary>
        public SelectingViewModel(Type objectsType, string displayMember, string[] addedMembers)
        {
            DisplayProperty = objectsType.GetProperty(displayMember);
            List<PropertyInfo> lst = new List<PropertyInfo>(addedMembers.Length);
            for (int i = 0; i < addedMembers.Length; ++i)
            {
                PropertyInfo pi = objectsType.GetProperty(addedMembers[i]);
                if (pi != null)
                    lst.Add(pi);
            }
            AddedProperies = lst.ToArray();
        }

        public SelectingViewModel(Type objectsType, string displayMember)
        {
            DisplayProperty = objectsType.GetProperty(displayMember);
            AddedProperies = new PropertyInfo[0];
        }

        public SelectingMode Mode { get; set; }
    }
}
