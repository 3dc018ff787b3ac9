/*
 * Editable properties for a dialog. Each one reads a value from a component through a dotted
 * reflection path, holds it, and later writes it back. InitializeFrom loads the value,
 * AddUIControls builds a WPF row bound to the property object, and ApplyTo writes the edited value
 * back to the component. The base class builds labels, text boxes and spin controls, and can tie
 * their enabled state to a property on another object. Spin buttons start slow and speed up while
 * held. StringsProperty edits its value through a combo box filled from a string list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Reflection;
using UltraGauge.Resources;
using System.Windows.Shapes;

namespace UltraGauge.Property
{
    /// <summary>
    /// Root class from which all bridge properties should be derived.
    /// </summary>
    public abstract class Property
    {
        /// <summary>
        /// Label columns that use this SharedSizeGroup get the same width wherever an ancestor sets
        /// Grid.IsSharedSizeScope.
        /// </summary>
        public const string GroupColumnName = "PropertyNameColumn";
        public abstract void InitializeFrom(object component);
        public abstract void ApplyTo(object component);
        public abstract void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate);

        /// <summary>
        /// Both enable-disable arguments must be non-null for controls to follow another object's
        /// state; if either is null, the controls keep their default IsEnabled.
        /// </summary>
        public Property(string propertyName, string friendlyName, object enableDisableObject, string enableDisablePropertyName)
        {
            this.propertyName = propertyName;
            this.friendlyName = friendlyName;
            this.enableDisableObject = enableDisableObject;
            this.enableDisablePropertyName = enableDisablePropertyName;
        }

        /// <summary>
        /// Walks a dotted path such as "A.B" one property at a time, each step reading from the
        /// object the previous step returned. Every name must be a public property on the current
        /// object's runtime type; its case does not matter.
        /// </summary>
        protected object GetNestedPropertyValue(object component, string propertyPath)
        {
            object targetObject = component;

            string[] propertyChain = propertyPath.Split(new char[] { '.' });

            foreach (string propertyName in propertyChain)
            {
                Type objectType = targetObject.GetType();
                // GetProperty returns null when no public instance property matches, and the
                // following GetValue call then throws. The lookup uses the runtime type, so
                // properties that only exist on a subclass are found.
                PropertyInfo propertyInfo = objectType.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                targetObject = propertyInfo.GetValue(targetObject, null);
            }

            return targetObject;
        }

        /// <summary>
        /// For "A.B.C", this reads A from the component, then B from A, and sets C on B. A path
        /// with a single name sets that property directly on the component.
        /// </summary>
        protected void SetNestedPropertyValue(object component, string propertyPath, object value)
        {
            object targetObject = component;

            string[] propertyChain = propertyPath.Split(new char[] { '.' });
            int propertyCount = 0;

            foreach (string propertyName in propertyChain)
            {
                propertyCount++;

                Type objectType = targetObject.GetType();
                PropertyInfo propertyInfo = objectType.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                // The counter marks the final name in the chain. Only that one is assigned; every
                // earlier name is read to move one level down.
                if (propertyCount == propertyChain.Length)
                {
                    propertyInfo.SetValue(targetObject, value, null);
                }
                else
                {
                    targetObject = propertyInfo.GetValue(targetObject, null);
                }
            }
        }

        /// <summary>
        /// A OneWay binding, so the element's IsEnabled follows the source property but never
        /// writes back to it. Live updates require the source to raise change notifications.
        /// </summary>
        protected void BindEnabledDisabled(FrameworkElement element)
        {
            if (enableDisableObject == null || enableDisablePropertyName == null)
                return;

            Binding binding = new Binding();
            binding.Source = enableDisableObject;
            binding.Path = new PropertyPath(enableDisablePropertyName);
            binding.Mode = BindingMode.OneWay;
            element.SetBinding(FrameworkElement.IsEnabledProperty, binding);
        }

        /// <summary>
        /// Adds a row to the stack panel: a grid whose label column shares its width with the other
        /// rows (GroupColumnName) and a star column for the editor, with FriendlyName labelled.
        /// </summary>
        protected Grid AddLabelledGrid(StackPanel stackPanel)
        {
            Grid grid = new Grid();
            stackPanel.Children.Add(grid);

            ColumnDefinition column = new ColumnDefinition();
            column.Width = GridLength.Auto;
            column.SharedSizeGroup = GroupColumnName;
            grid.ColumnDefinitions.Add(column);
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            AddLabel(grid, FriendlyName);
            return grid;
        }

        /// <summary>
        /// Puts the label in column 0 and adds a colon after the text. FindResource throws if the
        /// application has no "DialogLabel" resource.
        /// </summary>
        protected TextBlock AddLabel(Grid grid, string label)
        {
            TextBlock textBlock = new TextBlock();
            grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 0);
            textBlock.Style = (Style)Application.Current.FindResource("DialogLabel");
            textBlock.Text = label + ":";
            textBlock.Margin = new Thickness(4, 4, 4, 4);
            textBlock.VerticalAlignment = VerticalAlignment.Center;

            BindEnabledDisabled(textBlock);

            return textBlock;
        }

        /// <summary>
        /// The binding source is this Property object, not the component, so propertyPath names a
        /// member of the subclass. The PropertyChanged trigger writes on every keystroke instead of
        /// when focus is lost.
        /// </summary>
        protected TextBox AddTextBox(Grid grid, string propertyPath, bool acceptsReturn)
        {
            TextBox textBox = new TextBox();
            grid.Children.Add(textBox);
            Grid.SetColumn(textBox, 1);
            textBox.Style = (Style)Application.Current.FindResource("DialogTextBox");
            textBox.Margin = new Thickness(0);
            textBox.AcceptsReturn = acceptsReturn;
            textBox.VerticalAlignment = VerticalAlignment.Center;

            BindEnabledDisabled(textBox);

            Binding binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath(propertyPath);
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.Mode = BindingMode.TwoWay;
            textBox.SetBinding(TextBox.TextProperty, binding);

            return textBox;
        }

        /// <summary>
        /// Places the controls in columns 1, 2 and 3. Grid clamps column indexes that are out of
        /// range to its last column, so the caller's grid needs four columns for the controls to
        /// sit apart.
        /// </summary>
        protected TextBox AddSpinControl(Grid grid, string initialValue, RoutedEventHandler onClickDecValue, RoutedEventHandler onClickIncValue, TextChangedEventHandler onValueChanged)
        {
            RepeatButton decValue = new RepeatButton();
            grid.Children.Add(decValue);
            Grid.SetColumn(decValue, 1);
            // The button waits 500 ms before repeating. After that it repeats at the Interval,
            // which is reset to 250 ms on each press.
            decValue.Delay = 500; // ms
            decValue.PreviewMouseDown += OnPreviewMouseDownSpinButton;
            decValue.Click += onClickDecValue;
            decValue.VerticalAlignment = VerticalAlignment.Center;
            decValue.Content = Strings.LeftTripleArrow;

            BindEnabledDisabled(decValue);

            TextBox textBox = new TextBox();
            grid.Children.Add(textBox);
            Grid.SetColumn(textBox, 2);
            textBox.Style = (Style)Application.Current.FindResource("SpinTextBox");
            textBox.Margin = new Thickness(0);
            textBox.Text = initialValue;
            // The handler is attached after the initial Text is set, so filling in initialValue
            // does not fire onValueChanged.
            textBox.TextChanged += onValueChanged;
            textBox.VerticalAlignment = VerticalAlignment.Center;
            textBox.HorizontalContentAlignment = HorizontalAlignment.Right;

            BindEnabledDisabled(textBox);

            RepeatButton incValue = new RepeatButton();
            grid.Children.Add(incValue);
            Grid.SetColumn(incValue, 3);
            incValue.Delay = 500; // ms
            incValue.PreviewMouseDown += OnPreviewMouseDownSpinButton;
            incValue.Click += onClickIncValue;
            incValue.VerticalAlignment = VerticalAlignment.Center;
            incValue.Content = Strings.RightTripleArrow;

            BindEnabledDisabled(incValue);

            // Bind to match same width as the inc button
            Binding binding = new Binding();
            binding.Source = incValue;
            binding.Path = new PropertyPath(FrameworkElement.ActualWidthProperty);
            binding.Mode = BindingMode.OneWay;
            decValue.SetBinding(RepeatButton.WidthProperty, binding);

            return textBox;
        }

        /// <summary>
        /// Speeds the spin up at most once for each elapsed second since the last change. Each
        /// speed-up cuts Interval to 30%, with a minimum of 1, so it goes 250, 75, 22, 6, 1.
        /// SpinMultiplier doubles on every second speed-up: 1, 2, 2, 4.
        /// </summary>
        protected void ConditionallySpeedUpTimer(object sender)
        {
            DateTime now = DateTime.Now;

            // Seconds is the whole-seconds component of the TimeSpan, so a gap of 1.4 s gives 1
            // and a gap of 0.9 s gives 0.
            if ((now - spinTimerIntervalChangeTime).Seconds >= 1)
            {
                speedUpCount++;

                RepeatButton repeatButton = (RepeatButton)sender;
                repeatButton.Interval = (int)Math.Max(1, repeatButton.Interval * 0.3);

                if (speedUpCount % 2 == 0)
                {
                    spinMultiplier *= 2;
                }

                spinTimerIntervalChangeTime = now;
            }
        }

        /// <summary>
        /// Resets the spin state on each press, so every hold starts at a 250 ms interval with a
        /// multiplier of 1. Both buttons of a control share this state because it is stored on the
        /// Property instance.
        /// </summary>
        public void OnPreviewMouseDownSpinButton(object sender, System.Windows.Input.MouseEventArgs e)
        {
            RepeatButton repeatButton = (RepeatButton)sender;
            repeatButton.Interval = 250;

            speedUpCount = 0;
            spinMultiplier = 1;
            spinTimerIntervalChangeTime = DateTime.Now;
        }

        public string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value; }
        }

        public string FriendlyName
        {
            get { return friendlyName; }
            set { friendlyName = value; }
        }

        /// <summary>
        /// Step scale for spin handlers. It is 1 after a press and doubled by
        /// ConditionallySpeedUpTimer.
        /// </summary>
        public int SpinMultiplier
        {
            get { return spinMultiplier; }
        }

        public delegate void PropertyChangedDelegate();

        protected string propertyName;
        protected string friendlyName;
        protected object enableDisableObject;
        protected string enableDisablePropertyName;
        /// <summary>
        /// Set by AddUIControls overrides; StringsProperty calls it from its Value setter.
        /// </summary>
        protected PropertyChangedDelegate propertyChangedDelegate;
        protected DateTime spinTimerIntervalChangeTime;
        protected int speedUpCount;
        protected int spinMultiplier = 1;

    }

    /// <summary>
    /// A property with a set of possible values defined via a string list.
    /// </summary>
    public class StringsProperty : Property
    {
        /// <summary>
        /// Passes null for both enable-disable arguments, so these controls are never bound to
        /// another object's state.
        /// </summary>
        public StringsProperty(string propertyName, string friendlyName, IList<string> stringList, bool allowCustom)
            : this(propertyName, friendlyName, stringList, allowCustom, null, null)
        {
        }

        public StringsProperty(string propertyName, string friendlyName, IList<string> stringList, bool allowCustom,
            object enableDisableObject, string enableDisablePropertyName)
            : base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {
            this.stringList = stringList;
            this.allowCustom = allowCustom;
        }

        public override void InitializeFrom(object component)
        {
            // The cast throws if the component's value is not a string. A null value is stored as
            // null.
            this.strValue = (string)GetNestedPropertyValue(component, PropertyName);
        }

        public override void ApplyTo(object component)
        {
            SetNestedPropertyValue(component, PropertyName, strValue);
        }

        /// <summary>
        /// Uses the shared size group "Dialog2" instead of GroupColumnName. Its label column
        /// therefore lines up with other "Dialog2" grids, not with rows made by AddLabelledGrid.
        /// </summary>
        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;
            Grid grid = new Grid();
            stackPanel.Children.Add(grid);

            ColumnDefinition columnDefinition = new ColumnDefinition();
            columnDefinition.Width = GridLength.Auto;
            columnDefinition.SharedSizeGroup = "Dialog2";
            grid.ColumnDefinitions.Add(columnDefinition);
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            AddLabel(grid, FriendlyName);

            ComboBox comboBox = new ComboBox();
            grid.Children.Add(comboBox);
            Grid.SetColumn(comboBox, 1);
            comboBox.Style = (Style)Application.Current.FindResource("DialogComboBox");
            BindEnabledDisabled(comboBox);

            // When editable, typed text that is not in the list still reaches Value through the
            // Text binding.
            comboBox.IsEditable = allowCustom;

            Binding binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath("Value");
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.Mode = BindingMode.TwoWay;
            comboBox.SelectedItem = strValue;
            // The two-way Text binding with the PropertyChanged trigger writes each text change
            // into Value, which then calls the stored delegate.
            comboBox.SetBinding(ComboBox.TextProperty, binding);

            binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath("StringList");
            binding.Mode = BindingMode.OneWay;
            comboBox.SetBinding(ComboBox.ItemsSourceProperty, binding);
        }

        public string Value
        {
            get
            {
                return strValue;
            }

            // The setter calls the delegate on every assignment, even when the value is unchanged.
            // AddUIControls must run first, because it is what stores the delegate.
            set
            {
                strValue = value;
                propertyChangedDelegate();
            }
        }

        /// <summary>
        /// Read through a OneWay binding, so the combo box shows whatever list this returns.
        /// Changes to the list's contents appear only if the list raises collection-change
        /// notifications.
        /// </summary>
        public IList<string> StringList
        {
            get
            {
                return stringList;
            }
        }

        /// <summary>
        /// Holds the value between InitializeFrom and ApplyTo; ApplyTo writes it back through
        /// SetNestedPropertyValue.
        /// </summary>
        string strValue;
        IList<string> stringList;
        bool allowCustom;
    }

}
