/*
 * Keeps a DataGrid's multi-selection and a bindable list of zones in step in both directions.
 * Replacing the bound list from outside reselects those items in the grid, while a grid selection
 * change copies the selected zones into the bound list. The updatingFromGrid flag, set only while
 * the grid side writes the property, stops that write from flowing back and resetting the grid.
 */
namespace PrisaDex.Zenneria.Views
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using Microsoft.Xaml.Behaviors;

    public class DataGridSelectedItemsBehavior : Behavior<DataGrid>
    {
        private bool updatingFromGrid;

        public IList SelectedItems
        {
            get => (IList)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        /// <summary>
        /// Two-way by default, so the list written from the grid side reaches the bound source
        /// without a binding mode in XAML.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(IList), typeof(DataGridSelectedItemsBehavior),
                                        new FrameworkPropertyMetadata(null,
                                                                      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      OnSelectedItemsChanged));


        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += OnSelectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= OnSelectionChanged;
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Does nothing before the behavior is attached or while the grid itself is writing the
            // property.
            if (d is DataGridSelectedItemsBehavior behavior && behavior.AssociatedObject != null && !behavior.updatingFromGrid)
            {
                behavior.AssociatedObject.SelectedItems.Clear();
                // A null or non-list value leaves the grid with nothing selected.
                if (e.NewValue is IList list)
                {
                    foreach (var item in list)
                    {
                        behavior.AssociatedObject.SelectedItems.Add(item);
                    }
                }
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list set here comes from the grid: it must not be copied back to the grid, which would clear its selection
            updatingFromGrid = true;
            if (SelectedItems == null)
            {
                SelectedItems = new List<Ls346Zone>();
            }

            // Cast throws if any selected row is not an Ls346Zone.
            var selectedItems = AssociatedObject.SelectedItems.Cast<Ls346Zone>().ToList();

            // An existing List<Ls346Zone> is refilled in place, keeping the same instance; any
            // other list type is replaced by the new list.
            if (SelectedItems is List<Ls346Zone> selectedZones)
            {
                selectedZones.Clear();
                selectedZones.AddRange(selectedItems);
            }
            else
            {
                SelectedItems = selectedItems;
            }
            updatingFromGrid = false;
        }
    }
}
