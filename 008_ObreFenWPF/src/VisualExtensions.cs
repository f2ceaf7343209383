/*
 * Searches the visual tree depth first for the first element whose runtime type is exactly the
 * given type, so subclasses do not match. Templates are applied along the way so that templated
 * children exist. A null element, or a child that is not a Visual, yields null.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ObreFen.WPF
{
    public static class VisualExtensions
    {
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
                return null;
            if (element.GetType() == type)
                return element;
            Visual foundElement = null;
            if (element is FrameworkElement)
                (element as FrameworkElement).ApplyTemplate();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                foundElement = GetDescendantByType(VisualTreeHelper.GetChild(element, i) as Visual, type);
                if (foundElement != null)
                    break;
            }
            return foundElement;
        }
    }
}
