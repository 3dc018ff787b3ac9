/*
 * Edits a gauge's image file setting, with optional transparency, width and height editors that
 * are created only when their property names are given. InitializeFrom loads the path and each
 * sub-editor from a component, and ApplyTo writes them back. AddUIControls builds a row with a
 * read-only path box and a Browse button, then adds the sub-editors' rows. OnClickBrowse copies
 * the chosen file into the gauge directory under a name that does not clash and stores just that
 * name in ImagePath. The ImagePath setter invokes propertyChangedDelegate, which AddUIControls
 * assigns.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace UltraGauge.Property
{
    /// <summary>
    /// Edits an image file name setting of a gauge, together with optional transparency, width and
    /// height settings. It raises PropertyChanged for "ImagePath" whenever the path changes.
    /// </summary>
    public class ImageProperty : Property, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Folder that browsed images are copied into; a chosen file that already lives here is
        /// used in place.
        /// </summary>
        private string gaugeDir;

        /// <summary>
        /// After browsing this holds only a file name inside gaugeDir, not a full path.
        /// </summary>
        private string image;
        /// <summary>
        /// These stay null when no property name was passed; ImageWidth and ImageHeight require
        /// width and height to exist.
        /// </summary>
        private FloatProperty transparency;
        private FloatProperty width;
        private FloatProperty height;

        #endregion //Private Fields

        /// <summary>
        /// Used when the image has no enable/disable source and no sub-editors.
        /// </summary>
        public ImageProperty(string propertyName, string friendlyName, string gaugeDir)
            : this(propertyName, friendlyName, gaugeDir, null, null)
        {
        }

        /// <summary>
        /// All sub-editor names are null here, so only the image path itself is edited.
        /// </summary>
        public ImageProperty(string propertyName, string friendlyName, string gaugeDir, object enableDisableObject,
                             string enableDisablePropertyName)
            : this(
                propertyName, friendlyName, gaugeDir, enableDisableObject, enableDisablePropertyName, null, null, null,
                null)
        {
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public ImageProperty(string propertyName, string friendlyName, string gaugeDir,
            object enableDisableObject, string enableDisablePropertyName,
            string transparencyPropertyName, string widthPropertyName, string heightPropertyName,
            string dimensionEnableDisablePropertyName)
            :
                base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {
            this.gaugeDir = gaugeDir;

            // All three sub-editors share enableDisableObject and
            // dimensionEnableDisablePropertyName, so transparency is switched on and off by the
            // same flag as width and height.
            if (transparencyPropertyName != null)
            {
                transparency = new FloatProperty(transparencyPropertyName, "Transparency", Component.MinTransparencyValue, Component.MaxTransparencyValue, Component.TransparencySpinChange,
                                                 enableDisableObject,
                                                 dimensionEnableDisablePropertyName);
            }
            if (widthPropertyName != null)
            {
                width = new FloatProperty(widthPropertyName, "Width", Component.MinDimensionValue, Component.MaxDimensionValue, Component.DimensionSpinChange, enableDisableObject,
                                          dimensionEnableDisablePropertyName);
            }
            if (heightPropertyName != null)
            {
                height = new FloatProperty(heightPropertyName, "Height", Component.MinDimensionValue, Component.MaxDimensionValue, Component.DimensionSpinChange, enableDisableObject,
                                           dimensionEnableDisablePropertyName);
            }
        }

        /// <summary>
        /// Reads the path through a possibly nested property name, then lets each existing
        /// sub-editor read its own value from the same component.
        /// </summary>
        public override void InitializeFrom(object component)
        {
            image = (string) GetNestedPropertyValue(component, PropertyName);
            if (transparency != null)
            {
                transparency.InitializeFrom(component);
            }
            if (width != null)
            {
                width.InitializeFrom(component);
            }
            if (height != null)
            {
                height.InitializeFrom(component);
            }
        }

        public override void ApplyTo(object component)
        {
            // The value is read back after writing so the field matches what the component kept,
            // not just what was written.
            SetNestedPropertyValue(component, PropertyName, image);
            image = (string) GetNestedPropertyValue(component, PropertyName);

            // Lets the bound path text box refresh with the value read back above.
            OnPropertyChanged("ImagePath");

            if (transparency != null)
            {
                transparency.ApplyTo(component);
            }
            if (width != null)
            {
                width.ApplyTo(component);
            }
            if (height != null)
            {
                height.ApplyTo(component);
            }
        }

        /// <summary>
        /// The delegate is kept so the ImagePath setter can report edits made through Browse.
        /// </summary>
        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;

            Grid grid = new Grid();
            stackPanel.Children.Add(grid);

            ColumnDefinition cd = new ColumnDefinition();
            cd.Width = GridLength.Auto;
            // SharedSizeGroup sizes this label column the same as other "LeftColumn" columns under
            // a shared-size scope, which keeps rows aligned.
            cd.SharedSizeGroup = "LeftColumn";
            grid.ColumnDefinitions.Add(cd);

            ColumnDefinition cd2 = new ColumnDefinition();
            grid.ColumnDefinitions.Add(cd2);

            ColumnDefinition cd3 = new ColumnDefinition();
            cd3.Width = GridLength.Auto;
            grid.ColumnDefinitions.Add(cd3);

            AddLabel(grid, FriendlyName);
            // The box is bound to ImagePath and made read-only, so the Browse button is the only
            // way to change the path from this row.
            TextBox tb = AddTextBox(grid, "ImagePath", false);
            tb.IsReadOnly = true;

            Button button = new Button();
            grid.Children.Add(button);
            // Column 2 is the auto-sized third column, so the button keeps its natural width while
            // the text box stretches.
            Grid.SetColumn(button, 2);
            button.Click += OnClickBrowse;
            button.VerticalAlignment = VerticalAlignment.Center;
            button.Content = "Browse...";

            // Sub-editor rows go into the same stack panel after the image row, so they appear
            // below it.
            if (transparency != null)
            {
                transparency.AddUIControls(stackPanel, propertyChangedDelegate);
            }
            if (width != null)
            {
                width.AddUIControls(stackPanel, propertyChangedDelegate);
                // Width shows the value of the same-named property on enableDisableObject.
                width.BindValueFrom(enableDisableObject, width.PropertyName);
            }
            if (height != null)
            {
                height.AddUIControls(stackPanel, propertyChangedDelegate);
                height.BindValueFrom(enableDisableObject, height.PropertyName);
            }
        }

        /// <summary>
        /// Picks a file, copies it into gaugeDir if it lives elsewhere, then stores the file name.
        /// If the copy fails, ImagePath is left unchanged.
        /// </summary>
        public void OnClickBrowse(object target, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

            ofd.Title = "Select Image To Start From";
            ofd.Filter = "BMP, GIF, JPG, PNG images|*.bmp;*.gif;*.jpg;*.png|All files (*.*)|*.*";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FileInfo srcFileInfo = new FileInfo(ofd.FileName);
                FileInfo destFileInfo = new FileInfo(Path.Combine(gaugeDir, srcFileInfo.Name));

                // The directory match ignores case, so a file picked from gaugeDir is not copied
                // onto itself.
                if ((!gaugeDir.Equals(srcFileInfo.Directory.FullName, StringComparison.CurrentCultureIgnoreCase)))
                {
                    try
                    {
                        //if file already exists, add "_copy" to the name
                        string middle = null;
                        int i = 0;
                        // Finds a free name. If "dial.png" exists, it tries "dial_copy1.png", then
                        // "dial_copy2.png", and so on. A name without a dot keeps its whole name
                        // as the stem, and its Extension is empty.
                        while (destFileInfo.Exists)
                        {
                            if (middle == null)
                            {
                                int dotIndex = srcFileInfo.Name.LastIndexOf('.');
                                if (dotIndex != -1)
                                {
                                    middle = srcFileInfo.Name.Substring(0, dotIndex);
                                }
                                else
                                {
                                    middle = srcFileInfo.Name;
                                }
                            }

                            destFileInfo =
                                new FileInfo(Path.Combine(gaugeDir, middle + "_copy" + ++i + srcFileInfo.Extension));
                        }
                        // Overwriting is allowed, but the loop above has already chosen a name
                        // that was free.
                        srcFileInfo.CopyTo(destFileInfo.FullName, true);
                        // FileInfo caches its attributes, so Refresh is needed before checking the
                        // read-only flag that the copy may have carried over from the source.
                        destFileInfo.Refresh();
                        if (destFileInfo.IsReadOnly)
                        {
                            destFileInfo.IsReadOnly = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Returning here skips the ImagePath update, so a failed copy never points
                        // the gauge at a missing file.
                        MessageBox.Show("Failed to copy " + ofd.FileName + " to gauge configuration directory: " + gaugeDir +
                                        "; " + ex.Message);
                        return;
                    }
                }
                // When no copy was made, destFileInfo already names the chosen file inside
                // gaugeDir.
                try
                {
                    //block property change callbacks from the sub-properties next settings,
                    // because new bitmap will affect width and height properties
                    try
                    {
                        if (width != null)
                        {
                            // Width and height stop reporting changes while the new image is
                            // applied, and the finally block below turns reporting back on even if
                            // setting the path throws.
                            width.BlockPropertyChangedDelegate = true;
                        }
                        if (height != null)
                        {
                            height.BlockPropertyChangedDelegate = true;
                        }
                        // Stores just the file name, so the path is relative to gaugeDir; the
                        // setter then notifies the owner and the bound text box.
                        ImagePath = destFileInfo.Name;
                    }
                    catch (Exception ex)
                    {
                        // A load error is only traced; the user sees no message, unlike a copy
                        // failure.
                        Trace.WriteLine("Error loading image: " + ex);
                    }
                }
                finally
                {
                    if (width != null)
                    {
                        width.BlockPropertyChangedDelegate = false;
                    }
                    if (height != null)
                    {
                        height.BlockPropertyChangedDelegate = false;
                    }
                }
            }
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The local copy means the handler checked for null is the same one that gets called,
            // even if it is unsubscribed in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Properties

        public string ImagePath
        {
            get { return image; }
            // Setting the same value still notifies, because the setter does not compare old and
            // new values.
            set
            {
                image = value;
                propertyChangedDelegate();
                OnPropertyChanged("ImagePath");
            }
        }

        public float ImageWidth
        {
            // Returns the width sub-editor's current value, which may be unapplied.
            get { return width.Value; }
        }

        public float ImageHeight
        {
            get { return height.Value; }
        }

        #endregion // Properties
    }

}
