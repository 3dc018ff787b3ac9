using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using UltraGauge.Resources;

namespace UltraGauge.Property
{
    /// <summary>
    /// Property control used for editing the AnalogStepSettings object.
    /// </summary>
    public class AnalogStepProperty : Property,  INotifyPropertyChanged
    {
        #region Events
        /// <summary>
        /// Raised with the translated names of the selection properties so the button IsEnabled
        /// bindings refresh when the list box selection changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copied to a local first so a handler removed on another thread between the check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Initializes a new instance of the AnalogStepProperty class.
        /// </summary>
        /// <param name="propertyName">
        /// Name of the property in the object (Ex: AnalogStepProperties)
        /// </param>
        /// <param name="friendlyNamePrefix">
        /// Name that appears to the left of this property control.
        /// </param>
        /// <param name="minObject">
        /// An object that can provides the values that will be used by
        /// min-max annotations. The min value is specified by the minValuePropertyName
        /// parameter.
        /// </param>
        /// <param name="minValuePropertyName">
        /// Name of the property in minObject that returns the min value that will be
        /// used by min-max annotations.
        /// </param>
        /// <param name="minAnglePropertyName">
        /// Name of the property in minObject that returns the min angle of the analog gauge
        /// that will be used by mi-max annotations.
        /// </param>
        public AnalogStepProperty(string propertyName,
            string friendlyNamePrefix,
            object minObject,
            string minValuePropertyName,
            string minAnglePropertyName)
            : this(propertyName, friendlyNamePrefix,
                  minObject, minValuePropertyName, minAnglePropertyName,
                  null,
                  null)
        {
            // Do nothing here
        }

        /// <summary>
        /// Initializes a new instance of the AnalogStepProperty class
        /// with an additional enabled/disabled object parameter.
        /// </summary>
        /// <param name="propertyName">
        /// Name of the property in the object (Ex: AnalogStepProperties)
        /// </param>
        /// <param name="friendlyNamePrefix">
        /// Name that appears to the left of this property control.
        /// </param>
        /// <param name="minObject">
        /// An object that can provides the values that will be used by
        /// min-max annotations. The min value is specified by the minValuePropertyName
        /// parameter.
        /// </param>
        /// <param name="minValuePropertyName">
        /// Name of the property in minObject that returns the min value that will be
        /// used by min-max annotations.
        /// </param>
        /// <param name="minAnglePropertyName">
        /// Name of the property in minObject that returns the min angle of the analog gauge
        /// that will be used by mi-max annotations.
        /// </param>
        /// <param name="enableDisableObject">
        /// Used to control the enabled/disabled property of this control along with 
        /// enableDisablePropertyName.
        /// </param>
        /// <param name="enableDisablePropertyName">
        /// Name of the bool property in enableDisableObject that determines if the
        /// holder and component are enabled/disabled.
        /// </param>
        public AnalogStepProperty(string propertyName,
            string friendlyNamePrefix,
            object minObject,
            string minValuePropertyName,
            string minAnglePropertyName,
            object enableDisableObject,
            string enableDisablePropertyName)
            : base(propertyName, friendlyNamePrefix,
                enableDisableObject, enableDisablePropertyName)
        {
            // Only the object and the two property names are kept; the min value and min angle are
            // read each time the edit button is clicked, so later changes to minObject are seen.
            this.minObject = minObject;
            this.minValuePropertyName = minValuePropertyName;
            this.minAnglePropertyName = minAnglePropertyName;
        }

        /// <summary>
        /// Copy the value from the specified component at the 
        /// propertyName path into this property. This allows
        /// the editing of the property without changing the original.
        /// </summary>
        /// <param name="component"></param>
        public override void InitializeFrom(object component)
        {
            // Get a COPY of the AnalogStepSettings
            analogStepSettings = (AnalogStepSettings)((AnalogStepSettings)
                GetNestedPropertyValue( component, PropertyName)).Clone();
        }

