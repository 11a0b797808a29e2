/*
 * Copies data between two objects or lists of the same type. CopyAllTo assigns every public
 * property and field not marked with SkipPropertyAttribute, and CopyBindingList refills the target
 * list with the source's items.
 */
using System;
using LandaTra;

namespace OBMETIA.Tools
{
    static class cDataCopy
    {
        public static void CopyAllTo<T>(T source, T target)
        {
            Type t = typeof(T);
            foreach (var p in t.GetFilteredProperties())
            {
                // Values are assigned as they stand, so members of reference type end up shared
                // between source and target.
                t.GetProperty(p.Name).SetValue(target, p.GetValue(source, null), null);
            }
            foreach (var f in t.GetFilteredFields())
            {
                t.GetField(f.Name).SetValue(target, f.GetValue(source));
            }
        }

        public static void CopyBindingList <T>(SafeBindingList<T> source, SafeBindingList<T> target)
        {
            // The target is emptied first; the items themselves are shared with the source, not
            // duplicated.
            target.Clear();
            foreach(var item in source)
            {
                target.Add(item);
            }
        }
    }
}
