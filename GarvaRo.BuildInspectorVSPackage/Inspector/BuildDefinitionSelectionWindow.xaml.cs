/*
 * Shows every build definition of a collection in a grid, grouped by Extension and then by Line.
 * Rows are sorted by Extension, Line and Name, so the groups and the rows inside them appear in
 * ascending order. Two buttons exclude or include whichever rows are selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GarvaRo.TFSBuildInspectionModel;
using System.Windows.Data;
using System.ComponentModel;

namespace GarvaRo.BuildInspectorVSPackage.Inspector
{
    /// <summary>
    /// Interaction logic for BuildDefinitionSelectionWindow.xaml
    /// </summary>
    public partial class BuildDefinitionSelectionWindow : Window
    {
        /// <summary>
        /// This is the collection the grid displays and the buttons change.
        /// </summary>
        public BuildDefinitionCollection BDC;
        public BuildDefinitionSelectionWindow(BuildDefinitionCollection bdc)
        {
            this.BDC = bdc;
            InitializeComponent();
            // The view wraps AllBuildDefinitions; the grid binds to the view rather than the list,
            // so grouping and sorting apply without reordering the collection.
            ListCollectionView collview = new ListCollectionView(BDC.AllBuildDefinitions);
            collview.GroupDescriptions.Add(new PropertyGroupDescription("Extension"));
            collview.GroupDescriptions.Add(new PropertyGroupDescription("Line"));
            collview.SortDescriptions.Add(new SortDescription("Extension",ListSortDirection.Ascending));
            collview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
            collview.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            dataGrid1.ItemsSource = collview;
        }

        private void excludeButton_Click(object sender, RoutedEventArgs e)
        {
            // Every selected row is passed as one list; with nothing selected the list is empty.
            this.BDC.Exclude(dataGrid1.SelectedItems.Cast<BuildDefinitionRow>().ToList());
        }

        /// <summary>
        /// Included rows are Refreshing until the refresh started here reaches them.
        /// </summary>
        private void includeButton_Click(object sender, RoutedEventArgs e)
        {
            List<BuildDefinitionRow> selectedRows = dataGrid1.SelectedItems.Cast<BuildDefinitionRow>().ToList();
            this.BDC.Include(selectedRows);
            this.BDC.AsyncRefresh(selectedRows);
        }
    }
}