        /// <summary>
        /// Apply the value that the user specified to the specified component
        /// at the propertyName path
        /// </summary>
        /// <param name="component"></param>
        public override void ApplyTo( object component )
        {
            // A clone is applied so the component and this property never share one
            // AnalogStepSettings; further edits here stay off the component until ApplyTo runs
            // again.
            SetNestedPropertyValue( component, PropertyName, analogStepSettings.Clone() );
        }

        /// <summary>
        /// Add the property editing UI controls to a stack panel so that they appear
        /// in the Property Panel.
        /// </summary>
        /// <param name="stackPanel">
        /// Stack panel that will contain the UI controls.
        /// </param>
        /// <param name="propertyChangedDelegate">
        /// A method to call when the property value changes.
        /// </param>
        public override void AddUIControls(StackPanel stackPanel,
            PropertyChangedDelegate propertyChangedDelegate)
        {
            // Stored for the AnalogStepSettings setter, which calls it without a null check; the
            // setter must not be used before this method has run.
            this.propertyChangedDelegate = propertyChangedDelegate;

            Grid grid = new Grid();
            stackPanel.Children.Add(grid);
            ColumnDefinition cd = new ColumnDefinition();
            cd.Width = GridLength.Auto;
            // Columns sharing this group name get one width, so step labels in separate panels
            // line up only if a Grid.IsSharedSizeScope ancestor is set.
            cd.SharedSizeGroup = ResourceTranslator.Translate(Resources.StringResources.STR_STEP_VALUE_COLUMN);
            grid.ColumnDefinitions.Add(cd);
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            grid.RowDefinitions.Add(rd);
            grid.RowDefinitions.Add(new RowDefinition());

            TextBlock tb = AddLabel(grid, FriendlyName);
            // The label spans both rows so the button row and the list box stack in column 1
            // beside it.
            Grid.SetRowSpan(tb, 2);

            Border border = new Border();
            grid.Children.Add(border);
            Grid.SetRow(border, 0);
            Grid.SetColumn(border, 1);

            border.Style = (Style)Application.Current.FindResource(ResourceTranslator.Translate(Resources.StringResources.STR_PROPERTY_PROPERTY_HOLDER));

            WrapPanel wrapPanel = new WrapPanel();
            border.Child = wrapPanel;
            wrapPanel.Style = (Style)Application.Current.FindResource(ResourceTranslator.Translate(Resources.StringResources.STR_PROPERTY_BUTTON_HOLDER));

            // Edit button
            Button editBtn = new Button();
            wrapPanel.Children.Add(editBtn);
            editBtn.Margin = new System.Windows.Thickness(0);
            editBtn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            editBtn.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            editBtn.ToolTip = ResourceTranslator.Translate(Resources.StringResources.STR_TOOLTIP_EDIT_STEP);
            editBtn.Click += new RoutedEventHandler(editBtn_Click);

            Image editImage = new Image();
            editBtn.Content = editImage;
            editImage.Style = (Style)Application.Current.FindResource(ResourceTranslator.Translate(Resources.StringResources.STR_PROPERTY_EDIT_IMAGE));

            // Plus button
            Button plusBtn = new Button();
            wrapPanel.Children.Add(plusBtn);
            plusBtn.Margin = new System.Windows.Thickness(0);
            plusBtn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            plusBtn.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            plusBtn.ToolTip = ResourceTranslator.Translate(Resources.StringResources.STR_TOOLTIP_ADD_STEP);
            plusBtn.Click += new RoutedEventHandler(plusBtn_Click);
            // The binding path is the translated resource string, which has to resolve to the
            // HasASingleSelection property name or the button stays in its default enabled state.
            Binding bndg1 = new Binding(ResourceTranslator.Translate(Resources.StringResources.STR_PROPERTY_PROPERTY_HAS_SINGLE_SELECTION));
            bndg1.Mode = BindingMode.OneWay;
            bndg1.Source = this;
            // Enabled only while exactly one step is selected, because the single-step dialog gets
            // one SelectedIndex.
            plusBtn.SetBinding(Button.IsEnabledProperty, bndg1);

            Image plusImage = new Image();
            plusBtn.Content = plusImage;
            plusImage.Style = (Style)Application.Current.FindResource(ResourceTranslator.Translate(Resources.StringResources.STR_PROPERTY_PLUS_IMAGE));

            // Trash button
            Button trashBtn = new Button();
            wrapPanel.Children.Add(trashBtn);
            trashBtn.Margin = new System.Windows.Thickness(0);
            trashBtn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            trashBtn.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            trashBtn.ToolTip = ResourceTranslator.Translate(Resources.StringResources.STR_TOOLTIP_DELETE_STEP);
            trashBtn.Click += new RoutedEventHandler(trashBtn_Click);
            // The path has to resolve to HasASelection; deleting accepts any number of selected
            // steps.
            Binding bndg2 = new Binding(ResourceTranslator.Translate(Resources.StringResources.STR_PROPERTY_PROPERTY_HAS_SELECTION));
            bndg2.Mode = BindingMode.OneWay;
            bndg2.Source = this;
            trashBtn.SetBinding(Button.IsEnabledProperty, bndg2);

            Image trashImage = new Image();
            trashBtn.Content = trashImage;
            trashImage.Style = (Style)Application.Current.FindResource(ResourceTranslator.Translate(Resources.StringResources.STR_PROPERTY_TRASH_IMAGE));

            // List box
            listBox = new ListBox();
            grid.Children.Add(listBox);
            Grid.SetRow(listBox, 1);
            Grid.SetColumn(listBox, 1);
            listBox.Style = (Style)Application.Current.FindResource( ResourceTranslator.Translate(Resources.StringResources.STR_PROPERTY_COMBOBOX));
            listBox.MinHeight = 20;
            listBox.VerticalAlignment = VerticalAlignment.Top;
            // Bound to the settings' own Steps collection, so InitializeFrom has to run before
            // this method or analogStepSettings is still null here.
            listBox.ItemsSource = analogStepSettings.Steps;
            listBox.SelectionChanged += new SelectionChangedEventHandler(listBox_SelectionChanged);
            listBox.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(listBox_PreviewMouseLeftButtonDown);
            listBox.ItemTemplate = (DataTemplate)Application.Current.FindResource(ResourceTranslator.Translate(Resources.StringResources.STR_PROPERTY_DATATEMPLATE_ANALOG_ITEM));
            // Extended selection allows Shift and Ctrl multi-select for deleting several steps at
            // once, while the single-step edit stays disabled for such a selection.
            listBox.SelectionMode = SelectionMode.Extended;
        }

