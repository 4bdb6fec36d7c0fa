/*
 * Drives the main loan window: the user picks a museum, then a collection, then a loan type (out,
 * in, exchange/gift or all), and the master grid dgLoan lists matching records fetched through one
 * shared DBConnection. Selecting a master row runs the unsaved-changes check, then reloads the
 * species and specimen detail grids from that row's id and locks the form. New, edit and return
 * actions unlock it through FieldsEditable, which walks the logical tree to set the editable
 * controls. Loan-out specimens are added or returned by typing comma-separated label ids, and the
 * open record can go to Notepad, the clipboard or Excel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Reflection;
using System.Windows.Media;
using CytaLin;
using System.Diagnostics;
using System.ComponentModel;

namespace CytaLin
{
    public partial class MainLoan : Window
    {

        /// <summary>
        /// One DBConnection serves every query and save in this window. Its dataset (ds) holds the
        /// tables the grids are bound to. Its CheckChangesAndSave result decides whether a
        /// selection change reloads the details and whether the window may close. The museum and
        /// collection handlers also call it.
        /// </summary>
        private DBConnection dbconn;
        /// <summary>
        /// Replaced by a new Reports instance on each Excel export; no other method reads it.
        /// </summary>
        private Reports objReports;
        /// <summary>
        /// Kept from the constructor so the herbarium, user settings and collection settings
        /// dialogs can be opened with the same connection string.
        /// </summary>
        private string ConnectionString;
        /// <summary>
        /// Setting this applies the value to the controls at once through RefreshFieldsEditable,
        /// even when the value is unchanged. The tab control's selection handler reapplies the
        /// stored value on each tab switch.
        /// </summary>
        public bool FieldsEditable
        {
            get { return _fieldsEditable; }
            set
            {
                _fieldsEditable = value;
                RefreshFieldsEditable();
            }
        }
        private bool _fieldsEditable = false;

        /// <summary>
        /// Only writes the given message, followed by two spaces, into the login status bar item;
        /// no database work happens here.
        /// </summary>
        public void Connect(String iStatusBarMessage)
        {
            stbiLogin.Content = (iStatusBarMessage + "  ");
        }

        /// <summary>
        /// True when any of the four loan type radio buttons is checked. Reading IsChecked.Value
        /// throws if a button reports null, whereas the GetValueOrDefault checks elsewhere treat
        /// null as unchecked.
        /// </summary>
        public bool LoanTypeSelected
        {
            get
            {
                if (radioButtonLoanOut.IsChecked.Value || radioButtonLoanIn.IsChecked.Value ||
                    radioButtonExchangeGift.IsChecked.Value || radioButtonLoanAll.IsChecked.Value)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        private CommonCode objCommonCode = new CommonCode();
        /// <summary>
        /// The order matters: dbconn must receive the connection string before the populate calls,
        /// because each of them queries through it to fill a lookup combo box.
        /// </summary>
        public MainLoan(String iConnectionString)
        {
            InitializeComponent();
            try
            {
                // The version comes from the running assembly's metadata; any failure leaves the
                // label empty and only informs the user, so the window still opens.
                System.Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                lblVersion.Content = ver.ToString();
            }
            catch
            {
                lblVersion.Content = "";
                System.Windows.MessageBox.Show("Could not read application version number");
            }
            dbconn = new DBConnection();
            dbconn.ConnectionString(iConnectionString);
            ConnectionString = iConnectionString;
            populateHerbarium();
            populateTypeOfExchange();
            populateInAndOut();
            populateMuseumCollection();
        }
        /// <summary>
        /// Used when the user wants to land on the detail tab at once, for example after a double
        /// click on a loan or when creating a new one.
        /// </summary>
        private void ShowAndSelectTab(TabItem i_tabItem)
        {
            ShowTab(i_tabItem);
            i_tabItem.IsSelected = true;
        }
        /// <summary>
        /// Makes the target tab visible, collapses the other two view tabs, then moves the target
        /// to index 1 so it sits right after the search tab. Example: for tiLoanInView the tabs
        /// tiLoanOutView and tiExchangeGiftView are collapsed, and tiLoanInView is removed and
        /// reinserted at position 1.
        /// </summary>
        private void ShowTab(TabItem i_tabItem)
        {
            i_tabItem.Visibility = System.Windows.Visibility.Visible;
            if (i_tabItem != tiLoanOutView)
            {
                tiLoanOutView.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (i_tabItem != tiLoanInView)
            {
                tiLoanInView.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (i_tabItem != tiExchangeGiftView)
            {
                tiExchangeGiftView.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Once we've made the new tab visible, we need to move it to the visible part of the list (after the search tab)
            this.tabControl1.Items.Remove(i_tabItem);
            this.tabControl1.Items.Insert(1, i_tabItem);
        }
        /// <summary>
        /// The view tabs are taken out of the Items collection rather than collapsed; ShowTab and
        /// ShowAllTabs put them back at fixed positions.
        /// </summary>
        private void HideAllTabs()
        {
            this.tabControl1.Items.Remove(tiLoanOutView);
            this.tabControl1.Items.Remove(tiLoanInView);
            this.tabControl1.Items.Remove(tiExchangeGiftView);
        }
        /// <summary>
        /// Removing all three first lets the inserts at 1, 2 and 3 give a fixed order of loan out,
        /// loan in, exchange/gift, whatever positions they had before.
        /// </summary>
        private void ShowAllTabs()
        {
            // Re-add tabs after the search tab, in the desired order
            this.tabControl1.Items.Remove(tiLoanOutView);
            this.tabControl1.Items.Remove(tiLoanInView);
            this.tabControl1.Items.Remove(tiExchangeGiftView);
            this.tabControl1.Items.Insert(1, tiLoanOutView);
            this.tabControl1.Items.Insert(2, tiLoanInView);
            this.tabControl1.Items.Insert(3, tiExchangeGiftView);
            tiLoanOutView.Visibility = System.Windows.Visibility.Visible;
            tiLoanInView.Visibility = System.Windows.Visibility.Visible;
            tiExchangeGiftView.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Each check is independent, so the last checked type wins; for "All" the three tabs are
        /// shown but none is selected. GetValueOrDefault treats a null IsChecked as unchecked.
        /// </summary>
        private void ShowAndSelectTabFromRadioGroup()
        {
            if (radioButtonLoanOut.IsChecked.GetValueOrDefault() == true) ShowAndSelectTab(tiLoanOutView);
            if (radioButtonLoanIn.IsChecked.GetValueOrDefault() == true) ShowAndSelectTab(tiLoanInView);
            if (radioButtonExchangeGift.IsChecked.GetValueOrDefault() == true) ShowAndSelectTab(tiExchangeGiftView);
            if (radioButtonLoanAll.IsChecked.GetValueOrDefault() == true) ShowAllTabs();
        }
        public void RefreshFieldsEditable()
        {
            MakeFieldsEditable(_fieldsEditable);
        }
        /// <summary>
        /// Everything is disabled first and re-enabled only once a museum, a collection and a loan
        /// type are all chosen. When that condition fails, the Return button's visibility and the
        /// New button's width and label stay as they were last set.
        /// </summary>
        private void RefreshEnableSearch()
        {
            btNewLoan.IsEnabled = false;
            btReturnLoan.IsEnabled = false;
            btSearch.IsEnabled = false;
            tbSearch.IsEnabled = false;
            if (cmbMuseum.SelectedIndex != -1 && cmbCollection.SelectedIndex != -1 && LoanTypeSelected)
            {
                btNewLoan.IsEnabled = true;
                if (radioButtonLoanIn.IsChecked.Value || radioButtonLoanOut.IsChecked.Value)
                {
                    btReturnLoan.IsEnabled = true;
                }
                // For exchange/gift there is no return step, so the Return button is collapsed and
                // the New button is widened from 75 to 154 to fit its longer label.
                if (radioButtonExchangeGift.IsChecked.Value)
                {
                    btReturnLoan.Visibility = System.Windows.Visibility.Collapsed;
                    btNewLoan.Width = 154;
                    btNewLoan.Content = "New Gift/Exchange";
                }
                else
                {
                    btNewLoan.Width = 75;
                    btNewLoan.Content = "New Loan";
                    btReturnLoan.Visibility = System.Windows.Visibility.Visible;
                }
                btSearch.IsEnabled = true;
                tbSearch.IsEnabled = true;
            }
        }
        /// <summary>
        /// Depth-first and lazy: each matching child is yielded before the matches inside it, and
        /// the tree is walked only as far as the caller enumerates. A null root yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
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
        /// <summary>
        /// The logical tree can hold plain objects such as strings, so only DependencyObject
        /// children are descended into. Matches are yielded parent first, as in the visual version.
        /// </summary>
        public static IEnumerable<T> FindLogicalChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                foreach (object rawChild in LogicalTreeHelper.GetChildren(depObj))
                {
                    if (rawChild is T)
                    {
                        yield return (T)rawChild;
                    }
                    if (rawChild is DependencyObject)
                    {
                        DependencyObject child = (DependencyObject)rawChild;
                        foreach (T childOfChild in FindLogicalChildren<T>(child))
                        {
                            yield return childOfChild;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies one editability state to the whole window by type rather than by naming each
        /// field, so controls added to the form are covered without a change here.
        /// </summary>
        private void MakeFieldsEditable(bool i_editable)
        {
            // When locking, the add/return choice is also cleared, so a scanned label cannot be
            // processed until the user chooses add or return again. Unlocking does not re-enable
            // these two buttons; butEditLoan_Click does that.
            if (!i_editable)
            {
                rbAddLoanOut.IsEnabled = false;
                rbReturnLoanOut.IsEnabled = false;
                rbAddLoanOut.IsChecked = false;
                rbReturnLoanOut.IsChecked = false;
            }
            butHerbariumLO.IsEnabled = i_editable;
            butHerbariumLI.IsEnabled = i_editable;
            butHerbariumEG.IsEnabled = i_editable;

            // The search box is excluded so searching still works while the form is locked.
            foreach (TextBox tb in FindLogicalChildren<TextBox>(this)
                .Where(tb => tb != tbSearch)
            )
            {
                tb.IsReadOnly = !i_editable;
            }
            // Museum and collection selectors are excluded because they drive navigation. The
            // other combos get three properties set so a locked combo can neither be typed into
            // nor opened.
            foreach (ComboBox cb in FindLogicalChildren<ComboBox>(this)
                .Where(cb => cb != cmbMuseum && cb != cmbCollection))
            {
                cb.IsReadOnly = !i_editable;
                cb.IsHitTestVisible = i_editable;
                cb.IsEnabled = i_editable;
            }
            foreach (DatePicker dp in FindLogicalChildren<DatePicker>(this))
            {
                dp.IsEnabled = i_editable;
            }
            // The master grid dgLoan is left out because it is made read-only column by column in
            // its own AutoGeneratingColumn handler; detail grids are locked per column.
            foreach (DataGrid dg in FindLogicalChildren<DataGrid>(this)
                .Where(dg => dg != dgLoan))
            {
                foreach (DataGridColumn col in dg.Columns)
                {
                    col.IsReadOnly = !i_editable;
                }
            }
        }
        /// <summary>
        /// CommonCode decides from the raw field name and table name whether the column is shown.
        /// </summary>
        private void SetCommonVisibility(object sender, DataGridAutoGeneratingColumnEventArgs e, String tableName)
        {
            e.Column.Visibility = objCommonCode.ColumnVisibilityFieldName(e.Column.Header.ToString(), tableName);
        }
        /// <summary>
        /// Replaces the raw field name header with the display name CommonCode gives for that
        /// table.
        /// </summary>
        private void SetCommonHeader(object sender, DataGridAutoGeneratingColumnEventArgs e, String tableName)
        {
            e.Column.Header = objCommonCode.DisplayNameFromFieldName(e.Column.Header.ToString(), tableName);
        }
        /// <summary>
        /// Only DateTime columns are touched. The current culture's short date pattern is wrapped
        /// into a format string, e.g. pattern "dd.MM.yyyy" gives "{0:dd.MM.yyyy}", so dates display
        /// without a time part.
        /// </summary>
        private void SetDateFormat(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyType == typeof(DateTime))
            {
                DataGridTextColumn dataGridTextColumn = e.Column as DataGridTextColumn;
                if (dataGridTextColumn != null)
                {
                    string ShortDatePattern = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
                    dataGridTextColumn.Binding.StringFormat = "{0:" + ShortDatePattern + "}";

                    // The property name comparison is exact and case-sensitive, so only a column
                    // named exactly DATE_OF_RETURN gets the template column with a date editor.
                    if (e.PropertyName == "DATE_OF_RETURN")
                    {

                        //Replace the auto-generated text column with a template column


                        DataGridTemplateColumn column =
                          new DataGridTemplateColumn();
                        column.Header = "Date of Return";


                        //Assign the cell and editing templates for the date       
                        column.CellTemplate = (DataTemplate)this.Resources["dueDateCellTemplate"];
                        column.CellEditingTemplate =
                          (DataTemplate)this.Resources["dueDateCellEditingTemplate"];



                        // A template column has no binding of its own to sort by, so the sort path
                        // is set to keep sorting on the underlying date.
                        column.SortMemberPath = "DATE_OF_RETURN";
                        e.Column = column;
                    }
                }
            }
        }
        /// <summary>
        /// Runs only when both selections exist, passing their SelectedValue strings to
        /// DBConnection.InsertMuseumCollection.
        /// </summary>
        private void InsertMuseumCollection()
        {
            if (cmbMuseum.SelectedIndex != -1 && cmbCollection.SelectedIndex != -1)
            {
                dbconn.InsertMuseumCollection(cmbMuseum.SelectedValue.ToString(), cmbCollection.SelectedValue.ToString());
            }
        }
        private void populateMuseumCollection()
        {
            // Only the museum list is loaded at start; collections are loaded per museum in
            // cmbMuseum_SelectionChanged.
            cmbMuseum.ItemsSource = dbconn.RefreshMuseum().DefaultView;
        }
        private void populateHerbarium()
        {
            // RefreshHerbarium is called once per combo box, so each of the three herbarium combos
            // is bound to the view of its own call's result.
            cmbHerbariumLO.ItemsSource = dbconn.RefreshHerbarium().DefaultView;
            cmbHerbariumLI.ItemsSource = dbconn.RefreshHerbarium().DefaultView;
            cmbHerbariumEG.ItemsSource = dbconn.RefreshHerbarium().DefaultView;
        }
        private void populateTypeOfExchange()
        {
            cmbTypeOfExchange.ItemsSource = dbconn.RefreshTypeOfExchange().DefaultView;
        }
        private void populateInAndOut()
        {
            cmbInAndOut.ItemsSource = dbconn.RefreshInAndOut().DefaultView;
        }
        public System.DateTime TodaysDate
        {
            get 
            {
                return DateTime.Now.Date;
            }
        }
        /// <summary>
        /// Clearing ItemsSource first empties the grid when no type is checked. An empty string is
        /// passed as the search text, the same methods that search() calls with the typed text.
        /// "All" uses RefreshAll, which takes no search text.
        /// </summary>
        private void RefreshLoanGrid()
        {

            dgLoan.ItemsSource = null;
            if (radioButtonLoanOut.IsChecked.Value == true)
            {
                dgLoan.ItemsSource = dbconn.RefreshLoanOut("").DefaultView;
            }

            if (radioButtonLoanIn.IsChecked.Value == true)
            {
                dgLoan.ItemsSource = dbconn.RefreshLoanIn("").DefaultView;
            }
            if (radioButtonExchangeGift.IsChecked.Value == true)
            {
                dgLoan.ItemsSource = dbconn.RefreshExchangeGift("").DefaultView;
            }
            if (radioButtonLoanAll.IsChecked.Value == true)
            {
                dgLoan.ItemsSource = dbconn.RefreshAll().DefaultView;
            }
        }
        /// <summary>
        /// Refreshes every detail grid from the current master row. Grids whose id column is not in
        /// that row, for example the loan-out grids while loan-in rows are shown, end up empty
        /// through the catch in RefreshDetailsGrid.
        /// </summary>
        private void LoadObject()
        {
            RefreshLoanOutSpeciesGrid();
            RefreshLoanOutSpecimensGrid();
            RefreshLoanInSpeciesGrid();
            RefreshGiftAndExchangeSpeciesGrid();
        }
        /// <summary>
        /// Reads HERBARIUM_ID from the selected master row, not from a herbarium combo box. With no
        /// selection the null row throws and is caught, and a DBNull id turns into "", so both
        /// cases return an empty summary.
        /// </summary>
        private string GetHerbariumSummary()
        {
            string herbSummaryStr = "";
            try
            {
                DataRowView rowSelected = dgLoan.SelectedItem as DataRowView;
                if (rowSelected.Row["HERBARIUM_ID"].ToString() != "")
                {
                    herbSummaryStr = dbconn.HerbariumSummary(rowSelected.Row["HERBARIUM_ID"].ToString());
                }
            }
            catch
            {
                herbSummaryStr = "";
            }
            return herbSummaryStr;
        }
        /// <summary>
        /// Same lookup as GetHerbariumSummary but returns the mail address used as the recipient
        /// block in the text and Excel exports; empty when no row or no herbarium is set.
        /// </summary>
        private string GetHerbariumMailAddress()
        {
            string herbMailAddressStr = "";
            try
            {
                DataRowView rowSelected = dgLoan.SelectedItem as DataRowView;
                if (rowSelected.Row["HERBARIUM_ID"].ToString() != "")
                {
                    herbMailAddressStr = dbconn.HerbariumMailAddress(rowSelected.Row["HERBARIUM_ID"].ToString());
                }
            }
            catch
            {
                herbMailAddressStr = "";
            }
            return herbMailAddressStr;
        }
        private void RefreshHerbariumSummaryLO()
        {
            tbHerbariumSummaryLO.Text = GetHerbariumSummary();
        }
        private void RefreshHerbariumSummaryLI()
        {
            tbHerbariumSummaryLI.Text = GetHerbariumSummary();
        }
        private void RefreshHerbariumSummaryEG()
        {
            tbHerbariumSummaryEG.Text = GetHerbariumSummary();
        }
        /// <summary>
        /// Loads one detail grid for the selected master row: f receives the master id as a string
        /// and returns the table to bind. No selection, a missing column or a non-decimal id throws
        /// inside the try and leaves the grid unbound.
        /// </summary>
        private void RefreshDetailsGrid(Func<string, DataTable> f, ref DataGrid i_DetailsGrid, string i_master_id_name)
        {
            DataRowView rowSelected = dgLoan.SelectedItem as DataRowView;
            try
            {
                // The id column must be boxed as decimal; an id of another type throws
                // InvalidCastException here and empties the grid.
                decimal l_id = (decimal)rowSelected.Row[i_master_id_name];
                string l_idstr = l_id.ToString();
                // Clearing first makes the grid drop its old rows and columns before the new view
                // is bound.
                i_DetailsGrid.ItemsSource = null;
                i_DetailsGrid.ItemsSource = f.Invoke(l_idstr).DefaultView;
            }
            catch
            {
                i_DetailsGrid.ItemsSource = null;
            }
        }

        /// <summary>
        /// The species and specimen grids of a loan out are both keyed by loan_out_heading_id.
        /// </summary>
        private void RefreshLoanOutSpeciesGrid()
        {
            RefreshDetailsGrid(
                l_idstr => dbconn.RefreshLoanOutSpecies(l_idstr)
                , ref dgSpecies, "loan_out_heading_id");
        }
        private void RefreshLoanOutSpecimensGrid()
        {
            RefreshDetailsGrid(
                l_idstr => dbconn.RefreshLoanOutSpecimens(l_idstr)
                , ref dgSpecimen, "loan_out_heading_id");
        }
        private void RefreshLoanInSpeciesGrid()
        {
            RefreshDetailsGrid(
                l_idstr => dbconn.RefreshLoanInSpecies(l_idstr)
                , ref dgLoanInSpecies, "loan_in_heading_id");
        }
        private void RefreshExchangeGiftSpeciesGrid()
        {
            RefreshDetailsGrid(
                l_idstr => dbconn.RefreshGiftAndExchangeSpecies(l_idstr)
                , ref dgGESpecies, "gift_and_exchange_id");
        }
        private void RefreshGiftAndExchangeSpeciesGrid()
        {
            RefreshDetailsGrid(
                l_idstr => dbconn.RefreshGiftAndExchangeSpecies(l_idstr)
                , ref dgGESpecies, "exchange_and_gift_id");
        }
        /// <summary>
        /// Reloads the master list and every lookup combo, then the detail grids from whatever
        /// master row is selected after the reload.
        /// </summary>
        private void RefreshAll()
        {
            RefreshLoanGrid();
            populateHerbarium();
            populateTypeOfExchange();
            populateInAndOut();
            LoadObject();
        }
        /// <summary>
        /// Finds the first master row whose field, compared as a string, equals i_id, then selects
        /// and scrolls to it. Selecting raises dgLoan_SelectionChanged, which saves pending changes
        /// and reloads the details. Returns null when no row matches.
        /// </summary>
        private DataRowView GetDataRowViewByID(string i_id, String i_id_filedname)
        {
            DataRowView ret_val = null;
            int count = 0;
            foreach (DataRowView dataRowView in dgLoan.Items)
            {
                if (dataRowView[i_id_filedname].ToString().Equals(i_id))
                {
                    dgLoan.SelectedIndex = count;
                    dgLoan.ScrollIntoView(dgLoan.SelectedItem);
                    dgLoan.SelectedIndex = count;
                    ret_val = dataRowView;
                    break;
                }
                count++;
            }
            return ret_val;
        }
        /// <summary>
        /// Maps the displayed museum text to the identifier passed to the specimen queries; any
        /// text not listed is passed through unchanged.
        /// </summary>
        private String GetMuseumIdentifier()
        {
            switch (cmbMuseum.Text)
            {
                case "NHM":
                    return "O";
                case "VM":
                    return "TRH";
                case "UM":
                    return "BG";
                default:
                    return cmbMuseum.Text;
            }
        }
        /// <summary>
        /// Maps the displayed collection text to its identifier. "Vascular plant" depends on the
        /// museum as well, and an unknown collection gives "".
        /// </summary>
        String GetCollectionIdentifier()
        {
            switch (cmbCollection.Text)
            {
                case "Vascular plant":
                    if (cmbMuseum.Text == "UM")
                    {
                        return "S";
                    }
                    else
                    {
                        return "V";
                    }
                case "Fungi":
                    return "F";
                case "Lichens":
                    return "L";
                case "Moss":
                    return "B";
                case "Algae":
                    return "A";
                case "Entomology":
                    return "ENT";
                default:
                    return "";
            }

        }
        /// <summary>
        /// Throws NullReferenceException when no master row is selected, and ArgumentException when
        /// the row has no such column.
        /// </summary>
        string getSelectedLoanId(string i_master_id_name)
        {
            DataRowView rowView = dgLoan.SelectedItem as DataRowView;
            return rowView.Row[i_master_id_name].ToString();
        }
        /// <summary>
        /// Add is checked before Return, and each runs when its radio button is checked; with
        /// neither checked the user only gets the prompt, and the input is still cleared below.
        /// </summary>
        private void AddOrReturnSpecimen()
        {
            if (rbAddLoanOut.IsChecked.Value || rbReturnLoanOut.IsChecked.Value)
            {
                if (rbAddLoanOut.IsChecked.Value)
                {
                    AddSpecimen();
                }
                if (rbReturnLoanOut.IsChecked.Value)
                {
                    ReturnSpecimen();
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Select either Add or Return to add or return specimens for the loan");
            }
            // Cleared whatever the outcome, so that KeyUp does not handle the same Enter again and
            // the next scan does not run on from this one.
            textBoxLabelIdLO.Text = "";
        }

        /// <summary>
        /// Processes each comma-separated label id against the specimens already in the loan. A
        /// duplicate only shows a message and is skipped; the other ids in the same input are still
        /// added.
        /// </summary>
        private void AddSpecimen()
        {
            string museum = GetMuseumIdentifier();
            string collection = GetCollectionIdentifier();
            // Trimming also strips a trailing line break, so "a1, B2\r\n" yields "a1" and "B2".
            foreach (string lblIdenitifier in textBoxLabelIdLO.Text.Split(',').Select(val => val.Trim()))
            {
                bool found = false;
                foreach (DataRowView rowView in GetItemsSourceRows(dgSpecimen))
                {
                    // The match ignores case and surrounding spaces on the stored label, so typing
                    // "b2" finds a stored " B2".
                    if (rowView.Row["LABEL_ID"].ToString().ToUpper().Trim().Equals(lblIdenitifier.ToUpper()))
                    {
                        found = true;
                        System.Windows.MessageBox.Show("Specimen already added to loan");
                        break;
                    }
                }
                if (!found)
                {
                    // Pending dataset changes are posted before the new specimen row is written
                    // for the loan whose id is shown in lblLoanId; both grids are then reloaded
                    // because the species summary depends on the specimens.
                    dbconn.PostAllToDatabase();
                    dbconn.NewLoanOutSpecimen(lblLoanId.Content.ToString(), lblIdenitifier, museum, collection);
                    RefreshLoanOutSpecimensGrid();
                    RefreshLoanOutSpeciesGrid();
                    textBoxLabelIdLO.Text = "";
                }
            }
        }
        /// <summary>
        /// Posts pending changes, asks DBConnection for a new species row for the loan id in
        /// lblLoanId, and reloads the species grid.
        /// </summary>
        private void AddSpecie()
        {
            dbconn.PostAllToDatabase();
            dbconn.NewLoanOutSpecie(lblLoanId.Content.ToString());
            RefreshLoanOutSpeciesGrid();
        }

        /// <summary>
        /// A detail row created in the grid has no master id yet, so it is copied from the selected
        /// master row before the edit is committed. Both grids need a selected row, otherwise this
        /// throws.
        /// </summary>
        private void MaybeSetDetailsHeaderId(DataGrid dgDetailGrid, string i_master_id_name)
        {
            DataRowView rowView = dgLoan.SelectedItem as DataRowView;
            DataRowView rowViewSpecies = dgDetailGrid.SelectedItem as DataRowView;
            if (rowViewSpecies.Row.IsNull(i_master_id_name))
            {
                rowViewSpecies.Row[i_master_id_name] = (Decimal)rowView.Row[i_master_id_name];
            }

        }
        /// <summary>
        /// Each species grid fills its own master id column before the row edit completes.
        /// </summary>
        private void dgSpecies_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            MaybeSetDetailsHeaderId(dgSpecies, "loan_out_heading_id");
        }
        private void dgLoanInSpecies_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            MaybeSetDetailsHeaderId(dgLoanInSpecies, "loan_in_heading_id");
        }
        private void dgGESpecies_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            MaybeSetDetailsHeaderId(dgGESpecies, "exchange_and_gift_id");
        }

        /// <summary>
        /// Acts only when the named table exists in the dataset and has no rows at all.
        /// </summary>
        private void MaybeAddBlankRow(string i_tablename)
        {
            // Because we use InitializingNewItem, we want to pre-initialise the data model, so
            // that the grid doesn't do that.  Because InitializingNewItem reads deleted data as well, we
            // need to ignore that.  This is the hack to make it ignore it and add a new one.
            if (dbconn.ds.Tables.IndexOf(i_tablename) >= 0 && dbconn.ds.Tables[i_tablename].Rows.Count == 0)
            {
                // Remove detaches the row entirely rather than marking it deleted, so nothing is
                // left for PostAllToDatabase to write.
                DataRow row = dbconn.ds.Tables[i_tablename].NewRow();
                dbconn.ds.Tables[i_tablename].Rows.Add(row);
                dbconn.ds.Tables[i_tablename].Rows.Remove(row);
            }
        }
        /// <summary>
        /// These buttons only prime the named table when it is empty; they do not add a row by
        /// themselves.
        /// </summary>
        private void butAddSpecieLO_Click(object sender, RoutedEventArgs e)
        {
            MaybeAddBlankRow("loan_out_species");
        }
        private void butAddSpecieLI_Click(object sender, RoutedEventArgs e)
        {
            MaybeAddBlankRow("loan_in_species");
        }
        private void butAddSpecieEG_Click(object sender, RoutedEventArgs e)
        {
            MaybeAddBlankRow("exchange_and_gift_species");
        }
        /// <summary>
        /// Builds one report line per specimen in the grid, each followed by CR LF, and types the
        /// text into Notepad. Any exception, including one from the report query, is shown in a
        /// message box.
        /// </summary>
        private void GetSpecimensDetails()
        {
            try
            {
                string museum = GetMuseumIdentifier();
                string collection = GetCollectionIdentifier();
                string outputString = "";
                foreach (DataRowView rowView in GetItemsSourceRows(dgSpecimen))
                {
                    outputString += (dbconn.LoanOutSpecimenReport(rowView["LABEL_ID"].ToString(), museum, collection)) +
                                    this.fnNewline(1);
                }

                OpenNotepad(outputString);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// For each comma-separated label id, the first matching specimen row is selected and
        /// stamped with today's date as its return date. An id not in the grid produces no message,
        /// and an already returned specimen is left unchanged.
        /// </summary>
        private void ReturnSpecimen()
        {
            foreach (string lblIdentifier in textBoxLabelIdLO.Text.Split(',').Select(val => val.Trim()))
            {

                int a = 0;
                foreach (DataRowView rowView in GetItemsSourceRows(dgSpecimen))
                {
                    if (rowView.Row["LABEL_ID"].ToString().ToUpper().Trim().Equals(lblIdentifier.ToUpper()))
                    {
                        dgSpecimen.SelectedIndex = a;
                        dgSpecimen.ScrollIntoView(dgSpecimen.SelectedItem);
                        dgSpecimen.SelectedIndex = a;
                        DataRowView rowViewSpecimen = dgSpecimen.SelectedItem as DataRowView;
                        // A non-empty return date means the specimen was returned earlier; the
                        // break ends the search for this label only, and the next label is still
                        // processed.
                        if (rowViewSpecimen.Row["date_of_return"].ToString() != "")
                        {
                            System.Windows.MessageBox.Show("Specimen already returned");
                            break;
                        }
                        // The date is stored as a short date string in the current culture, then
                        // posted at once and both grids are reloaded.
                        rowViewSpecimen.Row["date_of_return"] = System.DateTime.Today.ToShortDateString();
                        dbconn.PostAllToDatabase();
                        RefreshLoanOutSpecimensGrid();
                        RefreshLoanOutSpeciesGrid();
                        textBoxLabelIdLO.Text = "";
                        break;
                    }
                    a++;
                }
            }
        }

        /// <summary>
        /// Asks DBConnection for the species of the selected loan-out heading. When no master row
        /// is selected, getSelectedLoanId throws before the check.
        /// </summary>
        void CalculateSpeciesFromSpecimens()
        {
            string LoanHeadingId = getSelectedLoanId("loan_out_heading_id");
            if (LoanHeadingId != "")
            {
                dbconn.RefreshLoanOutSpecies(LoanHeadingId);
            }
        }
        /// <summary>
        /// An empty search box behaves like a plain reload; otherwise the typed text is passed to
        /// the query for the checked loan type. "All" ignores the text.
        /// </summary>
        void search()
        {
            if (tbSearch.Text == "")
            {
                RefreshLoanGrid();
                return;
            }
            dgLoan.ItemsSource = null;
            if (radioButtonLoanOut.IsChecked.Value == true)
            {
                dgLoan.ItemsSource = dbconn.RefreshLoanOut(tbSearch.Text).DefaultView;
            }
            if (radioButtonLoanIn.IsChecked.Value == true)
            {
                dgLoan.ItemsSource = dbconn.RefreshLoanIn(tbSearch.Text).DefaultView;
            }
            if (radioButtonExchangeGift.IsChecked.Value == true)
            {
                dgLoan.ItemsSource = dbconn.RefreshExchangeGift(tbSearch.Text).DefaultView;
            }
            if (radioButtonLoanAll.IsChecked.Value == true)
            {
                dgLoan.ItemsSource = dbconn.RefreshAll().DefaultView;
            }
        }

        /// <summary>
        /// When CheckChangesAndSave returns false the selection still moves, but the detail grids
        /// keep their old rows and the form stays in its current editing state.
        /// </summary>
        private void dgLoan_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dbconn.CheckChangesAndSave())
            {
                LoadObject();
                FieldsEditable = false;
            }
        }

        /// <summary>
        /// The master grid may have been collapsed by HideTabs after a museum or collection change,
        /// so it is shown again before reloading. ShowTab only reveals the view tab; it does not
        /// switch to it.
        /// </summary>
        private void radioButtonLoanOut_Checked(object sender, RoutedEventArgs e)
        {
            this.dgLoan.Visibility = System.Windows.Visibility.Visible;
            RefreshEnableSearch();
            RefreshLoanGrid();
            ShowTab(tiLoanOutView);

        }

        private void radioButtonLoanIn_Checked(object sender, RoutedEventArgs e)
        {
            this.dgLoan.Visibility = System.Windows.Visibility.Visible;
            RefreshEnableSearch();
            RefreshLoanGrid();
            ShowTab(tiLoanInView);
        }

        private void radioButtonExchangeGift_Checked(object sender, RoutedEventArgs e)
        {
            this.dgLoan.Visibility = System.Windows.Visibility.Visible;
            RefreshEnableSearch();
            RefreshLoanGrid();
            ShowTab(tiExchangeGiftView);
        }

        private void radioButtonLoanAll_Checked(object sender, RoutedEventArgs e)
        {
            this.dgLoan.Visibility = System.Windows.Visibility.Visible;
            RefreshEnableSearch();
            RefreshLoanGrid();
            ShowAllTabs();
        }

        private void btSearch_Click(object sender, RoutedEventArgs e)
        {
            search();
        }

        /// <summary>
        /// The row count is read before the save check. At the last row nothing moves; with no
        /// selection, index -1 moves to the first row.
        /// </summary>
        private void Next_Click(object sender, RoutedEventArgs e)
        {
            int a = dgLoan.Items.Count;
            if (dbconn.CheckChangesAndSave())
            {
                if (dgLoan.SelectedIndex < (a - 1))
                {
                    dgLoan.SelectedIndex = dgLoan.SelectedIndex + 1;
                }
            }
        }

        /// <summary>
        /// At the first row, or with no selection, nothing moves.
        /// </summary>
        private void Prev_Click(object sender, RoutedEventArgs e)
        {
            if (dbconn.CheckChangesAndSave())
            {
                if (dgLoan.SelectedIndex > 0)
                {
                    dgLoan.SelectedIndex = dgLoan.SelectedIndex - 1;
                }
            }
        }

        /// <summary>
        /// Saves without the confirmation that CheckChangesAndSave goes through elsewhere.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            dbconn.Save();
        }

        /// <summary>
        /// The save check's result is ignored here, so the museum change goes ahead either way.
        /// After a museum is chosen, the loan type and settings controls stay disabled until a
        /// collection is also chosen.
        /// </summary>
        private void cmbMuseum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dbconn.CheckChangesAndSave();

            // The collection list depends on the museum's SelectedValue, so it is reloaded before
            // InsertMuseumCollection runs with the new pair.
            cmbCollection.ItemsSource = dbconn.RefreshCollection(cmbMuseum.SelectedValue.ToString()).DefaultView;
            InsertMuseumCollection();
            if (cmbMuseum.SelectedIndex != -1)
            {
                ClearLoanTypeSelection();
                RefreshEnableSearch();
                groupBoxLoanType.IsEnabled = false;
                this.HideTabs();
                btUserSettings.IsEnabled = false;
                btInstitutions.IsEnabled = false;
                btCollectionSettings.IsEnabled = false;
            }
        }
        /// <summary>
        /// Unchecking raises Unchecked rather than Checked, so none of the radio button Checked
        /// handlers run from here.
        /// </summary>
        private void ClearLoanTypeSelection()
        {
            radioButtonLoanOut.IsChecked = false;
            radioButtonLoanIn.IsChecked = false;
            radioButtonExchangeGift.IsChecked = false;
            radioButtonLoanAll.IsChecked = false;
        }
        /// <summary>
        /// Also collapses the master grid, so no loan list is shown until a loan type is chosen
        /// again.
        /// </summary>
        private void HideTabs()
        {
            this.HideAllTabs();
            this.dgLoan.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// A collection completes the museum and collection pair, so the loan type group and
        /// settings buttons are enabled and the herbarium lists are reloaded.
        /// </summary>
        private void cmbCollection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dbconn.CheckChangesAndSave();
            InsertMuseumCollection();
            if (cmbCollection.SelectedIndex != -1)
            {
                ClearLoanTypeSelection();
                RefreshEnableSearch();
                groupBoxLoanType.IsEnabled = true;
                this.HideTabs();
                btUserSettings.IsEnabled = true;
                btInstitutions.IsEnabled = true;
                btCollectionSettings.IsEnabled = true;
                populateHerbarium();
            }
        }

        /// <summary>
        /// Marking the event handled keeps the double click from going on to other handlers; the
        /// tab for the checked loan type is shown and selected.
        /// </summary>
        private void dgLoan_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.ShowAndSelectTabFromRadioGroup();
        }

        private void butRollback_Click(object sender, RoutedEventArgs e)
        {
            dbconn.Rollback();
        }

        /// <summary>
        /// Closing is cancelled when CheckChangesAndSave returns false.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!dbconn.CheckChangesAndSave())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Visibility and header are looked up with the name of the table behind the master grid's
        /// DataView. Columns are read-only because the master list is only used for choosing a
        /// record.
        /// </summary>
        private void dgLoan_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Ok, this is not awesome: we are reading the table Name from the DataGrid...
            string tableName = ((dgLoan.ItemsSource as System.Data.DataView).Table.TableName);
            SetCommonVisibility(sender, e, tableName);
            SetCommonHeader(sender, e, tableName);

            //Change the DateTime format for all auto generated columns
            SetDateFormat(sender, e);
            e.Column.IsReadOnly = true;
        }
        /// <summary>
        /// The loan-out herbarium selection is passed on, or -1 when nothing is selected; int.Parse
        /// throws if SelectedValue is not a whole number.
        /// </summary>
        private void btUserSettings_Click(object sender, RoutedEventArgs e)
        {
            String selected_herb = cmbHerbariumLO.SelectedValue != null ? cmbHerbariumLO.SelectedValue.ToString() : "-1";
            UserSettings us = new UserSettings(ConnectionString, int.Parse(selected_herb));
            us.ShowDialog();
        }
        private void btCollectionSettings_Click(object sender, RoutedEventArgs e)
        {
            String selected_herb = cmbHerbariumLO.SelectedValue != null ? cmbHerbariumLO.SelectedValue.ToString() : "-1";
            CollectionSettings sc = new CollectionSettings(ConnectionString, int.Parse(selected_herb));
            sc.ShowDialog();
        }
        /// <summary>
        /// Enter in the search box runs the same search as the button.
        /// </summary>
        private void tbSearch_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                search();
            }

        }
        /// <summary>
        /// The form opens locked until a loan is edited or created.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FieldsEditable = false;
        }

        /// <summary>
        /// Pending changes are posted first so the species query reads the current specimens.
        /// </summary>
        private void butCalcSpecies_Click(object sender, RoutedEventArgs e)
        {
            dbconn.PostAllToDatabase();
            CalculateSpeciesFromSpecimens();
        }
        /// <summary>
        /// Does nothing until a museum and collection are chosen. The view tab is shown before the
        /// record is created, and "All" only shows the tabs without creating a record.
        /// </summary>
        private void btNewLoan_Click(object sender, RoutedEventArgs e)
        {
            if (cmbMuseum.SelectedIndex == -1 || cmbCollection.SelectedIndex == -1)
            {
                return;
            }
            ShowAndSelectTabFromRadioGroup();
            if (radioButtonLoanOut.IsChecked.GetValueOrDefault() == true) this.butNewLoanOut_Click(sender, e);
            if (radioButtonLoanIn.IsChecked.GetValueOrDefault() == true) butNewLoanIn_Click(sender, e);
            if (radioButtonExchangeGift.IsChecked.GetValueOrDefault() == true) butNewExchangeGift_Click(sender, e);
        }
        /// <summary>
        /// Unlocks the form and preselects Return, so the next label ids entered are returned
        /// rather than added.
        /// </summary>
        private void btReturnLoan_Click(object sender, RoutedEventArgs e)
        {
            FieldsEditable = true;
            rbReturnLoanOut.IsChecked = true;
            ShowAndSelectTabFromRadioGroup();
        }
        /// <summary>
        /// Unlocking happens only after the user confirms, and also re-enables the add/return
        /// choice that MakeFieldsEditable(false) disabled.
        /// </summary>
        private void butEditLoan_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(
                    "Do you really want to edit this loan?",
                    "Edit loan?", MessageBoxButton.YesNo
                ) == MessageBoxResult.Yes)
            {
                FieldsEditable = true;
                rbAddLoanOut.IsEnabled = true;
                rbReturnLoanOut.IsEnabled = true;
            }
        }
        /// <summary>
        /// Creates the heading in the database, reloads the master grid and selects the new row by
        /// its id. Selecting runs dgLoan_SelectionChanged, which locks the form, so unlocking must
        /// come after the selection.
        /// </summary>
        private void butNewLoanOut_Click(object sender, RoutedEventArgs e)
        {
            Decimal l_id = dbconn.NewLoanOut();
            String l_idstr = l_id.ToString();
            RefreshLoanGrid();
            DataRowView sel_rw = GetDataRowViewByID(l_idstr, "loan_out_heading_id");
            // Both checks throw out of the click handler when the new row cannot be found after
            // the reload.
            if (sel_rw == null)
            {
                throw new Exception("Could not find new row");
            }
            if (!(sel_rw.Row["loan_out_heading_id"].ToString()).Equals(l_idstr))
            {
                throw new Exception("Internal error, Could not find new row");
            }
            // A missing loan number defaults to the last two digits of the current year, a slash
            // and the heading id: for id 57 the text is the two-digit year followed by "/57".
            if (sel_rw.Row.IsNull("loan_out_head"))
            {
                sel_rw.Row["loan_out_head"] = DateTime.Today.Year.ToString().Substring(2, 2) + "/" + sel_rw.Row["loan_out_heading_id"].ToString();
            }
            this.FieldsEditable = true;
            // Add is preselected so the next label ids entered are added to the new loan.
            rbAddLoanOut.IsChecked = true;
        }

        /// <summary>
        /// AddOrReturnSpecimen clears the box, and that fires this handler again with empty text.
        /// The length check stops that second call there.
        /// </summary>
        private void textBoxLabelIdLO_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Input of two characters or fewer is ignored. For "A1\r\n" the length is 4 and the
            // last two characters are CR LF, so the ids are processed; the handler then sees the
            // emptied box and stops here.
            if (textBoxLabelIdLO.Text.Length <= 2)
            {
                return;
            }
            if (textBoxLabelIdLO.Text.Substring(textBoxLabelIdLO.Text.Length - 2, 2) == "\r\n")
            {
                AddOrReturnSpecimen();
            }
        }

        /// <summary>
        /// Enter with an empty box is ignored, so an Enter that TextChanged already handled does
        /// not run a second time.
        /// </summary>
        private void textBoxLabelIdLO_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Return)
            {
                return;
            }
            if (textBoxLabelIdLO.Text.Length == 0)
            {
                return;
            }
            AddOrReturnSpecimen();
        }

        /// <summary>
        /// The summary shown comes from the selected master row's herbarium, not from the combo's
        /// new value.
        /// </summary>
        private void cmbHerbariumLO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.RefreshHerbariumSummaryLO();

        }

        private void cmbHerbariumLO_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// After the dialog closes the herbarium lists are reloaded, so an institution added there
        /// appears, and the loan-out combo is set to the dialog's HerbariumId.
        /// </summary>
        private void butHerbariumLO_Click(object sender, RoutedEventArgs e)
        {
            String selected_herb = cmbHerbariumLO.SelectedValue != null ? cmbHerbariumLO.SelectedValue.ToString() : "-1";
            Herbarium h = new Herbarium(ConnectionString, int.Parse(selected_herb));
            h.ShowDialog();
            this.populateHerbarium();
            cmbHerbariumLO.SelectedValue = h.HerbariumId.ToString();
        }

        private void dgSpecimen_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Ok, again, this is not awesome: we are reading the table Name from the DataGrid...
            string tableName = ((dgSpecimen.ItemsSource as System.Data.DataView).Table.TableName);
            SetCommonVisibility(sender, e, tableName);
            SetCommonHeader(sender, e, tableName);
            SetDateFormat(sender, e);

        }

        private void dgSpecies_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Ok, again, this is not awesome: we are reading the table Name from the DataGrid...
            string tableName = ((dgSpecies.ItemsSource as System.Data.DataView).Table.TableName);
            SetCommonVisibility(sender, e, tableName);
            SetCommonHeader(sender, e, tableName);
            SetDateFormat(sender, e);

        }

        private void btSpecimenDetails_Click_1(object sender, RoutedEventArgs e)
        {
            GetSpecimensDetails();
        }

        /// <summary>
        /// A row with an empty id has not been saved and is skipped. The delete is passed to
        /// DBConnection, but it is posted and the grids reloaded only while the form is editable.
        /// </summary>
        private void btDeleteSpecimenLO_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(
                    "Do you want to delete this specimen from the loan?",
                    "Delete specimen?", MessageBoxButton.YesNo
                ) == MessageBoxResult.Yes)
            {
                DataRowView rowViewSpecimen = dgSpecimen.SelectedItem as DataRowView;
                if (rowViewSpecimen.Row["loan_out_specimens_id"].ToString() != "")
                {
                    dbconn.DeleteLoanOutSpecimen(rowViewSpecimen.Row["loan_out_specimens_id"].ToString());
                    if (FieldsEditable)
                    {
                        dbconn.PostAllToDatabase();
                        RefreshLoanOutSpecimensGrid();
                        RefreshLoanOutSpeciesGrid();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as butNewLoanOut_Click on the loan-in heading; the loan number defaults to the
        /// two-digit year, a slash and the id.
        /// </summary>
        private void butNewLoanIn_Click(object sender, RoutedEventArgs e)
        {
            Decimal l_id = dbconn.NewLoanIn();
            string l_idstr = l_id.ToString();
            RefreshLoanGrid();
            DataRowView sel_rw = GetDataRowViewByID(l_idstr, "loan_in_heading_id");
            if (sel_rw == null)
            {
                throw new Exception("Could not find new row");
            }
            if (!(sel_rw.Row["loan_in_heading_id"].ToString()).Equals(l_idstr))
            {
                throw new Exception("Internal error, Could not find new row");
            }
            if (sel_rw.Row.IsNull("loan_in_head"))
            {
                sel_rw.Row["loan_in_head"] = DateTime.Today.Year.ToString().Substring(2, 2) + "/" + sel_rw.Row["loan_in_heading_id"].ToString();
            }
            this.FieldsEditable = true;
        }

        private void butHerbariumLI_Click(object sender, RoutedEventArgs e)
        {
            String selected_herb = cmbHerbariumLI.SelectedValue != null ? cmbHerbariumLI.SelectedValue.ToString() : "-1";
            Herbarium h = new Herbarium(ConnectionString, int.Parse(selected_herb));
            h.ShowDialog();
            this.populateHerbarium();
            cmbHerbariumLI.SelectedValue = h.HerbariumId.ToString();

        }

        private void cmbHerbariumLI_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.RefreshHerbariumSummaryLI();
        }

        private void dgLoanInSpecies_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Ok, again, this is not awesome: we are reading the table Name from the DataGrid...
            string tableName = ((dgLoanInSpecies.ItemsSource as System.Data.DataView).Table.TableName);
            SetCommonVisibility(sender, e, tableName);
            SetCommonHeader(sender, e, tableName);
            SetDateFormat(sender, e);

        }

        /// <summary>
        /// Same flow as the other creators, except that no default head text is set.
        /// </summary>
        private void butNewExchangeGift_Click(object sender, RoutedEventArgs e)
        {
            Decimal l_id = dbconn.NewExchangeGift();
            string l_idstr = l_id.ToString();
            RefreshLoanGrid();
            DataRowView sel_rw = GetDataRowViewByID(l_idstr, "exchange_and_gift_id");
            if (sel_rw == null)
            {
                throw new Exception("Could not find new row");
            }
            if (!(sel_rw.Row["exchange_and_gift_id"].ToString()).Equals(l_idstr))
            {
                throw new Exception("Internal error, Could not find new row");
            }
            this.FieldsEditable = true;
        }

        private void butHerbariumEG_Click(object sender, RoutedEventArgs e)
        {
            String selected_herb = cmbHerbariumEG.SelectedValue != null ? cmbHerbariumEG.SelectedValue.ToString() : "-1";
            Herbarium h = new Herbarium(ConnectionString, int.Parse(selected_herb));
            h.ShowDialog();
            this.populateHerbarium();
            cmbHerbariumEG.SelectedValue = h.HerbariumId.ToString();
        }

        private void cmbHerbariumEG_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.RefreshHerbariumSummaryEG();
        }

        private void dgGESpecies_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Ok, again, this is not awesome: we are reading the table Name from the DataGrid...
            string tableName = ((dgGESpecies.ItemsSource as System.Data.DataView).Table.TableName);
            SetCommonVisibility(sender, e, tableName);
            SetCommonHeader(sender, e, tableName);
            SetDateFormat(sender, e);

        }
        private void btExportToTxtFormatLI_Click(object sender, RoutedEventArgs e)
        {
            OpenNotepad(this.fnFileContents("LI"));
        }

        private void btExportToTxtFormatGE_Click(object sender, RoutedEventArgs e)
        {
            OpenNotepad(this.fnFileContents("GE"));
        }


        private void btCopyToClipboardLI_Click(object sender, RoutedEventArgs e)
        {
            CopyToClipboard("LI");
        }

        private void btCopyToClipboardGE_Click(object sender, RoutedEventArgs e)
        {
            CopyToClipboard("GE");
        }


        private void btExport_Click(object sender, RoutedEventArgs e)
        {
            OpenNotepad(this.fnFileContents("LO"));
        }


        private void btCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            CopyToClipboard("LO");
        }
        /// <summary>
        /// The text is built inside the try, so a failure while assembling it, such as a
        /// non-integer count, is shown in a message box. The second argument keeps the data on the
        /// clipboard after the program exits.
        /// </summary>
        private void CopyToClipboard(String istrInput)
        {
            try
            {
                System.Windows.Clipboard.SetDataObject(fnFileContents(istrInput), true);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Opens Notepad and types the text in with SendKeys. The brace escaping below turns "a+b"
        /// into "a{+}b" and "(x)" into "{(}x{)}".
        /// </summary>
        private void OpenNotepad(string strInput)
        {
            strInput = strInput.Replace("\r\n", "\n"); // Just to be sure that the strings are sent ok
            // The characters that SendKeys reads as keys or groups are put in braces, so they are
            // typed as they stand.
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, @"[+^%~(){}\[\]]", "{$0}");
            Process p1 = new Process();
            bool started = false;
            try
            {
                // EnableRaisingEvents is set before Start so the process can report its exit.
                p1.StartInfo.FileName = "notepad.exe";
                p1.EnableRaisingEvents = true;
                started = p1.Start();
                // Waits up to 1000 ms for Notepad to be ready for input. SendKeys types into
                // whichever window is active, so a Notepad that is not responding is killed rather
                // than typed into.
                p1.WaitForInputIdle(1000);
                if (p1.Responding)
                {
                    // Type the text into Notepad
                    System.Windows.Forms.SendKeys.SendWait(strInput);
                }
                else
                {
                    p1.Kill();
                }
            }
            catch (Exception ex)
            {
                // This also runs when Start itself failed, and then there is no Notepad to kill.
                if (started && !p1.HasExited) p1.Kill();
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Disposing releases only the process handle; Notepad stays open with the text.
                p1.Dispose();
            }
        }
        /// <summary>
        /// Returns "" when no date is picked, so export labels can still be printed with an empty
        /// value.
        /// </summary>
        private string DatePickerSelecteValueToString(DatePicker dp)
        {
            if (dp.SelectedDate.HasValue)
            {
                return dp.SelectedDate.Value.ToShortDateString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns "" when nothing is selected, otherwise the SelectedValue as text.
        /// </summary>
        private string ComboBoxSelecteValueToString(ComboBox cb)
        {
            if (cb.SelectedValue != null)
            {
                return cb.SelectedValue.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Builds the plain-text form for one loan type: header fields separated by CR LF pairs,
        /// the herbarium mail address, then the species block from fnSpeciesFormat. A type other
        /// than "LO", "LI" or "GE" returns "".
        /// </summary>
        private string fnFileContents(string iLoanType)
        {
            string Output_string = "";
            switch (iLoanType)
            {
                case "LO":
                    Output_string = "Date of Loan : " + DatePickerSelecteValueToString(dpDateOfLoanLO) +
                                    fnNewline(2) +
                                    this.GetHerbariumMailAddress() +
                                    fnNewline(2) +
                                    "Loan number : " + tbLoanOutHead.Text +
                                    fnNewline(2) +
                                    "Att.: " + tbAttentionLO.Text +
                                    fnNewline(2) + "Loan X = Outgoing Loan" +
                                    fnNewline(2) +
                                    "Comment : " + tbCommentLoanFormLO.Text +
                                    fnNewline(2) +
                                    fnSpeciesFormat("LO");
                    break;
                case "LI":
                    Output_string = "Date of Loan : " + DatePickerSelecteValueToString(dpDetOfLoanLI) +
                                    fnNewline(1) +
                                    "Date of complete return : " + DatePickerSelecteValueToString(dpDateOfCompleteReturnLI) +
                                    fnNewline(2) +
                                    this.GetHerbariumMailAddress() +
                                    fnNewline(2) +
                                    "Loan number : " + tbbLoanInHead.Text +
                                    fnNewline(2) +
                                    "Att.: " + tbAttentionLI.Text +
                                    fnNewline(2) + "Loan X = Incoming Loan" +
                                    fnNewline(2) +
                                    "Comment : " + tbCommentLoanFormLI.Text +
                                    fnNewline(2) +
                                    fnSpeciesFormat("LI");
                    break;
                case "GE":
                    Output_string = "Date of execution : " + DatePickerSelecteValueToString(dpDateOfExecutionGE) +
                                    fnNewline(2) +
                                    this.GetHerbariumMailAddress() +
                                    fnNewline(2) +
                                    "Type of exchange   : " + ComboBoxSelecteValueToString(cmbTypeOfExchange) +
                                    fnNewline(1) +
                                    "Direction (In/out) : " + ComboBoxSelecteValueToString(cmbInAndOut) +
                                    fnNewline(2) +
                                    "Curator last name  : " + tbCuratorLastName.Text +
                                    fnNewline(1) +
                                    "Curator first name : " + tbCuratorFirstName.Text +
                                    fnNewline(1) +
                                    "Comment : " + tbTextOfExchPapterGE.Text +
                                    fnNewline(2) +
                                    this.fnSpeciesFormat("GE");
                    break;

            }

            return Output_string;
        }
        /// <summary>
        /// Yields each bound item cast to DataRowView, or null for an item of another type. A grid
        /// with no ItemsSource yields nothing.
        /// </summary>
        public IEnumerable<DataRowView> GetItemsSourceRows(DataGrid grid)
        {
            if (grid.ItemsSource != null)
            {
                foreach (var item in grid.ItemsSource)
                {
                    yield return item as DataRowView;
                }
            }
        }
        /// <summary>
        /// One line per species row, laid out as count, one tab, taxon, two tabs, comment, CR LF. A
        /// blank line and the total follow. Example: counts 3 and empty give "Specimens count = 3".
        /// </summary>
        private string fnSpeciesFormat(string iLoanType)
        {
            string Species_string = "";
            int specimen_Count = 0;
            int row = 0;
            switch (iLoanType)
            {
                case "LO":
                    foreach (DataRowView rowView in GetItemsSourceRows(dgSpecies))
                    {
                        // In the loan-out case the grid's selection is moved through each row in
                        // turn, so the last species row is left selected.
                        dgSpecies.SelectedIndex = row++;
                        Species_string = Species_string + rowView["NUMBER_OF_OBJECTS_INITIALLY"].ToString() +
                                                        this.fntab(1) +
                                                        rowView["TAXON_NAME_LOAN_TIME"].ToString() +
                                                        this.fntab(2) +
                                                        rowView["COMMENTS_FOR_LOAN_FORM"].ToString() +
                                                        this.fnNewline(1);
                        // The count column must hold an integer. An empty cell counts as none.
                        specimen_Count = specimen_Count + (rowView.Row.IsNull("NUMBER_OF_OBJECTS_INITIALLY") ? 0 : int.Parse(rowView["NUMBER_OF_OBJECTS_INITIALLY"].ToString()));

                    }
                    break;
                case "LI":
                    foreach (DataRowView rowView in GetItemsSourceRows(dgLoanInSpecies))
                    {
                        Species_string = Species_string + rowView["NUMBER_OF_SPECIMENS_LOANED"].ToString() +
                                                        this.fntab(1) +
                                                        rowView["TAXON_NAME_LOAN_TIME"].ToString() +
                                                        this.fntab(2) +
                                                        rowView["COMMENTS"].ToString() +
                                                        this.fnNewline(1);
                        specimen_Count = specimen_Count + (rowView.Row.IsNull("NUMBER_OF_SPECIMENS_LOANED") ? 0 : int.Parse(rowView["NUMBER_OF_SPECIMENS_LOANED"].ToString()));
                    }
                    break;
                case "GE":
                    foreach (DataRowView rowView in GetItemsSourceRows(dgGESpecies))
                    {
                        Species_string = Species_string + rowView["NUMBER_OF_SPECIMENS_LOANED"].ToString() +
                                                        this.fntab(1) +
                                                        rowView["TAXON_NAME_LOAN_TIME"].ToString() +
                                                        this.fntab(2) +
                                                        rowView["COMMENTS"].ToString() +
                                                        this.fnNewline(1);
                        specimen_Count = specimen_Count + (rowView.Row.IsNull("NUMBER_OF_SPECIMENS_LOANED") ? 0 : int.Parse(rowView["NUMBER_OF_SPECIMENS_LOANED"].ToString()));
                    }
                    break;
            }

            // The total is appended even when the grid is empty, giving "Specimens count = 0".
            Species_string = Species_string + fnNewline(1) + "Specimens count = " + specimen_Count.ToString();
            return Species_string;
        }

        /// <summary>
        /// Returns LineCount CR LF pairs, e.g. 2 gives "\r\n\r\n"; zero or a negative count gives
        /// "".
        /// </summary>
        private string fnNewline(int LineCount)
        {
            string fnnewline_str = "";
            for (int i = 1; i <= LineCount; i++)
            {
                fnnewline_str = fnnewline_str + System.Convert.ToString((char)(13)) +
                                                System.Convert.ToString((char)(10));
            }
            return fnnewline_str;
        }

        /// <summary>
        /// Returns iCount spaces, or "" for zero or a negative count.
        /// </summary>
        private string fnSpace(int iCount)
        {
            string fnSpace_str = "";

            for (int i = 1; i <= iCount; i++)
            {
                fnSpace_str = fnSpace_str + " ";
            }
            return fnSpace_str;
        }
        /// <summary>
        /// Returns iCount tab characters, or "" for zero or a negative count.
        /// </summary>
        private string fntab(int iCount)
        {
            string fntab_str = "";
            for (int i = 1; i <= iCount; i++)
            {
                fntab_str = fntab_str + System.Convert.ToString((char)(9));
            }
            return fntab_str;
        }

        private void btExportToXls_Click(object sender, RoutedEventArgs e)
        {
            this.ExportToExcel("LO");
        }

        private void btExportToXlsGE_Click(object sender, RoutedEventArgs e)
        {
            this.ExportToExcel("GE");
        }

        private void btExportToXlsLI_Click(object sender, RoutedEventArgs e)
        {
            this.ExportToExcel("LI");
        }

        /// <summary>
        /// The first row of the user settings table supplies the address, curator, package count,
        /// return period and four footer lines; with no rows they stay empty. Each loan type then
        /// fills an n by 3 array of count, taxon and comment, sized from its grid's Items.Count.
        /// </summary>
        private void ExportToExcel(string iLoanType)
        {
            DataTable resultsTable = dbconn.RefershUserSettings();
            string addressStr = ""; string resp_curatorStr = ""; string noofpackagesStr = "";
            string return_by_date = ""; string flr1 = ""; string flr2 = ""; string flr3 = ""; string flr4 = "";

            if (resultsTable.Rows.Count != 0)
            {
                DataRow rw = resultsTable.Rows[0];
                addressStr = rw["ADDRESS"].ToString();
                resp_curatorStr = rw["RESPONSIBLE_CURATOR"].ToString();
                noofpackagesStr = rw["NO_OF_PACKAGES"].ToString();
                return_by_date = rw["RETURN_IN"].ToString();
                flr1 = rw["FOOTER_1"].ToString();
                flr2 = rw["FOOTER_2"].ToString();
                flr3 = rw["FOOTER_3"].ToString();
                flr4 = rw["FOOTER_4"].ToString();
            }

            objReports = new Reports();
            int row = 0;
            string[,] Species_array;
            string[,] GESpecies_array;
            switch (iLoanType)
            {
                case "LO":
                    Species_array = new string[dgSpecies.Items.Count, 3];
                    foreach (DataRowView rowView in GetItemsSourceRows(dgSpecies))
                    {

                        Species_array[row, 0] = rowView["NUMBER_OF_OBJECTS_INITIALLY"] == null ? "" : rowView["NUMBER_OF_OBJECTS_INITIALLY"].ToString();
                        Species_array[row, 1] = rowView["TAXON_NAME_LOAN_TIME"] == null ? "" : rowView["TAXON_NAME_LOAN_TIME"].ToString();
                        Species_array[row, 2] = rowView["COMMENTS_FOR_LOAN_FORM"] == null ? "" : rowView["COMMENTS_FOR_LOAN_FORM"].ToString();
                        row++;
                    }
                    // Loan out passes the loan date, loan number, attention and comment fields
                    // along with the species text and array; iLoanType tells Reports which layout
                    // is meant.
                    objReports.ExportToExcelLoanOut(cmbMuseum.SelectedValue.ToString(),
                        DatePickerSelecteValueToString(dpDateOfLoanLO), tbLoanOutHead.Text, this.GetHerbariumMailAddress(),
                        fnSpeciesFormat(iLoanType), tbAttentionLO.Text,
                        tbCommentLoanFormLO.Text, dgSpecies.Items.Count, Species_array, iLoanType, addressStr, resp_curatorStr,
                        noofpackagesStr, return_by_date, flr1, flr2, flr3, flr4);
                    break;
                case "LI":
                    Species_array = new string[dgLoanInSpecies.Items.Count, 3];
                    foreach (DataRowView rowView in GetItemsSourceRows(dgLoanInSpecies))
                    {

                        Species_array[row, 0] = rowView["NUMBER_OF_SPECIMENS_LOANED"] == null ? "" : rowView["NUMBER_OF_SPECIMENS_LOANED"].ToString();
                        Species_array[row, 1] = rowView["TAXON_NAME_LOAN_TIME"] == null ? "" : rowView["TAXON_NAME_LOAN_TIME"].ToString();
                        Species_array[row, 2] = rowView["COMMENTS"] == null ? "" : rowView["COMMENTS"].ToString();
                        row++;
                    }


                    // The loan-in call fills the same parameter positions from the loan-in fields,
                    // passing the date of complete return in the date slot.
                    objReports.ExportToExcelLoanOut(cmbMuseum.SelectedValue.ToString(),

                        DatePickerSelecteValueToString(dpDateOfCompleteReturnLI), tbbLoanInHead.Text, this.GetHerbariumMailAddress(),
                        fnSpeciesFormat(iLoanType), tbAttentionLI.Text,
                        tbCommentLoanFormLI.Text, dgLoanInSpecies.Items.Count, Species_array, iLoanType, addressStr, resp_curatorStr,
                        noofpackagesStr, return_by_date, flr1, flr2, flr3, flr4);
                    break;
                case "GE":
                    GESpecies_array = new string[dgGESpecies.Items.Count, 3];
                    foreach (DataRowView rowView in GetItemsSourceRows(dgGESpecies))
                    {

                        GESpecies_array[row, 0] = rowView["NUMBER_OF_SPECIMENS_LOANED"] == null ? "" : rowView["NUMBER_OF_SPECIMENS_LOANED"].ToString();
                        GESpecies_array[row, 1] = rowView["TAXON_NAME_LOAN_TIME"] == null ? "" : rowView["TAXON_NAME_LOAN_TIME"].ToString();
                        GESpecies_array[row, 2] = rowView["COMMENTS"] == null ? "" : rowView["COMMENTS"].ToString();
                        row++;
                    }


                    // For exchange/gift the type of exchange takes the loan number position and
                    // the curator's names, joined as "last , first", take the attention position.
                    objReports.ExportToExcelLoanOut(cmbMuseum.SelectedValue.ToString(),

                        DatePickerSelecteValueToString(dpDateOfExecutionGE), ComboBoxSelecteValueToString(cmbTypeOfExchange), this.GetHerbariumMailAddress(),
                        fnSpeciesFormat(iLoanType), tbCuratorLastName.Text + " , " + tbCuratorFirstName.Text,
                        tbTextOfExchPapterGE.Text, dgGESpecies.Items.Count, GESpecies_array, iLoanType, addressStr, resp_curatorStr,
                        noofpackagesStr, return_by_date, flr1, flr2, flr3, flr4);

                    break;

            }
        }

        /// <summary>
        /// Every command bound to this handler is always allowed to run.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Shows the command's name and the Name of the element the binding is attached to; it does
        /// not run any action of its own.
        /// </summary>
        private void CommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            string commandName = ((RoutedCommand)e.Command).Name;
            string parameterText = ((FrameworkElement)sender).Name;

            System.Windows.MessageBox.Show(
                    "The " + commandName +
                    " command has been invoked on target object " + parameterText
                    );
        }

        /// <summary>
        /// Tabs can be re-added or changed while the flag stays the same, so the current
        /// editability is reapplied on each tab switch.
        /// </summary>
        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.RefreshFieldsEditable();
        }

        private void tbCommentLoanFormLO_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Asks once, then deletes each selected species row that has a saved id; deletes are
        /// passed on only while the form is editable. Posting, reloading and recalculation follow
        /// in every case after the user confirms.
        /// </summary>
        private void btDeleteSpeciesLO_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(
                    "Do you want to delete selected specie(s) from the loan?",
                    "Delete specie(s)?", MessageBoxButton.YesNo
                ) == MessageBoxResult.Yes)
            {
                for (int i = 0; i < dgSpecies.SelectedItems.Count; ++i)
                {
                    DataRowView rowView = dgSpecies.SelectedItems[i] as DataRowView;
                    if (rowView.Row["loan_out_species_id"].ToString() != "")
                    {
                        if (FieldsEditable)
                        {
                            dbconn.DeleteLoanOutSpecie(rowView.Row["loan_out_species_id"].ToString());
                        }
                    }
                }
                // After the deletes the pending changes are posted and both loan-out grids
                // reloaded before the species are recalculated from the specimens.
                dbconn.PostAllToDatabase();
                RefreshLoanOutSpecimensGrid();
                RefreshLoanOutSpeciesGrid();
                CalculateSpeciesFromSpecimens();

            }
        }

        /// <summary>
        /// Opens the online user guide through the shell's handler for web addresses.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://help.herbarium-loans.example/user-guide/loans/");
        }
        /// <summary>
        /// Close raises Window_Closing, which runs the save check once more.
        /// </summary>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if (dbconn.CheckChangesAndSave())
            {
                this.Close();
            }
        }
    }

}
