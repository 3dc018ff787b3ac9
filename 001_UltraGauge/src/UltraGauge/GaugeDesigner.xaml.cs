/*
 * Runs a WPF window that edits a gauge. Initialize must be called before the window is used,
 * because Refresh uses the gauge and calls gaugeChanged. Picking a node in the component tree
 * builds editors for a snapshot of that component's property groups. A change in an editor writes
 * the snapshot back to the component and records it. Commands create actions that DoAction runs
 * and then pushes on the stack, and those actions call back through the IActionHandler methods,
 * which rebuild the tree. Input renames are tracked in originalInputNames so that saving can find
 * the project's earlier mapping for each input.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GaugeColorActions;
using GaugeInputActions;
using GaugeTreeActions;
using UltraGauge.Actions.GaugeDesignerActions;
using UltraGauge.Property;

namespace UltraGauge
{
    /// <summary>
    /// Edits a copy of a project gauge: its component tree, the properties of the selected
    /// component, its inputs and its thumbnail colour. Every undoable edit goes on the designer's
    /// own action stack. Save writes the gauge file and keeps the project settings that go with it
    /// in LastSaveGaugeSettings, which stays null when nothing was saved.
    /// </summary>
    public partial class GaugeDesigner : Window, IDisposable, IActionHandler
    {
        public delegate void GaugeChangedDelegate(Gauge gauge);

        private Gauge gauge;
        private GaugeChangedDelegate gaugeChanged;
        private Project project;
        /// <summary>
        /// Position in project.GaugeSettingsList of the settings that OnSaveClick copies and
        /// rewrites.
        /// </summary>
        private int projectGaugeIndex;
        private Actions.ActionStack actionStack = new Actions.ActionStack();
        private Component selectedComponent;
        /// <summary>
        /// The snapshot the open editors write into; OnPropertyValueChanged applies every group of
        /// it to selectedComponent.
        /// </summary>
        private IList<PropertyGroup> shownGroups;
        /// <summary>
        /// True while ShowProperties builds the editors, so value-change callbacks raised during
        /// building record no action.
        /// </summary>
        private bool buildingProperties;
        private GaugeSettings lastSaveGaugeSettings;

        // Renamed inputs: current name -> the name the project's input mappings know.
        private Dictionary<string, string> originalInputNames = new Dictionary<string, string>();

        public GaugeDesigner()
        {
            InitializeComponent();
        }

        /// <param name="gauge">The copy to edit; it stays owned by the caller.</param>
        /// <param name="gaugeChanged">Told after every change, so the caller can show it.</param>
        /// <param name="readOnly">True shows the gauge without letting it be saved.</param>
        /// <param name="project">The project holding the gauge.</param>
        /// <param name="projectGaugeIndex">The gauge's index in the project's settings list.</param>
        public void Initialize(Gauge gauge, GaugeChangedDelegate gaugeChanged, bool readOnly, Project project, int projectGaugeIndex)
        {
            this.gauge = gauge;
            this.gaugeChanged = gaugeChanged;
            this.project = project;
            this.projectGaugeIndex = projectGaugeIndex;

            gauge.ShowGuides = true;
            saveButton.IsEnabled = !readOnly;
            // The list box shows gauge.Inputs directly, so a list box index is an index into
            // Inputs, which the edit and move handlers rely on.
            inputListBox.ItemsSource = gauge.Inputs;

            // Selecting the root gauge shows its own properties first.
            Refresh(new Component[] { gauge });
        }

        public void Dispose()
        {
            // The undo history holds copies of components; they go with the designer.
            actionStack.Clear();
        }

        public GaugeSettings LastSaveGaugeSettings
        {
            get { return lastSaveGaugeSettings; }
        }

        #region Component tree and properties

        /// <summary>
        /// Rebuilds the whole tree from the gauge down, then reselects the items whose components
        /// are in componentsToSelect, refreshes the preview and notifies the caller.
        /// </summary>
        private void Refresh(IList<Component> componentsToSelect)
        {
            componentTree.Items.Clear();
            AddTreeItem(componentTree.Items, gauge, componentsToSelect);

            previewBorder.Background = gauge.ThumbnailBackgroundBrush;
            previewImage.Source = gauge.GenerateThumbnail();

            UpdateUndoRedoButtons();

            gaugeChanged(gauge);
        }

        private void AddTreeItem(ItemCollection items, Component component, IList<Component> componentsToSelect)
        {
            TreeViewItem item = new TreeViewItem();
            item.Header = component.FriendlyName;
            item.Tag = component;
            item.IsExpanded = true;
            items.Add(item);
            // Callers pass the single-element array { selectedComponent }, which may hold null;
            // then no item matches and nothing is selected.
            if (componentsToSelect != null && componentsToSelect.Contains(component))
            {
                item.IsSelected = true;
            }

            foreach (Component child in component.Children)
            {
                AddTreeItem(item.Items, child, componentsToSelect);
            }
        }

        private void OnComponentTreeSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = e.NewValue as TreeViewItem;
            ShowProperties(item == null ? null : (Component)item.Tag);
        }

        private void ShowProperties(Component component)
        {
            buildingProperties = true;

            // Clears the Selected flag of the previously selected component before switching, so
            // only one component is flagged at a time.
            if (selectedComponent != null)
            {
                selectedComponent.Selected = false;
            }
            selectedComponent = component;
            shownGroups = null;
            propertyPanel.Children.Clear();

            if (component != null)
            {
                component.Selected = true;
                // The editors work on this snapshot, and the component changes only when
                // OnPropertyValueChanged applies it.
                shownGroups = PropertyGroup.Snapshot(component);
                foreach (PropertyGroup group in shownGroups)
                {
                    TextBlock header = new TextBlock();
                    header.Text = group.Name;
                    header.FontWeight = FontWeights.Bold;
                    header.Margin = new Thickness(0, 6, 0, 2);
                    propertyPanel.Children.Add(header);

                    foreach (UltraGauge.Property.Property property in group.Properties)
                    {
                        property.AddUIControls(propertyPanel, OnPropertyValueChanged);
                    }
                }
            }

            // The root gauge cannot be cloned, matching the check in OnCloneComponentClick.
            cloneButton.IsEnabled = component != null && component != gauge;
            buildingProperties = false;
        }

        /// <summary>
        /// An editor changed a value: it is applied to the selected component and recorded. A
        /// change of the gauge's own size is recorded as a resize, so that successive size steps
        /// undo as one.
        /// </summary>
        private void OnPropertyValueChanged()
        {
            if (buildingProperties)
            {
                return;
            }

            Component component = selectedComponent;
            // The before-snapshot and old size are taken before ApplyTo, so the recorded action
            // can restore them.
            IList<PropertyGroup> before = PropertyGroup.Snapshot(component);
            float oldWidth = component.Width;
            float oldHeight = component.Height;

            foreach (PropertyGroup group in shownGroups)
            {
                group.ApplyTo(component);
            }

            // Only a size change of the root gauge becomes a resize. For example, width 200 to 240
            // records GaugeResizeAction(200, h, 240, h), while any other change, including a
            // child's size, becomes a property change.
            if (component == gauge && (gauge.Width != oldWidth || gauge.Height != oldHeight))
            {
                actionStack.AddAction(new GaugeResizeAction(this, oldWidth, oldHeight, gauge.Width, gauge.Height));
            }
            else
            {
                PropertyChangeAction action = new PropertyChangeAction(this);
                // The change is keyed by the component's TreeIndex path, not by reference, and the
                // action looks the component up again through GetComponent.
                action.AddChange(component.TreeIndex, before, PropertyGroup.Snapshot(component));
                actionStack.AddAction(action);
            }

            // The tree is not rebuilt here, so the open editors and the selection stay in place
            // and only the thumbnail is redrawn.
            previewImage.Source = gauge.GenerateThumbnail();
            UpdateUndoRedoButtons();
            gaugeChanged(gauge);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Used for actions that have not been applied yet. OnPropertyValueChanged pushes its
        /// actions without Do, because the change is already applied.
        /// </summary>
        private void DoAction(Actions.Action action)
        {
            action.Do();
            actionStack.AddAction(action);
            UpdateUndoRedoButtons();
        }

        private void OnUndoClick(object sender, RoutedEventArgs e)
        {
            // Only the buttons are updated here; the stack runs the action's reverse.
            actionStack.Undo();
            UpdateUndoRedoButtons();
        }

        private void OnRedoClick(object sender, RoutedEventArgs e)
        {
            actionStack.Redo();
            UpdateUndoRedoButtons();
        }

        private void UpdateUndoRedoButtons()
        {
            undoButton.IsEnabled = actionStack.CanUndo;
            redoButton.IsEnabled = actionStack.CanRedo;
        }

        /// <summary>
        /// The chosen type is added under the selected component, or under the gauge when none is
        /// selected.
        /// </summary>
        private void OnAddComponentClick(object sender, RoutedEventArgs e)
        {
            AddComponentWindow dialog = new AddComponentWindow();
            dialog.Owner = this;
            if (dialog.ShowDialog() == true)
            {
                // With no selection the new component goes directly under the root gauge.
                Component parent = selectedComponent != null ? selectedComponent : gauge;
                DoAction(new AddComponentAction(this, parent.TreeIndex, dialog.SelectedComponent));
            }
        }

        private void OnCloneComponentClick(object sender, RoutedEventArgs e)
        {
            if (selectedComponent == null || selectedComponent == gauge)
            {
                return;
            }
            DoAction(new CloneComponentAction(this, selectedComponent.TreeIndex));
        }

        private void OnThumbnailColorClick(object sender, RoutedEventArgs e)
        {
            // The WinForms colour dialog is disposed by the using block. An action is recorded
            // only when the chosen colour differs from the current one.
            using (System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog())
            {
                System.Drawing.Color oldColor = gauge.ThumbnailBackgroundColorSettings.PreColor;
                dialog.Color = oldColor;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && dialog.Color != oldColor)
                {
                    DoAction(new ThumbnailColorAction(this, oldColor, dialog.Color));
                }
            }
        }

        /// <summary>
        /// Adding an input is not recorded on the action stack. The new name has no entry in
        /// originalInputNames, so Save finds a mapping for it only if an old mapping has the same
        /// name.
        /// </summary>
        private void OnAddInputClick(object sender, RoutedEventArgs e)
        {
            InputNameDialog dialog = new InputNameDialog(gauge);
            dialog.Owner = this;
            dialog.ShowDialog();
            if (!dialog.Cancelled)
            {
                gauge.Inputs.Add(new Input(dialog.InputName, dialog.InputType, dialog.FromFastestLapSamePos));
                OnGaugeInputsChanged();
            }
        }

        private void OnEditInputClick(object sender, RoutedEventArgs e)
        {
            int index = inputListBox.SelectedIndex;
            if (index < 0)
            {
                return;
            }

            Input input = gauge.Inputs[index];
            InputNameDialog dialog = new InputNameDialog(gauge, input.Name, input.Type, input.FromFastestLapSamePos);
            dialog.Owner = this;
            dialog.ShowDialog();
            if (dialog.Cancelled)
            {
                return;
            }

            // Renames chain back to the name the project knows. For example, A to B stores B→A.
            // Then B to C looks up B, finds A, removes B and stores C→A, so Save binds C with A's
            // mapping.
            if (dialog.InputName != input.Name)
            {
                string originalName;
                if (!originalInputNames.TryGetValue(input.Name, out originalName))
                {
                    originalName = input.Name;
                }
                originalInputNames.Remove(input.Name);
                originalInputNames[dialog.InputName] = originalName;

                // Components that referred to the input by its old name are pointed at the new
                // one.
                gauge.UpdateGaugeInputReferences(input.Name, dialog.InputName);

                // The components now name the input differently, so recorded property snapshots
                // would bring the old name back: the history ends here.
                actionStack.Clear();
            }

            // The input is replaced by a new object at the same index, also when only its type or
            // the fastest-lap flag changed.
            gauge.Inputs[index] = new Input(dialog.InputName, dialog.InputType, dialog.FromFastestLapSamePos);
            inputListBox.SelectedIndex = index;
            Refresh(new Component[] { selectedComponent });
        }

        private void OnMoveInputUpClick(object sender, RoutedEventArgs e)
        {
            int index = inputListBox.SelectedIndex;
            // Index 0 cannot move up, and -1 means nothing is selected.
            if (index < 1)
            {
                return;
            }
            DoAction(new MoveInputAction(this, index, MoveInputAction.MoveDirection.MoveUp));
            inputListBox.SelectedIndex = index - 1;
        }

        private void OnMoveInputDownClick(object sender, RoutedEventArgs e)
        {
            int index = inputListBox.SelectedIndex;
            // The last input cannot move down, so the upper limit is Count - 1.
            if (index < 0 || index >= gauge.Inputs.Count - 1)
            {
                return;
            }
            DoAction(new MoveInputAction(this, index, MoveInputAction.MoveDirection.MoveDown));
            inputListBox.SelectedIndex = index + 1;
        }

        /// <summary>
        /// Writes the gauge file and builds the project settings for the saved gauge: each input
        /// keeps the data binding it had in the project, also when it was renamed here; new inputs
        /// start unbound.
        /// </summary>
        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            // The gauge file is written first; the project's settings list itself is not changed
            // here.
            gauge.Save();

            // A copy of the project's settings for this gauge; the caller reads it afterwards
            // through LastSaveGaugeSettings.
            GaugeSettings settings = new GaugeSettings(project.GaugeSettingsList[projectGaugeIndex]);
            // The old mappings are copied before clearing, because they are looked up by original
            // input name in the loop below.
            Dictionary<string, InputMapping> oldMappings = new Dictionary<string, InputMapping>(settings.InputMappings);
            settings.InputMappings.Clear();
            // Only current inputs are re-added, so the mappings of inputs removed in the designer
            // are dropped.
            foreach (Input input in gauge.Inputs)
            {
                string originalName;
                if (!originalInputNames.TryGetValue(input.Name, out originalName))
                {
                    originalName = input.Name;
                }

                InputMapping mapping;
                if (oldMappings.TryGetValue(originalName, out mapping))
                {
                    // The data file and column come from the old mapping, while the fastest-lap
                    // flag comes from the input as edited now.
                    settings.InputMappings.Add(input.Name, new InputMapping(input.Name, mapping.DataFileIndex, mapping.DataColumn, input.FromFastestLapSamePos));
                }
                else
                {
                    // Data file index -1 with a null column is how an input without a binding is
                    // stored.
                    settings.InputMappings.Add(input.Name, new InputMapping(input.Name, -1, null, input.FromFastestLapSamePos));
                }
            }

            lastSaveGaugeSettings = settings;
            // Tells the stack that the current state has been saved.
            actionStack.Saved();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region GaugeDesignerActions.IActionHandler Members

        public Project GetProject()
        {
            return project;
        }

        public int GetProjectGaugeIndex()
        {
            return projectGaugeIndex;
        }

        public Component GetComponent(IList<int> treeIndex)
        {
            // Walks the index path from the root gauge to the component that actions refer to.
            return gauge.GetComponent(treeIndex);
        }

        public void OnComponentsChanged(IList<Component> components)
        {
            Refresh(components);
        }

        public void OnComponentTreeChanged(IList<Component> componentsToSelect)
        {
            Refresh(componentsToSelect);
        }

        public void OnGaugeInputsChanged()
        {
            Refresh(new Component[] { selectedComponent });
        }

        public void OnGaugeThumbnailBackgroundColorChanged()
        {
            Refresh(new Component[] { selectedComponent });
        }

        public void OnGaugeChanged()
        {
            // Reselects the root gauge after a change to the gauge as a whole.
            Refresh(new Component[] { gauge });
        }

        #endregion
    }
}