        /// <summary>
        /// Called when the edit button is clicked.
        /// </summary>
        private void editBtn_Click(object sender, RoutedEventArgs e)
        {
            // These direct casts throw unless minObject's properties return a boxed double and a
            // boxed float exactly; a boxed int or a null value would fail.
            double minVal = (double)GetNestedPropertyValue(minObject, minValuePropertyName);
            float minAngle = (float)GetNestedPropertyValue(minObject, minAnglePropertyName);

            AnalogStepSettingsDialog analogStepSettingsDialog = new AnalogStepSettingsDialog(this, GetHelpTopic(), minVal, minAngle);
            analogStepSettingsDialog.ShowDialog();
        }

        /// <summary>
        /// Called when the plus button is clicked.
        /// </summary>
        private void plusBtn_Click(object sender, RoutedEventArgs e)
        {
            // Checked again here as well as through the binding, because the double-click handler
            // calls this method directly and skips the button's enabled state.
            if (!HasASingleSelection)
            {
                return;
            }

            // The dialog gets the index in Steps, which matches the list box order only while the
            // list box is bound directly to Steps with no sorting or filtering.
            AnalogStepSettingsDialog editStepDialog = new AnalogStepSettingsDialog(this, GetHelpTopic(), listBox.SelectedIndex);
            editStepDialog.ShowDialog();
        }

