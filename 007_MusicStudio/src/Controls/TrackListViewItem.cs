/*
 * The row container of a TrackListView. Clicks of the row's buttons bubble up to it: a check box
 * raises OnCheckedClicked, a button tagged "Edit" OnEditClicked and one tagged "Delete"
 * OnDeleteClicked. The drag marks are dependency properties, so the row template can show them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MusicStudio.Controls
{
    public class TrackListViewItem : ListViewItem
    {
        public enum ItemDropPositions
        {
            None,
            Before,
            After
        }

        public delegate void ItemClickHandler(TrackListViewItem item);

        public event ItemClickHandler OnEditClicked;
        public event ItemClickHandler OnDeleteClicked;
        public event ItemClickHandler OnCheckedClicked;

        public static readonly DependencyProperty IsUnderDragCursorProperty = DependencyProperty.Register("IsUnderDragCursor", typeof(bool), typeof(TrackListViewItem), new PropertyMetadata(false));
        public static readonly DependencyProperty IsBeingDraggedProperty = DependencyProperty.Register("IsBeingDragged", typeof(bool), typeof(TrackListViewItem), new PropertyMetadata(false));
        public static readonly DependencyProperty ItemDropPositionProperty = DependencyProperty.Register("ItemDropPosition", typeof(ItemDropPositions), typeof(TrackListViewItem), new PropertyMetadata(ItemDropPositions.None));

        public TrackListViewItem()
        {
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(onButtonClick));
        }

        public bool IsUnderDragCursor
        {
            get { return (bool)GetValue(IsUnderDragCursorProperty); }
            set { SetValue(IsUnderDragCursorProperty, value); }
        }

        public bool IsBeingDragged
        {
            get { return (bool)GetValue(IsBeingDraggedProperty); }
            set { SetValue(IsBeingDraggedProperty, value); }
        }

        public ItemDropPositions ItemDropPosition
        {
            get { return (ItemDropPositions)GetValue(ItemDropPositionProperty); }
            set { SetValue(ItemDropPositionProperty, value); }
        }

        private void onButtonClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = e.OriginalSource as FrameworkElement;
            if (button is CheckBox)
                OnCheckedClicked?.Invoke(this);
            else if ("Edit".Equals(button?.Tag))
                OnEditClicked?.Invoke(this);
            else if ("Delete".Equals(button?.Tag))
                OnDeleteClicked?.Invoke(this);
        }
    }
}
