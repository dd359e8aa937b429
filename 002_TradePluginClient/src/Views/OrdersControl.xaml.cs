namespace TradePlugin.Client.Views
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    using TradePlugin.Client.Extensions;

    /// <summary>
    ///     Interaction logic for OrdersControl.xaml
    /// </summary>
    public partial class OrdersControl
    {
        #region Fields

        /// <summary>
        ///     The sorting.
        /// </summary>
        private Tuple<DataGridColumn, ListSortDirection> _sorting;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="OrdersControl" /> class.
        /// </summary>
        public OrdersControl()
        {
            this.InitializeComponent();

            // A change of ItemsSource resets the grid's view and its sort, so the saved sort is
            // put back after each refresh.
            GuiExtensions.AddValueChangedHandler(ItemsControl.ItemsSourceProperty, this.DataGrid, this.ItemsSourceChanged);

            // Only columns that exist at construction are watched; columns added later do not
            // record their sort.
            foreach (var column in this.DataGrid.Columns)
            {
                GuiExtensions.AddValueChangedHandler(DataGridColumn.SortDirectionProperty, column, this.OnColumnSort);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     The on column sort.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="eventArgs">
        ///     The event args.
        /// </param>
        private void OnColumnSort(object sender, EventArgs eventArgs)
        {
            var column = sender as DataGridColumn;
            // A sort direction cleared to null is ignored, so the last real sort stays saved,
            // including when this class clears it below.
            if (column?.SortDirection == null)
            {
                return;
            }

            this._sorting = Tuple.Create(column, column.SortDirection.Value);
        }

        /// <summary>
        ///     The items source changed.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="eventArgs">
        ///     The event args.
        /// </param>
        private void ItemsSourceChanged(object sender, EventArgs eventArgs)
        {
            // Until the user has sorted once, the new data keeps whatever order it arrives in.
            if (this._sorting == null)
            {
                return;
            }

            this.DataGrid.Items.SortDescriptions.Clear();

            foreach (var column in this.DataGrid.Columns)
            {
                // Columns are matched by Header, not by reference, so the saved column need not be
                // the same instance; two columns with equal headers would both be marked.
                if (Equals(column.Header, this._sorting.Item1.Header))
                {
                    this.DataGrid.Items.SortDescriptions.Add(
                        new SortDescription(this._sorting.Item1.SortMemberPath, this._sorting.Item2));
                    column.SortDirection = this._sorting.Item2;
                }
                else
                {
                    // Other columns lose their arrow so only one column shows a sort direction.
                    column.SortDirection = null;
                }
            }

            // Refresh applies the new sort descriptions to the items already shown.
            this.DataGrid.Items.Refresh();
        }

        #endregion
    }
}
