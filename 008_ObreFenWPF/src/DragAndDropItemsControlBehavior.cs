/*
 * Turns ItemsControls into drag sources and drop targets through attached properties, and moves
 * items between their bound collections. Setting IsDragSource or IsDropTarget registers a
 * DragDropContainer for the control in one of two static dictionaries keyed by GroupName, and
 * hooks its mouse or Drop handlers. A left press records the start point; a move past the
 * threshold builds a DragData and runs DragDrop.DoDragDrop, while targets whose groups do not fit
 * lose hit testing for the duration. On Drop, the source is found in the target's group by which
 * ItemsSource holds every dropped item, and the items move from source list to target list on the
 * UI thread. All state is static and shared across every control, including the flags that hold
 * back and replay a press on an already selected ListBoxItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.WPF.Structure;
using ObreFen.WPF.Utilities;

namespace ObreFen.WPF
{
	public static class DragAndDropItemsControlBehavior
	{
		#region Ordinary Field Define
		
		/// <summary>
		/// Window-relative position of the last left press; OnMouseMove measures drag distance
		/// against it in the same coordinate frame.
		/// </summary>
		private static Point _startPoint;

		/// <summary>
		/// Registered drag sources, one list per GroupName; the empty-string key matches the
		/// default GroupName and is created by the static constructor.
		/// </summary>
		private static Dictionary<string, List<DragDropContainer>> _dragSources;

		/// <summary>
		/// Registered drop targets per GroupName; DoDragDrop looks across all groups, while Drop
		/// only consults the target's own group.
		/// </summary>
		private static Dictionary<string, List<DragDropContainer>> _dropTargets;

		public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragAndDropItemsControlBehavior), new UIPropertyMetadata(false, IsDropTargetUpdated));

		public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragAndDropItemsControlBehavior), new UIPropertyMetadata(false, IsDragSourceUpdated));

		/// <summary>
		/// Defaults to the empty string so a control without a GroupName lands in the preset
		/// empty-string group; a change creates missing keys and moves any existing registration.
		/// </summary>
		public static readonly DependencyProperty GroupNameProperty = DependencyProperty.RegisterAttached("GroupName", typeof(string), typeof(DragAndDropItemsControlBehavior), new UIPropertyMetadata("", GroupNameUpdated));

		public static readonly DependencyProperty ItemGroupsProperty = DependencyProperty.RegisterAttached("ItemGroups", typeof(DragDataGroupCollection), typeof(DragAndDropItemsControlBehavior), new UIPropertyMetadata(DragDataGroupCollection.Empty, ItemGroupUpdated));

		/// <summary>
		/// DoDragDrop never offers a target whose code equals the source's code; targets with a
		/// null code are not filtered on identity.
		/// </summary>
		public static readonly DependencyProperty IdentityCodeProperty = DependencyProperty.RegisterAttached("IdentityCode", typeof(string), typeof(DragAndDropItemsControlBehavior), new UIPropertyMetadata(null, IdentityCodeUpdated));

		/// <summary>
		/// Consulted by Drop with the filtered items; returning false cancels the move.
		/// </summary>
		public static readonly DependencyProperty DropValidationCallbackProperty = DependencyProperty.RegisterAttached("DropValidationCallback", typeof(DropValidationCallback), typeof(DragAndDropItemsControlBehavior), new UIPropertyMetadata(null));

		/// <summary>
		/// When true (the default), a drag only starts if the dragged IDragDataItem entries share
		/// exactly one DragDropGroup.
		/// </summary>
		public static readonly DependencyProperty CheckDragGroupProperty = DependencyProperty.RegisterAttached("CheckDragGroup", typeof(bool), typeof(DragAndDropItemsControlBehavior), new UIPropertyMetadata(true));

		/// <summary>
		/// Movement beyond this on either axis starts a drag; e.g. press at (10,10), pointer now at
		/// (12,10) gives |−2| &gt; 1, so a drag begins.
		/// </summary>
		private static readonly double MinimumHorizontalDragDistance = 1;

		private static readonly double MinimumVerticalDragDistance = 1;

		/// <summary>
		/// Press held back by HandlePreviewMouseDown on an already selected ListBoxItem, kept so
		/// HandleMouseUp can raise it again.
		/// </summary>
		private static MouseButtonEventArgs _blockedEvent;

		private static ListBoxItem _blockedItem;

		/// <summary>
		/// True only while DragDrop.DoDragDrop runs, so the mouse up that ends a drag does not
		/// replay the held-back press.
		/// </summary>
		private static bool _isDragging;
		
		#endregion

		#region Constructor

		/// <summary>
		/// Runs once before the first use of any member, so both dictionaries and their
		/// empty-string keys exist before any property callback fires.
		/// </summary>
		static DragAndDropItemsControlBehavior()
		{
			TabletHelper.DisableWPFTabletSupport();
			InitializeDragDropCollections();
		}
		#endregion

		#region Public Methods
		
		/// <summary>
		/// A null value is replaced by DragDataGroupCollection.Empty and written back, so callers
		/// and new containers always get a non-null collection.
		/// </summary>
		public static DragDataGroupCollection GetItemGroups(DependencyObject obj)
        {
	        var value = (DragDataGroupCollection) obj.GetValue(ItemGroupsProperty);
	        if (value == null)
	        {
		        value = DragDataGroupCollection.Empty;
		        obj.SetValue(ItemGroupsProperty, value);
	        }

	        return value;
		}

		public static void SetItemGroups(DependencyObject obj, DragDataGroupCollection value)
		{
			obj.SetValue(ItemGroupsProperty, value);
		}

		public static string GetGroupName(DependencyObject obj)
		{
			return (string)obj.GetValue(GroupNameProperty);
		}

		public static void SetGroupName(DependencyObject obj, string value)
		{
			obj.SetValue(GroupNameProperty, value);
		}

		public static bool GetIsDropTarget(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsDropTargetProperty);
		}

		public static void SetIsDropTarget(DependencyObject obj, bool value)
		{
			obj.SetValue(IsDropTargetProperty, value);
		}

		public static bool GetIsDragSource(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsDragSourceProperty);
		}

		public static void SetIsDragSource(DependencyObject obj, bool value)
		{
			obj.SetValue(IsDragSourceProperty, value);
		}

		public static string GetIdentityCode(DependencyObject obj)
		{
			return (string)obj.GetValue(IdentityCodeProperty);
		}
		public static void SetIdentityCode(DependencyObject obj, string value)
		{
			obj.SetValue(IdentityCodeProperty, value);
		}

		public static bool GetCheckDragGroup(DependencyObject obj)
		{
			return (bool)obj.GetValue(CheckDragGroupProperty);
		}
		public static void SetCheckDragGroup(DependencyObject obj, bool value)
		{
			obj.SetValue(CheckDragGroupProperty, value);
		}
		public static DropValidationCallback GetDropValidationCallback(DependencyObject obj)
		{
			return (DropValidationCallback)obj.GetValue(DropValidationCallbackProperty);
		}
		public static void SetDropValidationCallback(DependencyObject obj, DropValidationCallback value)
		{
			obj.SetValue(DropValidationCallbackProperty, value);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Each step is guarded, so a repeated call neither replaces existing dictionaries nor
		/// throws on a duplicate empty-string key.
		/// </summary>
		private static void InitializeDragDropCollections()
		{
			if (_dragSources == null)
			{
				_dragSources = new Dictionary<string, List<DragDropContainer>>();
			}
			if (_dropTargets == null)
			{
				_dropTargets = new Dictionary<string, List<DragDropContainer>>();
			}
			if (!_dragSources.Any(p => p.Key == string.Empty))
			{
				_dragSources.Add(string.Empty, new List<DragDropContainer>());
			}
			if (!_dropTargets.Any(p => p.Key == string.Empty))
			{
				_dropTargets.Add(string.Empty, new List<DragDropContainer>());
			}
		}
		/// <summary>
		/// Expects dp to be an ItemsControl. Add returns early while ItemsSource is null, so the
		/// Loaded handler retries registration and Unloaded drops it again.
		/// </summary>
		private static void IsDragSourceUpdated(DependencyObject dp, DependencyPropertyChangedEventArgs args)
		{
			bool flag = (bool)args.NewValue;
			var itemsControl = dp as ItemsControl;
			if (flag)
			{
				Add(_dragSources, itemsControl);
				itemsControl.Loaded += new RoutedEventHandler(DragSource_Loaded);
				itemsControl.Unloaded += new RoutedEventHandler(DragSource_Unloaded);
				itemsControl.PreviewMouseMove += new MouseEventHandler(OnMouseMove);
				itemsControl.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnLeftButtonDown);
				itemsControl.PreviewMouseDown += HandlePreviewMouseDown;
				itemsControl.MouseUp += HandleMouseUp;
			}
			else
			{
				// Handlers are static methods, so a newly created delegate compares equal to the
				// subscribed one and unsubscribes it.
				itemsControl.PreviewMouseMove -= new MouseEventHandler(OnMouseMove);
				itemsControl.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(OnLeftButtonDown);
				itemsControl.PreviewMouseDown -= HandlePreviewMouseDown;
				itemsControl.MouseUp -= HandleMouseUp;
				itemsControl.Loaded -= new RoutedEventHandler(DragSource_Loaded);
				itemsControl.Unloaded -= new RoutedEventHandler(DragSource_Unloaded);
				Remove(_dragSources, itemsControl);
			}
		}
		/// <summary>
		/// Also switches AllowDrop, so turning the property off stops the control from receiving
		/// drops at all.
		/// </summary>
		private static void IsDropTargetUpdated(DependencyObject dp, DependencyPropertyChangedEventArgs args)
		{
			bool flag = (bool)args.NewValue;
            ItemsControl itemsControl = dp as ItemsControl;
			itemsControl.AllowDrop = flag;
			if (flag)
			{
				Add(_dropTargets, itemsControl);
				itemsControl.Unloaded += new RoutedEventHandler(DropTarget_Unloaded);
				itemsControl.Loaded += new RoutedEventHandler(DropTarget_Loaded);
				itemsControl.Drop += new DragEventHandler(Drop);
			}
			else
			{
				itemsControl.Unloaded -= new RoutedEventHandler(DropTarget_Unloaded);
				itemsControl.Loaded -= new RoutedEventHandler(DropTarget_Loaded);
				itemsControl.Drop -= new DragEventHandler(Drop);
				Remove(_dropTargets, itemsControl);
			}
		}
		/// <summary>
		/// Skips controls without an ItemsSource and controls already listed under their current
		/// group. The container captures ItemGroups and IdentityCode at this moment; later changes
		/// reach it through ItemGroupUpdated and IdentityCodeUpdated.
		/// </summary>
		private static void Add(Dictionary<string, List<DragDropContainer>> dictionary, object sender)
		{
			ItemsControl control = sender as ItemsControl;
			if (control?.ItemsSource == null)
			{
				return;
			}
            DependencyObject obj2 = sender as DependencyObject;
			string groupName = GetGroupName(obj2);
            // Containers are compared directly with the control here and throughout the class.
            if (dictionary.FirstOrDefault(p => p.Key == groupName).Value.Any(g => g == control))
			{
				return;
			}
			DragDataGroupCollection myItemGroups = GetItemGroups(control);
			string identityCode = GetIdentityCode(control);
			dictionary[groupName].Add(new DragDropContainer(control, myItemGroups, identityCode));
		}
		/// <summary>
		/// Same guards as Add; removes every container for the control under its current GroupName
		/// only.
		/// </summary>
		private static void Remove(Dictionary<string, List<DragDropContainer>> dictionary, object sender)
		{
            ItemsControl control = sender as ItemsControl;
            if (control?.ItemsSource == null)
			{
				return;
			}
			DependencyObject obj2 = sender as DependencyObject;
			string groupName = GetGroupName(obj2);
            if (dictionary.FirstOrDefault(p => p.Key == groupName).Value.Any(g => g == control))
			{
				dictionary[groupName].RemoveAll(g => g == control);
			}
		}

		/// <summary>
		/// Ensures both dictionaries hold the new key, then moves an existing registration. For
		/// example, going from "A" to "B", the container in _dragSources["A"] is removed and a
		/// fresh one added to _dragSources["B"]. A control not yet registered only gets the keys
		/// and registers under "B" on its next Add.
		/// </summary>
		private static void GroupNameUpdated(DependencyObject dp, DependencyPropertyChangedEventArgs args)
		{
			ItemsControl control = dp as ItemsControl;
			var NewGroupName = (string)args.NewValue;
			if (!_dragSources.Any(p => p.Key == NewGroupName))
			{
				_dragSources.Add((string)args.NewValue, new List<DragDropContainer>());
			}
			if (!_dropTargets.Any(p => p.Key == NewGroupName))
			{
				_dropTargets.Add((string)args.NewValue, new List<DragDropContainer>());
			}
            // Only the first group that holds the control is cleaned; the new container re-reads
            // ItemGroups and IdentityCode from the control.
            var group = _dragSources.Where(p => p.Value.Any(k => k == control));
			if (group != null && group.Count() > 0)
			{
				group.First().Value.RemoveAll(g => g == control);
				if (!_dragSources[(string)args.NewValue].Any(p => p == control))
				{
					_dragSources[NewGroupName].Add(new DragDropContainer(control, GetItemGroups(control), GetIdentityCode(control)));
				}
			}
			var targetGroup = _dropTargets.Where(p => p.Value.Any(k => k == control));
			if (targetGroup.Count() > 0)
			{
				targetGroup.First().Value.RemoveAll(g => g == control);
				if (!_dropTargets[NewGroupName].Any(p => p == control))
				{
					_dropTargets[NewGroupName].Add(new DragDropContainer(control, GetItemGroups(control), GetIdentityCode(control)));
				}
			}
		}
		/// <summary>
		/// Updates Groups on every container for the control in both dictionaries; ToList
		/// materialises the query before the lambda mutates the containers.
		/// </summary>
		private static void ItemGroupUpdated(DependencyObject dp, DependencyPropertyChangedEventArgs args)
		{
			DragDataGroupCollection newItemGroups = args.NewValue as DragDataGroupCollection;
			ItemsControl control = dp as ItemsControl;
			if (control != null)
			{
				var sourceResult = _dragSources.SelectMany(s => s.Value.Where(v => v == control));
				var destinationResult = _dropTargets.SelectMany(s => s.Value.Where(v => v == control));
				var mergedResult = sourceResult.Concat(destinationResult);
				mergedResult.ToList().ForEach(c => { c.Groups = newItemGroups; });
			}
		}

		/// <summary>
		/// Same propagation as ItemGroupUpdated, for IdentityCode.
		/// </summary>
		private static void IdentityCodeUpdated(DependencyObject dp, DependencyPropertyChangedEventArgs args)
		{
			var newIdentityCode = args.NewValue as string;
			var control = dp as ItemsControl;
			if (control != null)
			{
				var sourceResult = _dragSources.SelectMany(s => s.Value.Where(v => v == control));
				var destinationResult = _dropTargets.SelectMany(s => s.Value.Where(v => v == control));
				var mergedResult = sourceResult.Concat(destinationResult);
				mergedResult.ToList().ForEach(c => { c.IdentityCode = newIdentityCode; });
			}
		}
		/// <summary>
		/// Window-relative, matching the frame OnMouseMove uses.
		/// </summary>
		private static void OnLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_startPoint = e.GetPosition(null);
		}
		#region DragSources -> Loaded / Unloaded
		private static void DragSource_Loaded(object sender, RoutedEventArgs e)
		{
			Add(_dragSources, sender);
		}

		private static void DragSource_Unloaded(object sender, RoutedEventArgs e)
		{
			Remove(_dragSources, sender);
		}
		#endregion
		#region DropTargets -> Loaded / Unloaded
		private static void DropTarget_Loaded(object sender, RoutedEventArgs e)
		{
			Add(_dropTargets, sender);
		}

		private static void DropTarget_Unloaded(object sender, RoutedEventArgs e)
		{
			Remove(_dropTargets, sender);
		}

		#endregion
		#endregion

		#region Drop Functions
		/// <summary>
		/// Accepts a drop only if the target is registered in its group, its item type matches
		/// DragData.Type, a different source in the same group holds all dropped items, and at
		/// least one item is not already in the target.
		/// </summary>
		private static void Drop(object sender, DragEventArgs e)
		{
            ItemsControl targetControl = sender as ItemsControl;
            if (targetControl == null || targetControl.ItemsSource == null)
			{
				return;
			}
			if (!_dropTargets[GetGroupName(targetControl)].Any(p => p == targetControl))
			{
				return;
			}
			// Single requires the ItemsSource type to have exactly one generic argument; e.g.
			// ObservableCollection<Foo> yields Foo.
			Type targetType = targetControl.ItemsSource.GetType().GetGenericArguments().Single();
			DragData droppedData = e.Data.GetData(typeof(DragData)) as DragData;
			if (droppedData == null || !droppedData.Type.Equals(targetType))
			{
				return;
			}
			var items = droppedData.Data;
			if (items == null || items.Count() == 0)
			{
				return;
			}
			// The first source in the target's group whose ItemsSource contains every dropped item
			// is treated as the origin.
			DragDropContainer workItems = _dragSources[GetGroupName(targetControl)].FirstOrDefault(p => p.ItemsControl.ItemsSource.ContainsAll(items));
			ItemsControl sourceControl = workItems?.ItemsControl;
			if (sourceControl == null)
			{
				return;
			}
			if (targetControl == sourceControl)
			{
				return;
			}
            IRangeObservableCollection sourceList = (IRangeObservableCollection)sourceControl.ItemsSource;
            IRangeObservableCollection targetList = (IRangeObservableCollection)(targetControl).ItemsSource;
			// Deferred query: it is evaluated again for Count, for the callback and inside the UI
			// action, each time against the target list as it is then.
			var filteredItems = items.Where(i => !targetList.Contains(i)).Distinct();
			if (filteredItems.Count() == 0)
			{
				return;
			}
			DropValidationCallback@delegate = GetDropValidationCallback(targetControl);
			// The validation callback runs inside the started task rather than in the Drop
			// handler; only the list changes are sent to the UI thread.
			Action action = () => {
				if (@delegate != null && !@delegate(filteredItems))
				{
					return;
				}
				SyncNotifyExtension.InvokeInUIThread(() => {
					// Items go in reversed order; e.g. dragged [a, b, c] is added to the target as
					// [c, b, a] and removed from the source in the same order.
					var reversedList = filteredItems.Reverse().ToList();
					targetList.AddRange(reversedList);
					sourceList.RemoveRange(reversedList);
					// Refreshes the default views of both lists so sorting and filtering apply to
					// the moved items.
					UpdateTarget(targetControl);
					UpdateTarget(sourceControl);
				});
			};
			System.Threading.Tasks.Task.Factory.StartNew(action);
		}

		private static void UpdateTarget(ItemsControl itemsControl)
		{
			// A null view is tolerated through the null-conditional call.
			var collectionView = CollectionViewSource.GetDefaultView(itemsControl.ItemsSource);
			collectionView?.Refresh();
		}
		#endregion

		/// <summary>
		/// Starts a drag operation for the selected items of a ListBox (or the item under the cursor of any other ItemsControl)
		/// once the pointer has moved beyond the minimum drag distance with the left mouse button or a stylus button pressed.
		/// </summary>
		private static void OnMouseMove(object sender, MouseEventArgs e)
		{
			Point point = e.GetPosition(null);
			Vector vector = _startPoint - point;
			// A pressed stylus button counts as a pressed left button.
			if (e.StylusDevice?.StylusButtons?.Any(b => b.StylusButtonState == StylusButtonState.Down) == true || e.LeftButton == MouseButtonState.Pressed)
			{
				if (Math.Abs(vector.X) > MinimumHorizontalDragDistance
				    || Math.Abs(vector.Y) > MinimumVerticalDragDistance)
				{
					ItemsControl control = sender as ItemsControl;
					if (control == null)
					{
						return;
					}
					DragData data = null;

					ListBox listBox = sender as ListBox;

					if (listBox != null)
					{
						List<object> dragData = listBox.SelectedItems.Cast<object>().ToList();

						if (dragData != null && dragData.Count > 0)
						{
							// With several selected items, the item under the pointer is moved to
							// index 0 so it leads the DragData; Remove is a no-op if it was
							// absent, and Insert then adds it.
							if (dragData.Count>1)
							{
								var item = control.GetObjectAtPoint<ListBoxItem>(e.GetPosition(control));
								dragData.Remove(item);
								dragData.Insert(0, item);
							}
							data = new DragData(dragData);
						}
					}
					else if (sender is ItemsControl)
					{
						// Controls that are not ListBoxes drag only the single data item under the
						// pointer.
						object dataFromSource = GetDataFromSource(control, e.GetPosition(control));
						if (dataFromSource != null)
						{
							data = new DragData(new[] { dataFromSource });
						}
					}
					if (data != null)
					{
						DoDragDrop(control, data);
					}
				}
			}
		}

		/// <summary>
		/// Only affects ListBoxes. A press on an already selected item is marked handled, so the
		/// ListBox keeps its multi-selection for a following drag, and the press is stored for
		/// replay.
		/// </summary>
		private static void HandlePreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			var listBox = sender as ListBox;
			if (listBox == null)
			{
				return;
			}

			_blockedItem = null;

			var mouseButtonEvent = e;
			// The filter callback does the work, setting _blockedItem when the first ListBoxItem
			// under the pointer is selected.
			VisualTreeHelper.HitTest(listBox,
					HitTestFilterCallback,
					HitTestResultCallback,
					new PointHitTestParameters(e.GetPosition(listBox)));

			if (_blockedItem != null)
			{
				e.Handled = true;
				_blockedEvent = mouseButtonEvent;
			}
		}

		/// <summary>
		/// If no drag happened, the stored press is raised again as MouseDown on the item, so a
		/// plain click still reaches it. _blockedItem is cleared only by the next preview press.
		/// </summary>
		private static void HandleMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (_isDragging == false && _blockedItem != null && _blockedEvent != null)
			{
				_blockedEvent.Handled = false;
				_blockedEvent.RoutedEvent = Mouse.MouseDownEvent;
				_blockedItem.RaiseEvent(_blockedEvent);
				_blockedEvent = null;
			}
		}

		/// <summary>
		/// Ends hit testing at the first ListBoxItem met, selected or not; it is recorded only when
		/// selected.
		/// </summary>
		private static HitTestFilterBehavior HitTestFilterCallback(DependencyObject hitObject)
		{
			ListBoxItem listBoxItem = hitObject as ListBoxItem;

			if (listBoxItem != null)
			{
				if (listBoxItem.IsSelected)
				{
					_blockedItem = listBoxItem;
				}

				return HitTestFilterBehavior.Stop;
			}

			return HitTestFilterBehavior.Continue;
		}

		/// <summary>
		/// The result itself is not used; stopping at the first result ends the walk.
		/// </summary>
		private static HitTestResultBehavior HitTestResultCallback(HitTestResult result)
		{
			return HitTestResultBehavior.Stop;
		}

		/// <summary>
		/// Disables hit testing on the parent panels of unsuitable drop targets during a drag and
		/// restores it afterwards. DragDrop.DoDragDrop blocks until the drop ends, so the adorner
		/// is disposed and the panels restored only after it returns; _isDragging is reset in
		/// finally even on an early return.
		/// </summary>
		private static void DoDragDrop(ItemsControl source, DragData data)
		{
			if (data.Data == null || data.Data.Count() == 0)
			{
				return;
			}
			if (!data.CanStartDrag())
			{
				return;
			}
			bool checkDragGroup = GetCheckDragGroup(source);

			// https://social.msdn.microsoft.com/Forums/vstudio/en-US/76d7aff8-4998-45a6-8c79-dc5cbb0e429d/iscapturedmouse-stays-true-if-doragdrop-used-with-capturemouse?forum=wpf#381cae46-b3e2-4b53-8bf6-51c30fc23a25
			// Reset Mouse Capture => DragDrop.DoDragDrop called - Implicitly captures the Mouse internally
			// => Any children of the Item within the ItemsControl that captures the mouse (e.g. Drag Behavior done with MouseDown) are not operational anymore,
			// e.g. ColorPickers that did an e.g. CaptureMouse on MouseDown to have similar behaviour to a WPF slider

			_isDragging = true;
			try
			{
				// All Items that get dropped should be of the same DragGroupType, and since every type of multiselect pretty much applies only to one ViewModel contained in an ItemsControl, I honestly don't see why this assumption should be wrong
				// Initially this should be checked when creating a DragData Instance, but since .NET -Framework does not help out at all, we have to do it like this.
				var groups = data.Data.Where(d => d is IDragDataItem).Select(d => (d as IDragDataItem).DragDropGroup).Distinct().ToList();
				if (checkDragGroup && groups.Count != 1)
				{
					return;
				}
				string sourceIdentityCode = GetIdentityCode(source);

				// Being able to drag an item onto an adorner of the source OR drag and drop items around in the source does not make sense
				// We only would have -> ItemsControl1.(DragDropContainer)[Adorner] -> ItemsControl2.?
				// Filter down destinations in advance (Validity and IdentityCode). This avoids CopyItem(Task) getting started etc.
				var validDestinations = _dropTargets.SelectMany(t => t.Value)
					.Where(i => groups.Count > 0 && i.Groups?.Any(g => g == groups[0]) == true && (i.IdentityCode == null || i.IdentityCode != sourceIdentityCode));
				var sourcesToDisable = _dropTargets.SelectMany(t => t.Value).Except(validDestinations);
				// ToList takes a snapshot for the adorner, while validDestinations and
				// sourcesToDisable stay deferred queries.
				var gmts = validDestinations.Select(t => (UIElement)t.ItemsControl).ToList();

				SetHitTestVisible(sourcesToDisable, false);

				ItemsControlDraggableAdorner draggableAdorner = new ItemsControlDraggableAdorner(source, data, gmts);
				// Offers only the Move effect, matching Drop, which removes items from the source.
				DragDrop.DoDragDrop(source, data, DragDropEffects.Move);

				draggableAdorner.Dispose();

				SetHitTestVisible(sourcesToDisable, true);
			}
			finally
			{
				_isDragging = false;
			}
		}

		/// <summary>
		/// Containers without a ParentPanel are skipped.
		/// </summary>
		private static void SetHitTestVisible(IEnumerable<DragDropContainer> containers, bool isHitTestVisible)
		{
			foreach (var container in containers)
			{
				if (container.ParentPanel != null)
				{
					container.ParentPanel.IsHitTestVisible = isHitTestVisible;
				}
			}
		}

		/// <summary>
		/// It would be better to have this as an extension method, but then it would not be instantly visible that ,
		/// for an ItemsControl, e.g. a Combobox, the InputHitTest always returns the Combobox instance itself. QUOTE from stackOverflow:
		/// InputHitTest: Implements basic hit testing, based on the coordinate values passed in. This method can be overridden for controls that want to implement custom hit testing.
		/// This can be used in drag and drop scenarios to make decisions based on default or custom hit testing behavior.
		/// Reason for this: ItemsControl surface (such as ComboBox) does not support hit testing.
		/// So what we have to do is to get the visual container by doing hit test against the element that _is_ under mouse (pointOnDragSource).
		/// </summary>
		private static object GetDataFromSource(ItemsControl source, Point point)
		{
			// Walks up from the hit element's parent until ItemFromContainer returns something
			// other than UnsetValue, i.e. until an item container is reached. For a TextBlock
			// inside an item's template, the walk ends at that item's container and returns its
			// data item; reaching the source itself returns null.
			UIElement element = source.InputHitTest(point) as UIElement;
			if (element != null)
			{
				object dataAtPoint = DependencyProperty.UnsetValue;
				while (dataAtPoint == DependencyProperty.UnsetValue)
				{
					element = VisualTreeHelper.GetParent(element) as UIElement;
					if (element == source)
					{
						return null;
					}
					dataAtPoint = source.ItemContainerGenerator.ItemFromContainer(element);
				}

				if (dataAtPoint != DependencyProperty.UnsetValue)
				{
					return dataAtPoint;
				}
			}
			return null;
		}
	}
}
