/*
 * Collect general WPF helpers for checking open windows, spreading list items across several
 * collections, pulling a window back inside its screen's working area, and walking the visual tree
 * up or down to find elements by type and name. Both AllocateRandomBy overloads take the shuffled
 * source items one at a time and give each to the target that currently holds the fewest, then
 * empty the source. Targets that start equal therefore end up differing by at most one item. The
 * downward Find helpers build on the recursive FindVisualChildren iterator.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public static class CommonExtensions
    {
        /// <summary>
        /// An empty name matches any window of type T; otherwise the window's Name must equal name
        /// exactly, case included.
        /// </summary>
        public static bool IsWindowOpen<T>(string name = "") where T : Window
        {
            return string.IsNullOrEmpty(name) ? Application.Current.Windows.OfType<T>().Any()
                                              : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
        }

        /// <summary>
        /// The counts include what each target already holds, so fuller targets receive fewer new
        /// items. Example: targets holding 2, 0 and 0 items with four new items evolve to 2,1,0
        /// then 2,1,1 then 2,2,1 then 2,2,2, so they receive 0, 2 and 2 items.
        /// </summary>
        public static void AllocateRandomBy<T>(this IList<T> source, IList<IRangeObservableCollection<T>> targets)
        {
            if (source == null || source.Count == 0 || targets == null || targets.Count == 0)
            {
                return;
            }

            // These copies track the running counts during the loop; the real targets are touched
            // only once each, through AddRange, after all choices are made.
            var targetsData = targets.Where(t => t != null).Select(t => t.ToList()).ToList();
            var itemsToAdd = new List<List<T>>();

            for (int i = 0; i < targets.Count; i++)
            {
                itemsToAdd.Add(new List<T>());
            }

            if (targetsData.Count == 0)
            {
                return;
            }

            var itemsToProc = source.ToList();

            itemsToProc.Shuffle();

            while (itemsToProc.Count != 0)
            {
                // The head of the shuffled list is always taken, and ties go to the earliest
                // target, so the randomness comes only from the Shuffle order.
                var item = itemsToProc.FirstOrDefault();
                var minItemsCount = targetsData.Min(t => t.Count);
                var list = targetsData.First(t => t.Count == minItemsCount);
                var idx = targetsData.IndexOf(list);
                list.Add(item);
                itemsToAdd[idx].Add(item);
                // Removes the head, because item came from position 0 and Remove deletes the first
                // equal element.
                itemsToProc.Remove(item);
            }

            for (int i = 0; i < targets.Count; i++)
            {
                targets[i].AddRange(itemsToAdd[i]);
            }

            // The source is emptied only after every target has been filled; the early returns
            // leave it untouched.
            source.Clear();
        }

        public static void AllocateRandomBy<T>(this IList<T> source, IList<ObservableCollection<T>> targets)
        {
            if (source == null || source.Count == 0 || targets == null || targets.Count == 0)
            {
                return;
            }

            // Rebinding the parameter to a filtered copy drops null targets without changing the
            // caller's list. Items then go straight into the collections, so each Add raises its
            // own change notification.
            targets = targets.Where(t => t != null).ToList();

            if (targets.Count == 0)
            {
                return;
            }

            var itemsToProc = source.ToList();

            itemsToProc.Shuffle();

            while (itemsToProc.Count != 0)
            {
                var item = itemsToProc.FirstOrDefault();
                var minItemsCount = targets.Min(t => t.Count);
                var list = targets.First(t => t.Count == minItemsCount);
                list.Add(item);
                itemsToProc.Remove(item);
            }

            source.Clear();
        }

        /// <summary>
        /// Returns the original order followed by each target's contents, separated by "||". With
        /// seven items and three empty targets, the items go to targets 1,2,3,1,2,3,1, giving sizes
        /// 3, 2 and 2.
        /// </summary>
        public static string TestAllocation2()
        {
            var addOne = new List<int>() { 1, 2, 3, 4, 5, 6, 7 };
            var collections = new List<ObservableCollection<int>>()
            {
                new ObservableCollection<int>(),
                new ObservableCollection<int>(),
                new ObservableCollection<int>()
            };

            var result = string.Join(" ", addOne);

            addOne.AllocateRandomBy(collections);

            return result + " || " + string.Join(" || ", collections.Select(t => string.Join(" ", t)));
        }

        /// <summary>
        /// Runs 100 rounds with source sizes and target counts taken from RandomProvider, and
        /// returns each source followed by its split, one round per paragraph.
        /// </summary>
        public static string TestAllocation()
        {
            var initial = new List<IList<int>>();
            var targets = new List<IList<ObservableCollection<int>>>();

            var result = "";

            for (int x = 0; x < 100; x++)
            { 
                var addOne = new List<int>();

                var size = RandomProvider.GetInt(1, 20);

                addOne.AddRange(Enumerable.Range(1, size));

                initial.Add(addOne);

                var collections = new List<ObservableCollection<int>>();

                var collectionCount = RandomProvider.GetInt(1, 5);

                for (int i = 0; i < collectionCount; i++)
                {
                    collections.Add(new ObservableCollection<int>());
                }

                targets.Add(collections);

                result += Environment.NewLine + Environment.NewLine + string.Join(", ", addOne);

                addOne.AllocateRandomBy(collections);

                result += Environment.NewLine + string.Join(" | ", collections.Select(t => string.Join(", ", t)));
            }

            return result;
        }

        /// <summary>
        /// Removes one matching occurrence for each entry in itemsToRemove, so an item listed twice
        /// removes two copies; entries not present are ignored.
        /// </summary>
        public static void RemoveRange<T>(this IList<T> list, IList<T> itemsToRemove)
        {
            foreach (T item in itemsToRemove)
            {
                list.Remove(item);
            }
        }

        public static void EnsureVisible(this Window window)
        {
            try
            {
                // GetWorkingArea uses the screen that contains the largest part of the rectangle;
                // the window's coordinates are truncated to int.
                var rect = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Rectangle((int)window.Left,
                                                                                                 (int)window.Top,
                                                                                                 (int)window.Width,
                                                                                                 (int)window.Height));
                // Each pair of lines clamps one axis: the first shifts the window back when its
                // far edge overhangs, and the second shifts it forward when its near edge is
                // outside. Example: working area 0 to 1920, Left 1800, Width 400: this line adds
                // min(0, 1920 - 1800 - 400) = -280, giving Left 1520, and the next line adds
                // nothing. A window wider than the area ends aligned to the left edge, because the
                // second line runs last.
                window.Left += Math.Min(0, rect.Left + rect.Width - window.Left - window.Width);
                window.Left -= Math.Min(0, window.Left - rect.Left);
                window.Top += Math.Min(0, rect.Top + rect.Height - window.Top - window.Height);
                window.Top -= Math.Min(0, window.Top - rect.Top);
            } 
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so callers never see an exception from
                // this method.
                LogManager.ServerLog.Exception(e);
            }
        }

        /// <summary>
        /// Each matching child is yielded before its own descendants, giving depth-first pre-order,
        /// and children that do not match are still searched. A null start yields an empty
        /// sequence.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        public static T FindVisualChild<T>(this FrameworkElement frameworkElement, string name) where T : FrameworkElement
        {
            if (frameworkElement == null)
                return null;

            // Returns the first match in depth-first order, or null. An element with that name
            // deep in an earlier branch wins over a shallower one in a later branch.
            return FindVisualChildren<T>(frameworkElement).FirstOrDefault(c => c?.Name == name);
        }

        public static IEnumerable<FrameworkElement> FindVisualChildren(this FrameworkElement frameworkElement, string name)
        {
            // Returns null rather than an empty sequence for a null element, so callers must check
            // before enumerating.
            if (frameworkElement == null)
                return null;

            return FindVisualChildren<FrameworkElement>(frameworkElement).Where(c => c?.Name == name);
        }

        public static T FindVisualChild<T>(this FrameworkElement frameworkElement) where T : FrameworkElement
        {
            if (frameworkElement == null)
                return null;

            return FindVisualChildren<T>(frameworkElement).FirstOrDefault();
        }

        /// <summary>
        /// The search starts at the visual parent, so child itself is never matched. With
        /// exactMatch false, Name.Contains is used, so an empty parentName matches any ancestor of
        /// type T.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child, string parentName, bool exactMatch = true) where T : DependencyObject
        {
            if (child == null)
                return null;

            T parent = null;
            var dependencyObject = VisualTreeHelper.GetParent(child);

            do
            {
                // The walk returns null at the first ancestor that is not a FrameworkElement, even
                // when a match lies above it.
                if (!(dependencyObject is FrameworkElement frameworkElement))
                {
                    return null;
                }
                if ((exactMatch ? frameworkElement.Name == parentName : frameworkElement.Name.Contains(parentName)) && frameworkElement is T)
                {
                    parent = (T)dependencyObject;
                    break;
                }
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            } while (dependencyObject != null);

            return parent;
        }

        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            if (child == null)
                return null;

            T parent = null;
            var dependencyObject = VisualTreeHelper.GetParent(child);

            do
            {
                if (!(dependencyObject is FrameworkElement frameworkElement))
                {
                    return null;
                }
                if (frameworkElement is T)
                {
                    parent = (T)dependencyObject;
                    break;
                }
                // Unlike the overload above, only the first step uses the visual tree. Later steps
                // follow the logical Parent, which is null for template-generated elements, and
                // that ends the walk.
                dependencyObject = frameworkElement.Parent;
            } while (dependencyObject != null);

            return parent;
        }

        public static T FindFirstParent<T>(this DependencyObject child) where T : DependencyObject
        {
            if (child == null)
                return null;

            T parent = null;
            var dependencyObject = VisualTreeHelper.GetParent(child);

            // Ancestors that are not FrameworkElements are stepped over rather than ending the
            // search, and the walk continues up the visual tree to its root.
            while (dependencyObject != null)
            {
                if (dependencyObject is FrameworkElement && dependencyObject is T)
                {
                    parent = (T)dependencyObject;
                    break;
                }
                else
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }
            }

            return parent;
        }
    }
}
