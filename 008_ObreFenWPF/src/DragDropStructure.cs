/*
 * The data of DragAndDropItemsControlBehavior: what is dragged (DragData), which groups of items
 * an ItemsControl takes (DragDataGroupCollection), and each registered source or target
 * (DragDropContainer), which compares equal to its ItemsControl.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObreFen.WPF
{
    public enum DragDataGroupType
    {
        MobileDevices,
        FixedDevices
    }

    public interface IDragDataItem
    {
        DragDataGroupType DragDropGroup { get; }
    }
}

namespace ObreFen.WPF.Structure
{
    public delegate bool DropValidationCallback(IEnumerable<object> items);

    public class DragData
    {
        public DragData(IEnumerable<object> data)
        {
            Data = data?.Where(d => d != null).ToList();
            Type = Data?.FirstOrDefault()?.GetType();
        }

        public IEnumerable<object> Data { get; }

        public Type Type { get; }

        /// <summary>
        /// Only items of one type are dragged together.
        /// </summary>
        public bool CanStartDrag() => Type != null && Data.All(d => d.GetType() == Type);
    }

    public class DragDataGroupCollection : Collection<DragDataGroupType>
    {
        public static DragDataGroupCollection Empty => new DragDataGroupCollection();
    }

    public class DragDropContainer
    {
        public DragDropContainer(ItemsControl itemsControl, DragDataGroupCollection groups = null, string identityCode = null)
        {
            ItemsControl = itemsControl;
            Groups = groups;
            IdentityCode = identityCode;
        }

        public ItemsControl ItemsControl { get; }
        public DragDataGroupCollection Groups { get; set; }
        public string IdentityCode { get; set; }

        /// <summary>
        /// The panel around the ItemsControl, which is made hit-test invisible while a drag
        /// cannot end on it.
        /// </summary>
        public Panel ParentPanel => VisualTreeHelper.GetParent(ItemsControl) as Panel;

        public static bool operator ==(DragDropContainer container, ItemsControl control) => container?.ItemsControl == control;
        public static bool operator !=(DragDropContainer container, ItemsControl control) => !(container == control);
        public override bool Equals(object obj) => ReferenceEquals(this, obj);
        public override int GetHashCode() => base.GetHashCode();
    }
}
