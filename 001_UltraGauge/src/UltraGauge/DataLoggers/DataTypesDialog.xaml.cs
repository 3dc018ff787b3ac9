/*
 * Shows a window for editing the shared map of data categories and the data types in each, working
 * directly on DataProfileManager.Singleton.MappableDataTypes. A copy of that map is taken at
 * construction and again on Apply, and Cancel puts the copy back. Picking a category fills the
 * types list, and the Can* properties are re-announced so bound controls can enable or disable.
 * Apply and Ok save through the manager; Ok also calls MapableDataTypesChanged, but only while
 * unsaved edits remain. Callers read Cancelled and SomethingChanged after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace UltraGauge.DataLoggers
{
	public partial class DataTypesDialog : Window, INotifyPropertyChanged
	{
		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Copies the event to a local first, so the null check and the call see the same handler
		/// list.
		/// </summary>
		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
		
		#endregion INotifyPropertyChanged implementation
	
		/// <summary>
		/// Holds the copy restored by Cancel: new category and type objects, so renames made on the
		/// live objects do not reach it.
		/// </summary>
		private Dictionary<string,DataProfileManager.DataCategory> oldDataTypes;
	
		public DataTypesDialog()
		{
			// Starts as cancelled, so every close other than through Ok reports Cancelled as true.
			this.cancelled = true;
			InitializeComponent();
	
			// store reference to old datatypes for reset
			StoreOldDataTypes();
	
			// setup sort criteria for each
			this.categoriesListBox.Items.SortDescriptions.Add(new SortDescription("Key", ListSortDirection.Ascending));
			// Categories are map entries sorted by their key, while types are sorted by their Name
			// property.
			this.typesListBox.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
		}
		
		bool hasLoaded = false;
		
		/// <summary>
		/// Activation can happen many times; the flag limits layout restore and binding setup to
		/// the first one.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			if (!hasLoaded) {
				hasLoaded = true;
				
				Configuration.LayoutSettings.Instance().DataTypesLayout().ApplyToWindow(this);
				// With the window as its own DataContext, bindings reach Categories and the Can*
				// flags.
				this.DataContext = this;
			}
		}
		
		/// <summary>
		/// A set self_close flag cancels this one close and is cleared, so the close after that
		/// goes ahead; otherwise the layout is saved.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (self_close) {
				self_close = false;
				e.Cancel = true;
				return;
			}
			base.OnClosing(e);
			
			Configuration.LayoutSettings.Instance().DataTypesLayout().CaptureFromWindow(this);
		}
		
		#region Event Handlers
		
		/// <summary>
		/// A selected item is a KeyValuePair from Categories, so the types list binds to that
		/// category's own DataTypes collection; edits made there change the live map.
		/// </summary>
		private void categoriesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.categoriesListBox.SelectedIndex >= 0)
			{
				KeyValuePair<string, DataProfileManager.DataCategory> selectedListKey = (KeyValuePair<string, DataProfileManager.DataCategory>)this.categoriesListBox.SelectedItem;
				this.typesListBox.ItemsSource = selectedListKey.Value.DataTypes;
			}
			else
			{
				this.typesListBox.ItemsSource = null;
			}
			
			// scroll to top of data types list
			if (this.typesListBox.Items.Count > 0)
			{
				this.typesListBox.ScrollIntoView(this.typesListBox.Items[0]);
			}
			// These flags depend on the selection, so bound controls are told to re-read them.
			this.OnPropertyChanged("CanAddToCategory");
			this.OnPropertyChanged("CanModifyCategory");
			this.OnPropertyChanged("CanModifyType");
		}
		
		private void AddCategory_Button_Click(object sender, RoutedEventArgs e)
		{
			DataCategoryOrTypeNameDialog dialog = new DataCategoryOrTypeNameDialog(true, null, null);
			dialog.ShowDialog();
			if (!dialog.Cancelled)
			{
				// New categories are never read-only, so they can later be renamed or removed.
				DataProfileManager.DataCategory category = new DataProfileManager.DataCategory(dialog.Text, false);
				DataProfileManager.Singleton.MappableDataTypes.Add(dialog.Text, category);
				// Setting DataContext to null and back makes the list re-read Categories, which
				// picks up the added entry.
				this.categoriesListBox.DataContext = null;
				this.categoriesListBox.DataContext = this;
				SelectCategory(category);
				this.hasChanges = true;
				this.OnPropertyChanged("Categories Changed");
			}
		}
	
		private void Category_Name_Double_Clicked(object sender, MouseButtonEventArgs e)
		{
			// The guard needs an editable category and a real double click before the rename is
			// run; the handler ignores its null arguments.
			if (this.CanModifyCategory && e.ClickCount==2 && e.OriginalSource != this) {
				Change_Category_Button_Click(null,null);
			}
		}

		private void Change_Category_Button_Click(object sender, RoutedEventArgs e)
		{
			KeyValuePair<string, DataProfileManager.DataCategory> selectedListKey = (KeyValuePair<string, DataProfileManager.DataCategory>)this.categoriesListBox.SelectedItem;
			DataCategoryOrTypeNameDialog dialog = new DataCategoryOrTypeNameDialog(true, selectedListKey.Key, null);
			dialog.ShowDialog();
			if (!dialog.Cancelled)
			{
				DataProfileManager.DataCategory existingCategory = selectedListKey.Value;
				// The old entry is removed under the category's current Name and then re-added
				// under the new text, so the map key stays equal to Name.
				DataProfileManager.Singleton.MappableDataTypes.Remove(existingCategory.Name);
				existingCategory.Name = dialog.Text;
				DataProfileManager.Singleton.MappableDataTypes.Add(dialog.Text, existingCategory);
				this.categoriesListBox.DataContext = null;
				this.categoriesListBox.DataContext = this;
				SelectCategory(existingCategory);
				this.hasChanges = true;
				this.OnPropertyChanged("Categories Changed 2");
			}
		}
		
		private void RemoveCategory_Button_Click(object sender, RoutedEventArgs e)
		{
			// Nothing is removed unless the user answers Yes.
			if (MessageBox.Show("Warning: any software functions using this category or data types in this category will cease to work with this dialog open.\n\nFunctions affected will be removed automatically after this dialog closes. Do you still want to delete this category?", "Delete Category", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
			{
				return;
			}
			KeyValuePair<string, DataProfileManager.DataCategory> selectedListKey = (KeyValuePair<string, DataProfileManager.DataCategory>)this.categoriesListBox.SelectedItem;
			DataProfileManager.Singleton.MappableDataTypes.Remove(selectedListKey.Key);
			this.categoriesListBox.DataContext = null;
			this.categoriesListBox.DataContext = this;
			this.hasChanges = true;
			this.OnPropertyChanged("Categories Changed 3");
		}
		
		private void typesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.OnPropertyChanged("CanModifyType");
		}
			
		private void AddType_Button_Click(object sender, RoutedEventArgs e)
		{
			// Types are always added to the category selected on the left, and that category's key
			// is recorded as the new type's Category.
			KeyValuePair<string, DataProfileManager.DataCategory> selectedListKey = (KeyValuePair<string, DataProfileManager.DataCategory>)this.categoriesListBox.SelectedItem;
			DataProfileManager.DataType currentType;
			string oldTypeName = null;
    
			DataCategoryOrTypeNameDialog dialog = new DataCategoryOrTypeNameDialog(false, selectedListKey.Key, oldTypeName);
			dialog.ShowDialog();
			if (!dialog.Cancelled)
			{
				currentType = new DataProfileManager.DataType(selectedListKey.Key, dialog.Text, false);
				selectedListKey.Value.DataTypes.Add(currentType);
    
				// Clearing ItemsSource and setting it again forces the list to show the changed
				// DataTypes collection before the new item is selected.
				this.typesListBox.ItemsSource = null;
				this.typesListBox.ItemsSource = selectedListKey.Value.DataTypes;
    
				this.typesListBox.SelectedItem = currentType;
				this.typesListBox.ScrollIntoView(currentType);
				this.hasChanges = true;
				this.OnPropertyChanged("Type Name Double Clicked 1");
			}
		}
		
		private void Type_Name_Double_Clicked(object sender, MouseButtonEventArgs e)
		{
			if (this.CanModifyType && e.ClickCount==2 && e.OriginalSource != this) {
				Change_Type_Name_Button_Click(null,null);
			}
		}

		private void Change_Type_Name_Button_Click(object sender, RoutedEventArgs e)
		{
			KeyValuePair<string, DataProfileManager.DataCategory> selectedListKey = (KeyValuePair<string, DataProfileManager.DataCategory>)this.categoriesListBox.SelectedItem;
			DataProfileManager.DataType currentType = (DataProfileManager.DataType)this.typesListBox.SelectedItem;
			// The name dialog gets the type's own Category and current Name, as it does when a
			// category is renamed.
			DataCategoryOrTypeNameDialog dialog = new DataCategoryOrTypeNameDialog(false, currentType.Category, currentType.Name);
			dialog.ShowDialog();
			if (!dialog.Cancelled)
			{
				currentType.Name = dialog.Text;
    
				this.typesListBox.ItemsSource = null;
				this.typesListBox.ItemsSource = selectedListKey.Value.DataTypes;
    
				this.typesListBox.SelectedItem = currentType;
				this.typesListBox.ScrollIntoView(currentType);
				this.hasChanges = true;
				this.OnPropertyChanged("Type Name Double Clicked 2");
			}
		}
		
		/// <summary>
		/// The type is removed with no prompt; after re-binding, the types list has no selection.
		/// </summary>
		private void RemoveType_Button_Click(object sender, RoutedEventArgs e)
		{
			KeyValuePair<string, DataProfileManager.DataCategory> selectedListKey = (KeyValuePair<string, DataProfileManager.DataCategory>)this.categoriesListBox.SelectedItem;
			DataProfileManager.DataType currentType = (DataProfileManager.DataType)this.typesListBox.SelectedItem;
			selectedListKey.Value.DataTypes.Remove(currentType);
			this.typesListBox.ItemsSource = null;
			this.typesListBox.ItemsSource = selectedListKey.Value.DataTypes;
			this.hasChanges = true;
			this.OnPropertyChanged("Type Removed");
		}
		
		/// <summary>
		/// Apply saves and takes a fresh copy, so a later Cancel goes back only to this saved
		/// state. Clearing hasChanges means Ok with no further edits skips saving and the change
		/// notice.
		/// </summary>
		private void Apply_Button_Click(object sender, RoutedEventArgs e)
		{
			this.somethingChanged = true;
			DataProfileManager.Singleton.SaveCustomDataTypes();
			this.StoreOldDataTypes();
			this.hasChanges = false;
			this.OnPropertyChanged("CanAddToCategory");
		}
		
		private void Ok_Button_Click(object sender, RoutedEventArgs e)
		{
			// Edits already saved by Apply with nothing changed since do not reach
			// MapableDataTypesChanged here.
			if (this.hasChanges)
			{
				this.somethingChanged = true;
				DataProfileManager.Singleton.SaveCustomDataTypes();
				DataProfileManager.Singleton.MapableDataTypesChanged();
			}
			this.cancelled = false;
			Close();
		}
		
		private void Cancel_Button_Click(object sender, RoutedEventArgs e)
		{
			// With a No answer, self_close is set and the method returns without calling Close.
			// Otherwise the live map is swapped for the copy, whatever changes were made.
			e.Handled = true;
			if (this.HasChanges)
			{
				if (MessageBox.Show("Warning: Any unsaved changes you have made will be lost.\n\nDo you still want to exit and lose your changes?", "Confirm Cancel", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
				{
					this.self_close=true;
					return;
				}
			}
			DataProfileManager.Singleton.MappableDataTypes = this.oldDataTypes;
			Close();
		}
		
		#endregion Event Handlers

		/// <summary>
		/// Takes a two-level copy: each category and each of its types is rebuilt from its Name,
		/// Category and IsReadOnly values, keyed by category Name.
		/// </summary>
		public void StoreOldDataTypes()
		{
			this.oldDataTypes = new Dictionary<string, DataProfileManager.DataCategory>();
			foreach (KeyValuePair<string, DataProfileManager.DataCategory> kvp in DataProfileManager.Singleton.MappableDataTypes)
			{
				DataProfileManager.DataCategory oldCategory = kvp.Value;
				DataProfileManager.DataCategory newCategory = new DataProfileManager.DataCategory(oldCategory.Name, oldCategory.IsReadOnly);

				foreach (DataProfileManager.DataType oldDataType in oldCategory.DataTypes)
				{
					DataProfileManager.DataType newDataType = new DataProfileManager.DataType(oldDataType.Category, oldDataType.Name, oldDataType.IsReadOnly);
					newCategory.DataTypes.Add(newDataType);
				}
				this.oldDataTypes.Add(oldCategory.Name, newCategory);
			}
		}
		
		private bool self_close = false;
		private bool hasChanges = false;
		private bool cancelled;
		private bool somethingChanged = false;
		
		/// <summary>
		/// Matching is by reference on the category object, not by key, so it still finds a renamed
		/// category after re-binding.
		/// </summary>
		private void SelectCategory(DataProfileManager.DataCategory category)
		{
			// No match leaves the current selection unchanged.
			foreach (KeyValuePair<string,DataProfileManager.DataCategory> kvp in this.categoriesListBox.Items)
			{
				if (kvp.Value == category)
				{
					this.categoriesListBox.SelectedItem = kvp;
					this.categoriesListBox.ScrollIntoView(kvp);
				}
			}
		}

		#region Public Properties
		/// <summary>
		/// Returns the live map, not a copy, so edits made through the list items change the
		/// manager's data directly.
		/// </summary>
		public System.Collections.Generic.IDictionary<string,DataProfileManager.DataCategory> Categories
		{
			get {
				return DataProfileManager.Singleton.MappableDataTypes;
			}
		
		}

		/// <summary>
		/// Categories marked read-only cannot be renamed or removed, and with nothing selected the
		/// result is false.
		/// </summary>
		public bool CanModifyCategory
		{
			get
			{
				if (this.categoriesListBox.SelectedItem == null)
				{
					return false;
				}
				KeyValuePair<string, DataProfileManager.DataCategory> category = (KeyValuePair<string, DataProfileManager.DataCategory>)this.categoriesListBox.SelectedItem;
				return !category.Value.IsReadOnly;
			}
		}
		
		public bool CanAddToCategory
		{
			get
			{
				if (this.categoriesListBox.SelectedItem == null)
				{
					return false;
				}
				KeyValuePair<string,DataProfileManager.DataCategory> category = (KeyValuePair<string, DataProfileManager.DataCategory>)this.categoriesListBox.SelectedItem;
				// The required category and the lap-timing inputs category take no new types, even
				// when they are not read-only.
				return !(category.Key.Equals(DataProfileManager.Singleton.RequiredCategoryName) || category.Key.Equals(DataProfileManager.Singleton.LapTimingInputsCategoryName));
			}
		}
		
		/// <summary>
		/// Types marked read-only cannot be renamed or removed, and with no type selected the
		/// result is false.
		/// </summary>
		public bool CanModifyType
		{
			get
			{
				if (this.typesListBox.SelectedItem == null)
				{
					return false;
				}
				DataProfileManager.DataType dataType = (DataProfileManager.DataType)this.typesListBox.SelectedItem;
				return !dataType.IsReadOnly;
			}
		}
		
		public bool HasACategorySelected
		{
			get { return this.categoriesListBox.SelectedItem != null; }
		}
		
		public bool HasChanges
		{
			get { return this.hasChanges; }
		}

		public bool Cancelled
		{
			get { return this.cancelled; }
		}

		public bool SomethingChanged
		{
			get { return this.somethingChanged; }
		}
		#endregion Public Properties
	}
}
