/*
 * Copies a RadGridView's selected zones into a bindable list in one direction only, since no
 * change callback pushes the list back to the grid. After each selection change it asks the
 * delete-selected-zones command of the grid's view model to re-check whether it can run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrisaDex.Zenneria.ViewModels;
using Microsoft.Xaml.Behaviors;
using Prism.Commands;
using Telerik.Windows.Controls;

namespace PrisaDex.Zenneria.Views
{
    public class RadGridViewSelectedItemsBehavior : Behavior<RadGridView>
    {
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register(
                "SelectedItems",
                typeof(IList),
                typeof(RadGridViewSelectedItemsBehavior),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public IList SelectedItems
        {
            get => (IList)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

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

        private void OnSelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (SelectedItems == null)
            {
                SelectedItems = new List<Ls346Zone>();
            }

            // OfType skips rows that are not Ls346Zone instead of throwing.
            var selectedItems = AssociatedObject.SelectedItems.OfType<Ls346Zone>().ToList();

            // A List<Ls346Zone> is refilled in place; any other list type is replaced.
            if (SelectedItems is List<Ls346Zone> selectedZones)
            {
                selectedZones.Clear();
                selectedZones.AddRange(selectedItems);
            }
            else
            {
                SelectedItems = selectedItems;
            }

            // Nothing is re-queried when the DataContext is another type or the command is not a
            // DelegateCommandBase.
            var vm = AssociatedObject.DataContext as Ls346HeaterOutputViewModel;
            (vm?.DeleteSelectedZonesCommand as DelegateCommandBase)?.RaiseCanExecuteChanged();
        }
    }
}
