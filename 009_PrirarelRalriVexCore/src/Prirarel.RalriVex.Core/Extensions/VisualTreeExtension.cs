/*
 * Lazily walks an element's visual tree depth-first and yields each descendant of the requested
 * type, parents before their children. Siblings are yielded in child-index order.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class VisualTreeExtension
    {
        /// <summary>
        /// Gets all descendants of the element in the visual tree that are of type <typeparamref name="T"/>.
        /// </summary>
        public static IEnumerable<T> GetVisualDescendants<T>(this DependencyObject obj) where T : DependencyObject
        {
            // A null element yields an empty sequence rather than throwing.
            if (obj == null)
            {
                yield break;
            }

            // The child count is re-read on every pass. Because iteration is lazy, changes to the
            // tree during enumeration show up in the results.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child is T match)
                {
                    yield return match;
                }

                // Children that do not match are still searched, so matches nested under other
                // element types are found.
                foreach (var descendant in child.GetVisualDescendants<T>())
                {
                    yield return descendant;
                }
            }
        }
    }
}
