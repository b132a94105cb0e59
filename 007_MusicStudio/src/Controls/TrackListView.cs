/*
 * Displays a list of MusicTrack items whose containers are TrackListViewItem, and lets the user
 * reorder them by dragging or drop files and folders onto them. A press on an item records the
 * dragged tracks and their ItemsSource indexes. Moving past the system drag distance starts a
 * blocking DragDrop.DoDragDrop, and OnDragEnter, OnDragOver and OnPreviewDragOver then mark the
 * hovered item, move the preview adorner and auto-scroll. OnDrop moves the tracks through
 * reflected IndexOf and Move methods on ItemsSource. All of this drag state sits in shared fields
 * that EndDragMode clears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace MusicStudio.Controls
{
	[System.Windows.StyleTypedProperty(StyleTargetType = typeof(Controls.TrackListViewItem), Property = "ItemContainerStyle")]
	public class TrackListView : ListView
	{
		/// <summary>
		/// Event data for OnFileDropEvent, holding the path strings taken from the
		/// DataFormats.FileDrop payload.
		/// </summary>
		public class FileDropRoutedEventArgs : RoutedEventArgs
		{
			public FileDropRoutedEventArgs(RoutedEvent routedEvent, string[] aDroppedPaths) : base(routedEvent)
			{
				DroppedPaths = aDroppedPaths;
			}
			public FileDropRoutedEventArgs(RoutedEvent routedEvent, object source, string[] aDroppedPaths) : base(routedEvent, source)
			{
				DroppedPaths = aDroppedPaths;
			}
			public string[] DroppedPaths { set; get; }
		}

		public delegate void FileDropHandler(object sender, FileDropRoutedEventArgs e);
		public delegate void ItemEditHandler(TrackListView list, int itemIndex);
		public delegate void ItemDoubleClickHandler(TrackListView list, int itemIndex);
		public delegate void ItemDeleteHandler(TrackListViewItem item);
		/// <summary>
		/// Receives the list's total Items.Count, not a count of checked tracks.
		/// </summary>
		public delegate void ItemCheckedHandler(int trackListCount);

		protected bool IsInDesignMode = false;

		/// <summary>
		/// Container under the mouse press that started a reorder; null whenever no reorder is in
		/// progress.
		/// </summary>
		private TrackListViewItem m_draggedItem = null;
		/// <summary>
		/// Container last marked under the drag cursor, kept so its marks can be cleared when the
		/// cursor leaves it.
		/// </summary>
		private TrackListViewItem m_dragHoveredItem = null;

		// for order mode
		private System.Windows.Point dragStartPoint;
		private AdornerLayer adornerLayer = null;
		/// <summary>
		/// Maps each dragged track to its ItemsSource index at mouse-down; this dictionary is also
		/// the drag payload that OnDrop reads back.
		/// </summary>
		Dictionary<MusicStudio.Classes.MusicTrack, int>   m_aDraggedTracks = new Dictionary<Classes.MusicTrack, int>();
		private DropPreviewAdorner overlayElement = null;
		/// <summary>
		/// Items index of the pressed container, set only once the drag threshold is passed; -1
		/// means OnDrop ignores reorder data.
		/// </summary>
		private int m_draggedItemIndex = -1;

		/// <summary>
		/// Private data format name, so reorder drags can be told apart from file drops and other
		/// drag data.
		/// </summary>
		private static readonly string REORDER_FORMAT_MARKER = "TrackListView.Reorder";

		public TrackListView() : base()
		{
			// Only read in this constructor.
			IsInDesignMode = System.ComponentModel.DesignerProperties.GetIsInDesignMode(this);

			// Recycling reuses containers while scrolling, so per-item drag marks live on
			// containers and are reset explicitly rather than tied to items.
			this.SetValue(VirtualizingPanel.VirtualizationModeProperty, VirtualizationMode.Recycling);
			// A null background is not hit-tested in WPF, so replacing the default with
			// Transparent lets empty parts of the list still receive mouse and drag events; a
			// background set by the caller is left alone.
			if(Background == Control.BackgroundProperty.GetMetadata(this).DefaultValue)
			{
				Background = System.Windows.Media.Brushes.Transparent;
			}

			// Change container style so TrackListViewItem template automatically changed.
			if (ItemContainerStyle == null)
			{
				// The template holds only a ContentPresenter, so containers show just the item
				// content without the default ListViewItem chrome.
				var itemContainerStyle = new Style();
				var template = new ControlTemplate(typeof(TrackListViewItem));
				template.VisualTree = new FrameworkElementFactory(typeof(ContentPresenter));

				Setter ss = new Setter(TemplateProperty, template);
				itemContainerStyle.Setters.Add(ss);
				ItemContainerStyle = itemContainerStyle;
			}

			m_draggedItem = null;
			m_draggedItemIndex = -1;
			m_dragHoveredItem = null;
			// Both properties are still at their false defaults here, so drop starts disabled;
			// their setters turn it on later.
			base.AllowDrop = AllowReorder || AllowFileDrop;
		}
		/// <summary>
		/// Every generated container gets the edit, delete, check and double-click handlers, which
		/// route the action back to this list's events.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			var Item = new Controls.TrackListViewItem();
			Item.OnEditClicked += Item_OnEditClicked;
			Item.OnDeleteClicked += Item_OnDeleteClicked;
			Item.OnCheckedClicked += Item_OnCheckedClicked;
			Item.MouseDoubleClick += Item_MouseDoubleClick;
			return Item;
		}

		private void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Controls.TrackListViewItem Item = sender as Controls.TrackListViewItem;
			if (Item == null) return;
			// The owning list is found from the visual tree rather than using this, like the
			// static handlers below.
			Controls.TrackListView list = MusicStudio.Classes.Utils.FindAnchestor<TrackListView>(Item);
            if (list == null)
            {
                return;
            }
			int nIndex = list.GetIndexOfItem(Item);
			// The index is range-checked because GetIndexOfItem returns -1 for containers it
			// cannot map to an item.
			if (list.OnItemDoubleClick != null && (nIndex >= 0 && nIndex < list.Items.Count))
			{
				list.OnItemDoubleClick(list, nIndex);
			}
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is TrackListViewItem;
		}

		/// <summary>
		/// Static so one handler serves containers of any list; the AllowEditTracks check keeps
		/// edits silent even if the item shows its button.
		/// </summary>
		private static void Item_OnEditClicked(TrackListViewItem Item)
		{
			if (Item == null) return;
			TrackListView list = MusicStudio.Classes.Utils.FindAnchestor<TrackListView>(Item);
			if(list == null || list.AllowEditTracks == false)
			{
				return;
			}
			int nIndex = list.GetIndexOfItem(Item);
			if(list.OnItemEdit != null && (nIndex >= 0 && nIndex < list.Items.Count))
			{
				list.OnItemEdit(list, nIndex);
			}
		}

		private static void Item_OnDeleteClicked(TrackListViewItem Item)
		{
			if (Item == null) return;
			TrackListView list = MusicStudio.Classes.Utils.FindAnchestor<TrackListView>(Item);
			if (list == null || list.AllowDeleteTracks == false)
			{
				return;
			}
			if (list.OnItemDelete != null)
			{
				list.OnItemDelete(Item);
			}
		}
		/// <summary>
		/// Fires on every check click, passing the list's item count.
		/// </summary>
		private static void Item_OnCheckedClicked(TrackListViewItem Item)
		{
			if (Item == null) return;
			Controls.TrackListView list = MusicStudio.Classes.Utils.FindAnchestor<TrackListView>(Item);
			if (list == null)
			{
				return;
			}
			if (list.OnItemChecked != null)
			{
				list.OnItemChecked(list.Items.Count);
			}
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			// Each removed item is cast to MusicTrack by the foreach, so items of any other type
			// would throw here.
			foreach (Classes.MusicTrack track in e.RemovedItems)
			{
				track.IsSelected = false;
				track.IsSingleSelectedItem = false;
			}
			base.OnSelectionChanged(e);

			// IsSingleSelectedItem ends up true only when exactly one item is selected; with two
			// or more, each selected track is set false.
			bool bSingleSelection = this.SelectedItems.Count == 1;
			foreach (Classes.MusicTrack track in this.SelectedItems)
			{
				if(track.IsSingleSelectedItem != bSingleSelection)
				{
					track.IsSingleSelectedItem = bSingleSelection;
				}
			}
			// Forces a redraw so templates bound to the changed flags repaint.
			this.InvalidateVisual();
		}

		public void OnPlayerChangedTrack(object sender, RoutedPropertyChangedEventArgs<int> e)
		{
			// Selection follows the player only in single-select mode or when fewer than two items
			// are selected, so a multi-item selection survives a track change; the flag is
			// computed now and passed into the deferred call.
			bool bDoChangeSelection = this.SelectionMode == SelectionMode.Single || this.SelectedItems.Count < 2;
			if (e.OldValue == e.NewValue)
			{
				return;
			}
			// Deferred through the dispatcher, so containers are looked up after pending layout;
			// with virtualization an off-screen index has no container and that step does nothing.
			this.Dispatcher.BeginInvoke(new Action<int, int, bool>((index2Deselect, index2Select, bChangeSelection) =>
			{
				ListViewItem container = null;
				if (index2Deselect >= 0 && index2Deselect < this.Items.Count)
				{
					container = this.ItemContainerGenerator.ContainerFromIndex(index2Deselect) as ListViewItem;
					if (container != null && bChangeSelection)
					{
						container.IsSelected = false;
					}
				}
				if (index2Select >= 0 && index2Select < this.Items.Count)
				{
					container = this.ItemContainerGenerator.ContainerFromIndex(index2Select) as ListViewItem;
					if (container != null)
					{
						if (bChangeSelection)
						{
							container.IsSelected = true;
						}
						// Focus moves to the new track even when selection is left alone.
						container.Focus();
					}
				}
			}), e.OldValue, e.NewValue, bDoChangeSelection);
		}

		/// <summary>
		/// Backed by the bubbling OnFileDropEvent, so handlers can also be attached further up the
		/// tree.
		/// </summary>
		public event FileDropHandler OnFileDrop
		{
			add { System.Diagnostics.Debug.Assert(value != null); AddHandler(OnFileDropEvent, value); }
			remove { RemoveHandler(OnFileDropEvent, value); }
		}

		public event ItemEditHandler OnItemEdit;
		public event ItemDoubleClickHandler OnItemDoubleClick;
		public event ItemDeleteHandler OnItemDelete;
		public event ItemCheckedHandler OnItemChecked;
		public static readonly RoutedEvent OnFileDropEvent = EventManager.RegisterRoutedEvent("OnFileDrop", RoutingStrategy.Bubble, typeof(FileDropHandler), typeof(TrackListView));

		public static readonly DependencyProperty AllowReorderProperty = DependencyProperty.Register("AllowReorder", typeof(bool), typeof(TrackListView), new PropertyMetadata(false, new PropertyChangedCallback(OnAllowReorderPropertyChanged)));
		/// <summary>
		/// Routes values set through the dependency property, such as from XAML, into the CLR
		/// setter so AllowDrop is updated too.
		/// </summary>
		protected static void OnAllowReorderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as TrackListView).AllowReorder = (bool)e.NewValue;
		}

		[Description("Gets or sets a value that indicates whether list items can be reordered by Drap&Drop or not.")]
		[Category("Behavior")]
		public bool AllowReorder
		{
			set
			{
				SetValue(AllowReorderProperty, value);
				// Only ORs in true; clearing AllowReorder never turns AllowDrop off.
				base.AllowDrop |= value;
			}
			get { return (bool)GetValue(AllowReorderProperty); }
		}

		public static readonly DependencyProperty AllowFileDropProperty = DependencyProperty.Register("AllowFileDrop", typeof(bool), typeof(TrackListView), new PropertyMetadata(false, new PropertyChangedCallback(OnAllowFileDropPropertyChanged)));

		public static void OnAllowFileDropPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as TrackListView).AllowFileDrop = (bool)e.NewValue;
		}

		[Description("Gets or sets a value that indicates whether files or folders can be dropped to the list (OnFileDrop events are fired) or not.")]
		[Category("Behavior")]
		public bool AllowFileDrop
		{
			set
			{
				SetValue(AllowFileDropProperty, value);
				base.AllowDrop |= value;
			}
			get { return (bool)GetValue(AllowFileDropProperty); }
		}

		public static readonly DependencyProperty DisplayAdornerOnReorderProperty = DependencyProperty.Register("DisplayAdornerOnReorder", typeof(bool), typeof(TrackListView), new UIPropertyMetadata(true));
		[Description("Gets or sets a value that indicates whether the currently dragged list item is displayed near the mouse pointer while reordering or not.")]
		[Category("Behavior")]
		public bool DisplayAdornerOnReorder
		{
			set { SetValue(DisplayAdornerOnReorderProperty, value); }
			get { return (bool)GetValue(DisplayAdornerOnReorderProperty); }
		}

		public static readonly DependencyProperty AdornerStyleProperty = DependencyProperty.Register("AdornerStyle", typeof(Style), typeof(TrackListView), new PropertyMetadata(null, new PropertyChangedCallback(OnAdornerStylePropertyChanged)));
		protected static void OnAdornerStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as TrackListView).AdornerStyle = (Style)e.NewValue;
		}
		[Description("Gets or sets the style of the DropPreviewAdorner.")]
		[Category("Behavior")]
		public Style AdornerStyle
		{
			set
			{
				SetValue(AdornerStyleProperty, value);
				if (overlayElement != null)
				{
					// An adorner already shown during a drag picks up the new style at once.
					overlayElement.Style = value;
				}
			}
			get { return (Style)GetValue(AdornerStyleProperty); }
		}

		/// <summary>
		/// Hides the base AllowDrop so it reads true whenever reordering or file drops are allowed,
		/// whatever value is assigned.
		/// </summary>
		public new bool AllowDrop
		{
			get { return base.AllowDrop || this.AllowReorder || this.AllowFileDrop; }
			set { base.AllowDrop = value || this.AllowReorder || this.AllowFileDrop; }
		}

		public static readonly DependencyProperty AllowEditTracksProperty = DependencyProperty.Register("AllowEditTracks", typeof(bool), typeof(TrackListView), new UIPropertyMetadata(false));
		[Description("Gets or sets a value that indicates whether a list item displays an edit button and throws an edit event or not.")]
		[Category("Behavior")]
		public bool AllowEditTracks
		{
			get { return (bool)GetValue(AllowEditTracksProperty); }
			set { SetValue(AllowEditTracksProperty, value); }
		}
		public static readonly DependencyProperty AllowDeleteTracksProperty = DependencyProperty.Register("AllowDeleteTracks", typeof(bool), typeof(TrackListView), new UIPropertyMetadata(true));
		[Description("Gets or sets a value that indicates whether a list item displays a delete button and throws an delete event or not.")]
		[Category("Behavior")]
		public bool AllowDeleteTracks
		{
			get { return (bool)GetValue(AllowDeleteTracksProperty); }
			set { SetValue(AllowDeleteTracksProperty, value); }
		}

		public static readonly DependencyProperty AllowUnCheckTracksProperty = DependencyProperty.Register("AllowUnCheckTracks", typeof(bool), typeof(TrackListView), new UIPropertyMetadata(false));
		[Description("Gets or sets a value that indicates whether a list item displays a checkbox to toggle its selection or not.")]
		[Category("Behavior")]
		public bool AllowUnCheckTracks
		{
			get { return (bool)GetValue(AllowUnCheckTracksProperty); }
			set { SetValue(AllowUnCheckTracksProperty, value); }
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			// A held Shift or Ctrl key means a multi-select click, so no drag is prepared and any
			// leftover drag state is cleared.
			if (AllowReorder == false || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.LeftCtrl)
				|| Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				EndDragMode();
			}
			else
			{
				this.dragStartPoint = e.GetPosition(this);
				System.Diagnostics.Debug.Assert(Classes.Utils.FindAnchestor<TrackListViewItem>(e.OriginalSource as DependencyObject) != null);
				m_draggedItem = Classes.Utils.FindAnchestor<TrackListViewItem>(e.OriginalSource as DependencyObject);
				if(m_draggedItem != null)
				{
					m_aDraggedTracks.Clear();
					// ItemsSource must expose a public IndexOf method; it is found by name through
					// reflection.
					var indexOfMethod = this.ItemsSource.GetType().GetMethod("IndexOf");
					Classes.MusicTrack track = ItemContainerGenerator.ItemFromContainer(m_draggedItem) as Classes.MusicTrack;
					if(track != null)
					{
						// Indexes are taken from ItemsSource, the collection Move will later be
						// applied to.
						int nIndex = (int)indexOfMethod.Invoke(this.ItemsSource, new object[] { track });
						m_aDraggedTracks[track] = nIndex;
						System.Diagnostics.Debug.Assert(m_aDraggedTracks.Count == 1);
					}
					if(this.SelectionMode != SelectionMode.Single)
					{
						// Pressing on an already selected track drags the whole selection;
						// pressing on an unselected one clears the selection so only that track is
						// dragged.
						if(this.SelectedItems.Contains(track))
						{
							foreach (Classes.MusicTrack item in this.SelectedItems)
							{
								if(m_aDraggedTracks.ContainsKey(item) == false)
								{
									int nIndex = (int)indexOfMethod.Invoke(this.ItemsSource, new object[] { item });
									m_aDraggedTracks[item] = nIndex;
								}
							}
						}
						else
						{
							this.SelectedItems.Clear();
						}
					}
				}
			}
			base.OnMouseLeftButtonDown(e);
		}


		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			if (m_draggedItem != null)
			{
				// A released button or an empty track set means the press never became a drag, so
				// the state is dropped.
				if (e.LeftButton != MouseButtonState.Pressed || m_aDraggedTracks.Count < 1)
				{
					EndDragMode();
				}
				else
				{
					Point posCursor = e.GetPosition(this);

					Vector diff = this.dragStartPoint - posCursor;
					// Dragging starts only after the cursor moves beyond the system minimum drag
					// distance along either axis from the press point.
					if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
						Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
					{
						AddAdornerLayer(posCursor);
						if (m_draggedItem != null)
						{
							m_draggedItem.IsBeingDragged = true;
							// Recorded here as the anchor for the Before or After marks and for
							// the move delta in OnDrop.
							m_draggedItemIndex = GetIndexOfItem(m_draggedItem);
						}
						// Keeps every dragged track selected so the whole group stays highlighted
						// while it moves.
						foreach (var item in m_aDraggedTracks)
						{
							if (this.SelectedItems.Contains(item.Key) == false)
							{
								this.SelectedItems.Add(item.Key);
							}
						}

						DataObject data = new DataObject(REORDER_FORMAT_MARKER, m_aDraggedTracks);
						DragDropEffects effects = DragDropEffects.Move;
						// DoDragDrop blocks until the drop ends or is cancelled, so the lines
						// after it run after OnDrop has already run.
						DragDrop.DoDragDrop(this, data, effects);
						e.Handled = true;
						// Only a drag that OnDrop has not ended keeps the mouse, so the next move
						// ends it.
						if (m_draggedItem != null)
						{
							this.CaptureMouse();
						}
					}
				}
			}
			base.OnPreviewMouseMove(e);
		}

		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			EndDragMode();
			base.OnPreviewMouseLeftButtonUp(e);
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			if (e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
			{
				e.Handled = true;
				// Reorder data is only accepted while this instance has its own drag going; a drag
				// from another TrackListView carries the same format but leaves m_draggedItem null
				// here, so it is refused.
				if (AllowReorder == false || m_draggedItem == null)
				{
					e.Effects = DragDropEffects.None;
				}
				else
				{
					UpdateHoveredItemOnDragMode(e.GetPosition(this));
					UpdateAdornerPosition(e.GetPosition(this));
				}
			}
			else
			{
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					e.Handled = true;
					// File drops are claimed either way; when not allowed the effect becomes None
					// so the cursor shows a refusal.
					if (AllowFileDrop == false)
					{
						e.Effects = DragDropEffects.None;
					}
				}
				else
				{
					base.OnDragEnter(e);
				}
			}
		}

		protected override void OnPreviewDragOver(DragEventArgs e)
		{
			if (e.Data.GetDataPresent(REORDER_FORMAT_MARKER) && m_draggedItem != null)
			{
				double y = e.GetPosition(this).Y;
				// Auto-scroll zone is 10% of the dragged item's height; for a 30-pixel item the
				// list scrolls one line when the cursor is within 3 pixels of its top or bottom
				// edge.
				double nThreshold = m_draggedItem.ActualHeight * 0.1;
				if (y < nThreshold)
				{
					// The scroll command is sent from the dragged item so it routes up to the
					// enclosing ScrollViewer.
					ScrollBar.LineUpCommand.Execute(null, m_draggedItem);
				}
				else if (y > this.ActualHeight - nThreshold)
				{
					ScrollBar.LineDownCommand.Execute(null, m_draggedItem);
				}
			}
			base.OnPreviewDragOver(e);
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			if (e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
			{
				e.Handled = true;
				if (AllowReorder == false || m_draggedItem == null)
				{
					e.Effects = DragDropEffects.None;
				}
				else
				{
					UpdateHoveredItemOnDragMode(e.GetPosition(this));
					UpdateAdornerPosition(e.GetPosition(this));
				}
			}
			else
			{
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					e.Handled = true;
					if (AllowFileDrop == false)
					{
						e.Effects = DragDropEffects.None;
					}
				}
				else
				{
					base.OnDragOver(e);
				}
			}
		}

		protected override void OnDrop(DragEventArgs e)
		{
			if (AllowReorder && e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
			{
				Dictionary<Classes.MusicTrack, int> aDraggedTracks = e.Data.GetData(REORDER_FORMAT_MARKER) as Dictionary<Classes.MusicTrack, int>;
				if (aDraggedTracks == null || aDraggedTracks.Count <= 0 || m_draggedItemIndex < 0)
				{
					return;
				}
				int nMoveDelta = 0;
				// The container under the cursor is the drop target; a drop on empty space falls
				// back to the last index, moving the tracks toward the end.
				TrackListViewItem ItemHit = Classes.Utils.GetItemAtPosition<TrackListViewItem>(this, e.GetPosition(this), true);
				int targetIndex = GetIndexOfItem(ItemHit);
				if(targetIndex < 0)
				{
					targetIndex = this.Items.Count - 1;
				}
				if(targetIndex >= 0)
				{
					// All dragged tracks shift by the same delta; with the pressed item at 2 and
					// the drop on 5, delta is 3, so tracks recorded at 2 and 3 go to 5 and 6.
					nMoveDelta = targetIndex - m_draggedItemIndex;
				}
				if(nMoveDelta == 0)
				{
					return;
				}
				// ItemsSource must also expose a public Move(int, int), found by name through
				// reflection.
				var moveMethod = this.ItemsSource.GetType().GetMethod("Move");
				var indexOfMethod = this.ItemsSource.GetType().GetMethod("IndexOf");
				// Tracks are moved from the far end first, so a move never shifts a track that is
				// still to be moved past its target: 2 and 3 dropped on 5 end at 5 and 6.
				int nPlaced = 0;
				foreach (var keyPair in nMoveDelta > 0 ? aDraggedTracks.OrderByDescending(k => k.Value) : aDraggedTracks.OrderBy(k => k.Value))
				{
					// The current index is looked up again because earlier moves in this loop
					// shift the other tracks.
					int nIndex = (int)indexOfMethod.Invoke(this.ItemsSource, new object[] { keyPair.Key });
					// Targets are clamped to the list bounds less the places already taken by the
					// tracks moved before; in a 10-item list a track recorded at 8 with delta 3
					// goes to 9, not 11, and one recorded at 7 then goes to 8.
					int targetIndex2Move = Math.Min(Math.Max(nMoveDelta > 0 ? 0 : nPlaced, keyPair.Value + nMoveDelta), this.Items.Count - 1 - (nMoveDelta > 0 ? nPlaced : 0));
					nPlaced++;
					if (nIndex >= 0 && nIndex != targetIndex2Move)
					{
						moveMethod.Invoke(this.ItemsSource, new object[] { nIndex, targetIndex2Move });
					}
				}
				EndDragMode();
				e.Handled = true;
				return;
			}
			else
			{
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					e.Handled = true;
					if (AllowFileDrop == false) return;
					// A payload that is not a non-empty string array raises no event.
					string[] droppedPaths = e.Data.GetData(DataFormats.FileDrop) as string[];
					if (droppedPaths == null || droppedPaths.Length == 0)
					{
						return;
					}
					this.RaiseEvent(new FileDropRoutedEventArgs(OnFileDropEvent, droppedPaths));
				}
			}
			base.OnDrop(e);
		}

		/// <summary>
		/// The parameter receives the current cursor position, which becomes the preview's starting
		/// offset.
		/// </summary>
		protected void AddAdornerLayer(Point dragStartPoint)
		{
			if (DisplayAdornerOnReorder == false || m_draggedItem == null)
			{
				return;
			}
			overlayElement = new DropPreviewAdorner(this, m_draggedItem, dragStartPoint);
			if(overlayElement == null)
			{
				return;
			}
			overlayElement.Style = this.AdornerStyle;
			// The adorner layer is looked up once and cached, so EndDragMode can remove the
			// preview from the same layer.
			if (adornerLayer == null)
			{
				adornerLayer = AdornerLayer.GetAdornerLayer(this);
			}
			if(adornerLayer != null)
			{
				adornerLayer.Add(overlayElement);
			}
		}
		/// <summary>
		/// Both offsets are in list coordinates and place the preview's top-left at the cursor.
		/// </summary>
		protected void UpdateAdornerPosition(Point currentPositionInListView)
		{
			if (overlayElement == null)
			{
				return;
			}
			overlayElement.LeftOffset = currentPositionInListView.X;
			overlayElement.TopOffset = currentPositionInListView.Y;
		}

		private void UpdateHoveredItemOnDragMode(Point posInsideListView)
		{
			// The container under the cursor is looked up on every drag-over event, but nothing
			// changes until the cursor moves onto a different container.
			TrackListViewItem hoveredItem = Classes.Utils.GetItemAtPosition<TrackListViewItem>(this, posInsideListView, false);
			if (hoveredItem == m_dragHoveredItem)
			{
				return;
			}
			if (hoveredItem != null)
			{
				if (hoveredItem.IsUnderDragCursor == false)
				{
					hoveredItem.IsUnderDragCursor = true;
				}
				if (hoveredItem != m_draggedItem)
				{
					int nForwardIndex = this.GetIndexOfItem(hoveredItem);
					TrackListViewItem.ItemDropPositions dropPosition = TrackListViewItem.ItemDropPositions.None;
					// Items above the dragged one are marked Before, items below After; the
					// dragged item itself only gets the under-cursor flag.
					if (m_draggedItemIndex >= 0 && nForwardIndex >= 0)
					{
						if (nForwardIndex < m_draggedItemIndex)
						{
							dropPosition = TrackListViewItem.ItemDropPositions.Before;
						}
						else if (nForwardIndex > m_draggedItemIndex)
						{
							dropPosition = TrackListViewItem.ItemDropPositions.After;
						}
					}
					if (hoveredItem.ItemDropPosition != dropPosition)
					{
						hoveredItem.ItemDropPosition = dropPosition;
					}
				}
			}

			// reset previous dragHoveredItem
			if (m_dragHoveredItem != null && m_dragHoveredItem.IsUnderDragCursor)
			{
				m_dragHoveredItem.IsUnderDragCursor = false;
				m_dragHoveredItem.ItemDropPosition = TrackListViewItem.ItemDropPositions.None;

			}
			m_dragHoveredItem = hoveredItem;
		}

		/// <summary>
		/// Undoes everything a drag sets: capture, preview, item marks and recorded tracks; with no
		/// drag active it only clears already-empty state.
		/// </summary>
		private void EndDragMode()
		{
			if (this.IsMouseCaptured)
			{
				this.ReleaseMouseCapture();
			}
			if (overlayElement != null && adornerLayer != null)
			{
				adornerLayer.Remove(overlayElement);
			}
			overlayElement = null;
			if (m_draggedItem != null)
			{
				m_draggedItem.IsBeingDragged = false;
			}
			m_draggedItem = null;
			m_aDraggedTracks.Clear();
			m_draggedItemIndex = -1;

			if (m_dragHoveredItem != null)
			{
				m_dragHoveredItem.IsUnderDragCursor = false;
				m_dragHoveredItem.ItemDropPosition = TrackListViewItem.ItemDropPositions.None;
			}
			m_dragHoveredItem = null;
		}

		/// <summary>
		/// Returns the item's index in Items, or -1 for null or an unmapped container.
		/// </summary>
		public int GetIndexOfItem(TrackListViewItem item)
		{
			if (item == null) return -1;
			var itemAtContainer = ItemContainerGenerator.ItemFromContainer(item);
			if (itemAtContainer == null || itemAtContainer == DependencyProperty.UnsetValue)
			{
				// When the element is not itself a generated container, such as a
				// TrackListViewItem nested inside one, the nearest container further up is tried
				// instead.
				TrackListViewItem itemParent = Classes.Utils.FindAnchestor<TrackListViewItem>(VisualTreeHelper.GetParent(item), true);
				if(itemParent != null)
				{
					itemAtContainer = ItemContainerGenerator.ItemFromContainer(itemParent);
				}
			}
			if (itemAtContainer == null || itemAtContainer == DependencyProperty.UnsetValue) return -1;
			return Items.IndexOf(itemAtContainer);
		}


		/// <summary>
		/// Shows a live image of the dragged item that follows the cursor over the list.
		/// </summary>
		protected class DropPreviewAdorner : Adorner
		{
			public DropPreviewAdorner(UIElement adornedElement, TrackListViewItem previewedItem, Point initialPosition)
				: base(adornedElement)
			{
				Rectangle rect = new Rectangle();
				// The VisualBrush paints the item's current rendering, so the preview mirrors its
				// look.
				rect.Fill = new VisualBrush(previewedItem);
				rect.Width = previewedItem.RenderSize.Width;
				rect.Height = previewedItem.RenderSize.Height;
				// Not hit-testable, so hit tests during the drag find the items beneath the
				// preview rather than the preview itself.
				rect.IsHitTestVisible = false;
				m_Child = rect;

				m_TopLeftOffset = initialPosition;
			}

			protected override Size MeasureOverride(Size constraint)
			{
				m_Child.Measure(constraint);
				return m_Child.DesiredSize;
			}

			protected override Size ArrangeOverride(Size finalSize)
			{
				m_Child.Arrange(new Rect(finalSize));
				return finalSize;
			}

			/// <summary>
			/// There is exactly one child, so the index is ignored.
			/// </summary>
			protected override Visual GetVisualChild(int index) { return m_Child; }

			protected override int VisualChildrenCount { get { return 1; } }

			public double LeftOffset
			{
				get { return m_TopLeftOffset.X; }
				set
				{
					m_TopLeftOffset.X = value;
					UpdatePosition();
				}
			}

			public double TopOffset
			{
				get { return m_TopLeftOffset.Y; }
				set
				{
					m_TopLeftOffset.Y = value;
					UpdatePosition();
				}
			}

			/// <summary>
			/// Asking the layer to update the adorned element makes it call GetDesiredTransform
			/// again and re-place the preview; before the adorner is added there is no layer parent
			/// and nothing happens.
			/// </summary>
			private void UpdatePosition()
			{
				AdornerLayer adornerLayer = this.Parent as AdornerLayer;
				if (adornerLayer != null)
				{
					adornerLayer.Update(this.AdornedElement);
				}
			}

			/// <summary>
			/// Adds a translation by the current offsets after the layer's own transform, which is
			/// what moves the preview with the cursor.
			/// </summary>
			public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
			{
				GeneralTransformGroup result = new GeneralTransformGroup();
				result.Children.Add(base.GetDesiredTransform(transform));
				result.Children.Add(new TranslateTransform(this.LeftOffset, this.TopOffset));
				return result;
			}

			private Point m_TopLeftOffset = new Point(0, 0);
			private UIElement m_Child = null;
		}

	}

}
