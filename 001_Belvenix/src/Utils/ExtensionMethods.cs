/*
 * Static helpers for WPF visual trees, list cloning, word cleanup and enum descriptions. The tree
 * helpers walk VisualTreeHelper depth-first, either up through parents or down through children,
 * and return null when nothing of the wanted type is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;


namespace Belvenix.Utils
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Find the control's parent object with a specified DependencyObject type name
        /// </summary>
        /// <typeparam name="T">DependencyObject</typeparam>
        /// <param name="depObj"></param>
        /// <returns>The control's parent of specified type</returns>
        public static T GetParent<T>(this DependencyObject depObj) where T : DependencyObject
        {
            // The search starts at the parent, so depObj itself is never returned. Past the root
            // the parent is null, and the recursive call then returns null.
            if (depObj == null) return null;
            var parentObject = System.Windows.Media.VisualTreeHelper.GetParent(depObj);
            return parentObject as T ?? parentObject.GetParent<T>();
        }
        /// <summary>
        /// Find the control's child object with a specified DependencyObject type name
        /// </summary>
        /// <typeparam name="T">DependencyObject</typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
        public static T GetChildOfType<T>(this DependencyObject depObj)
            where T : DependencyObject
        {
            // Depth-first: each child is tested before its own descendants, and the first match in
            // that order is returned. depObj itself is not tested.
            if (depObj == null) return null;

            for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? child.GetChildOfType<T>();
                if (result != null) return result;
            }
            return null;
        }
        /// <summary>
        /// Find a control's all children of specified type
        /// </summary>
        /// <typeparam name="T">Children's type name</typeparam>
        /// <param name="depObj"></param>
        /// <param name="children"></param>
        public static void GetChildrenOfType<T>(this DependencyObject depObj, ref List<T> children)
            where T : DependencyObject
        {
            // Appends every descendant of type T to children in depth-first order. It also
            // descends into matches, so nested matches are collected too. depObj itself is never
            // added, children must already exist, and items already in it are kept.
            if (depObj == null || System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj) == 0) return;

            for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                if (child as T != null)
                {
                    children.Add(child as T);
                }
                GetChildrenOfType<T>(child, ref children);
            }
        }
        /// <summary>
        /// Find a ScrollView in a control
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static ScrollViewer GetScrollViewer(this DependencyObject o)
        {
            // Unlike GetChildOfType, this tests the object itself first, so a ScrollViewer passed
            // in is returned as is; otherwise it returns the first one found depth-first among the
            // descendants.
            if (o is ScrollViewer)
            { return o as ScrollViewer; }

            for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(o, i);

                var result = child.GetScrollViewer();
                if (result == null)
                    continue;
                else
                    return result;
            }
            return null;
        }
        /// <summary>
        /// Clone a IList
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="listToClone"></param>
        /// <returns></returns>
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
        {
            // Each item is copied through its own Clone, so how deep the copy goes depends on T.
            // The result is a new List<T>.
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// The diacritics removed are the code points U+064B through U+0652, and the replacement
        /// inserts U+200C. A null input makes Regex.Replace throw ArgumentNullException.
        /// </summary>
        public static string CleanWord(this string input)
        {
            // Remove diacritics
            string cleanWord = Regex.Replace(input, @"[\u064B-\u0652]", "");

            // Replace control character with ZWNJ
            cleanWord = Regex.Replace(cleanWord, @"[\u001F]", "\u200C");

            return cleanWord;
        }

        /// <summary>
        /// Retrieves the description of an enum value.
        /// </summary>
        /// <param name="value">The enum value.</param>
        /// <returns>The description of the enum value, or the enum value name if no description is found.</returns>
        public static string GetDescription(this Enum value)
        {
            // GetField finds a field only when ToString yields a single member name. A combined
            // flags value or an undefined number such as (SomeEnum)42 has no field, so its
            // ToString text is returned.
            FieldInfo fieldInfo = value.GetType().GetField(value.ToString());

            if (fieldInfo == null) return value.ToString();

            DescriptionAttribute attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute)) as DescriptionAttribute;

            return attribute != null ? attribute.Description : value.ToString();
        }


    }
}