        /// <summary>
        /// Called when the user double clicks the list box.
        /// </summary>
        private void listBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs in the preview phase, so the second click of a double click opens the step
            // dialog; marking it handled keeps the list box from also acting on that click.
            if (e.ClickCount == 2)
            {
                plusBtn_Click(null, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when the trash button is clicked.
        /// </summary>
        private void trashBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!HasASelection)
            {
                return;
            }

            // A new settings object is built rather than removing items from Steps, so the
            // collection being enumerated is never changed and the setter rebinds the list and
            // reports the change.
            AnalogStepSettings newSettings = new AnalogStepSettings();
            foreach(AnalogStepSettings.AnalogStepInfo stepInfo in analogStepSettings.Steps)
            {
                // Matched by the item reference in SelectedItems, so each selected entry is
                // removed even when two steps hold the same value and angle.
                if (!listBox.SelectedItems.Contains(stepInfo))
                {
                    // Surviving steps are copied into new AnalogStepInfo objects, so the new
                    // settings share no step instances with the old ones.
                    newSettings.Steps.Add(new AnalogStepSettings.AnalogStepInfo(stepInfo.stepValue, stepInfo.stepAngle));
                }
            }
            AnalogStepSettings = newSettings;
        }

        /// <summary>
        /// Called when the user selects an item in the list box.
        /// </summary>
        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both names are raised since a selection change can change either flag, for example
            // moving from one selected item to two.
            OnPropertyChanged(ResourceTranslator.Translate(Resources.StringResources.STR_PROPERTY_PROPERTY_HAS_SELECTION));
            OnPropertyChanged(ResourceTranslator.Translate(Resources.StringResources.STR_PROPERTY_PROPERTY_HAS_SINGLE_SELECTION));
        }

        /// <summary>
        /// Returns the help topic of the min object, if it provides one.
        /// </summary>
        private string GetHelpTopic()
        {
            {
                // A minObject that does not implement IPropertyObject gives a null topic, which is
                // handed on to the dialog as it is.
                IPropertyObject obj = minObject as IPropertyObject;
                string topic = null;
                if (obj != null)
                {
                    topic = obj.PropertiesHelpTopic;
                }
                return topic;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the step settings being edited by this property.
        /// </summary>
        public AnalogStepSettings AnalogStepSettings
        {
            get { return analogStepSettings; }
            set {
                analogStepSettings = value;
                // listBox stays null until AddUIControls has run; setting the value earlier only
                // stores it, but propertyChangedDelegate still has to be set by then.
                if (listBox != null)
                {
                    // ItemsSource is reassigned because the list box is still bound to the old
                    // Steps collection; clearing the selection is a side effect of this.
                    listBox.ItemsSource = analogStepSettings.Steps;
                }
                propertyChangedDelegate();

            }
        }

        /// <summary>
        /// True if the list box exists and there is a single selection.
        /// </summary>
        public bool HasASingleSelection
        {
            // False before the UI is built, which keeps the plus button disabled and the click
            // handler a no-op.
            get { return listBox != null && listBox.SelectedItems.Count == 1; }
        }

        /// <summary>
        /// True if the list box exists and there is a selection.
        /// </summary>
        public bool HasASelection
        {
            get { return listBox != null && listBox.SelectedItems.Count > 0; }
        }
        #endregion
        /// <summary>
        /// Holds a copy of the AnalogStepSettings in this property.
        /// </summary>
        private AnalogStepSettings analogStepSettings;

        private object minObject;
        string minValuePropertyName;
        string minAnglePropertyName;

        private ListBox listBox;
    }
}
