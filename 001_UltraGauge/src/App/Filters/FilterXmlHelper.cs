/*
 * Builds DirectShow filters from XML filter descriptions and writes filters back to XML, including
 * saving and restoring each filter's module parameters. CreateFilterDescription reads the name,
 * guid, filename and IsAlmeVoFilter attributes and gets an IBaseFilter from one of three places: a
 * local COM file, the shared H264 slot in FilterHolder.PathsProvider, or the registered filter
 * list. WriteFilterElement does the reverse, writing those attributes and a Parameters list.
 * ApplyParameterSettings reads that list back through SetValueOnInterface and commits once at the
 * end. Each parameter method reaches the module configuration by passing the filter's IBaseFilter
 * COM pointer to ModuleConfigAdapter.
 */
using System;
using System.Diagnostics;
using DirectShowLib;
using DirectShowLib.Utils;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using UltraGauge;
using AlmeVo;
using AlmeVo.ModuleConfigInterface;
using System.Windows;
using System.Windows.Controls;
using Configuration;
namespace App.Filters
{
    internal class FilterXmlHelper
    {
        /// <summary>
        /// These are the XML element and attribute names. Apart from ParameterKeyword, the methods
        /// below spell the same strings inline, so changing a constant alone does not change what
        /// is read or written.
        /// </summary>
        public const string ParametersNodeName = "Parameters";
        public const string ParameterNodeName = "Parameter";
        public const string NameAttributeName = "name";
        public const string IsAlmeVoFilterAttributeName = "IsAlmeVoFilter";
        public const string GuidAttributeName = "guid";
        public const string FilenameAttributeName = "filename";
        public const string ParameterKeyword = "parameter";

        public static FilterDescription CreateFilterDescription(XPathNavigator nav, Guid category)
        {
            // The name and IsAlmeVoFilter attributes are required. The guid and filename
            // attributes are optional and come back null when absent.
            string name = XMLTools.GetRequiredStringAttribute(nav, "name");
            string guid = XMLTools.GetStringAttribute(nav, "guid", null);
            string file = XMLTools.GetStringAttribute(nav, "filename", null);
            bool isAlmeVoFilter = XMLTools.GetRequiredBoolAttribute(nav, "IsAlmeVoFilter");
            IBaseFilter filt;
            // A filter is loaded from a local file only when it is flagged as AlmeVo and has
            // both a guid and a file name. Otherwise it is looked up by name in the
            // registered DirectShow filters.
            if (isAlmeVoFilter && guid != null && file != null)
            {
                // The H264 filter is created only on first request and cached in the PathsProvider
                // singleton. Every later description named H264 gets the same COM object.
                if (name == "H264")
                {
                    if (FilterHolder.PathsProvider.GetInstance().GetH264Filter() == null)
                    {
                        // The file path is the layout root directory followed by "../../" and then
                        // the filename, so filename is resolved two levels above the root.
                        string filterPath = LayoutSettings.Instance().RootDirectory() + "../../" + file;
                        FilterHolder.PathsProvider.GetInstance().SetH264Filter(RenderVideo.CreateLocalComObject(filterPath, guid));
                    }
                    filt = FilterHolder.PathsProvider.GetInstance().GetH264Filter();
                }
                else
                {
                    string filterPath = LayoutSettings.Instance().RootDirectory() + "../../" + file;
                    filt = RenderVideo.CreateLocalComObject(filterPath, guid);
                }
            }
            else
            {
                // The registered encoder uses the same cache slot as the local H264 filter.
                // Whichever of the two is created first is returned for both names.
                if (name == "AlmeVo H264 Encoder")
                {
                    if (FilterHolder.PathsProvider.GetInstance().GetH264Filter() == null)
                    {
                        FilterHolder.PathsProvider.GetInstance().SetH264Filter(FilterGraphTools.GetFilter("AlmeVo H264 Encoder", FilterCategory.LegacyAmFilterCategory));
                    }
                    filt = FilterHolder.PathsProvider.GetInstance().GetH264Filter();
                }
                else if (name == FilterHolder.PathsProvider.LocalVideoCodecName)
                {
                    filt = FilterHolder.PathsProvider.GetInstance().CreateLocalVideoCodecFilter();
                }
                else
                {
                    // The legacy filter category is searched first and the caller's category
                    // second. The exception is thrown only when both lookups find nothing.
                    filt = FilterGraphTools.GetFilter(name, FilterCategory.LegacyAmFilterCategory);
                    if (filt == null)
                    {
                        filt = FilterGraphTools.GetFilter(name, category);
                    }
                    if (filt == null)
                    {
                        throw new Exception("No base filter.  CLSID: " + name + " Unable to create filter on current machine.");
                    }
                }
            }
            return new FilterDescription(name, guid, file, filt, isAlmeVoFilter, nav);
        }

        public static void EnableFilterParameter(IBaseFilter filt)
        {
            // GetComInterfaceForObject returns an interface pointer that carries an added COM
            // reference.
            IntPtr comPtr = Marshal.GetComInterfaceForObject(filt, typeof(IBaseFilter));
            ModuleConfig mConfig = ModuleConfigAdapter.GetConfigInterface(comPtr);
            // The keyword names the parameter; the module knows its parameters by id, so it is
            // found by name, as WriteFilterElement finds "_CLSID" (a module without it is left as
            // it is). Its first setting is written with commit, so no CommitChanges follows.
            foreach (Guid paramGuid in mConfig.EnumParams())
            {
                ParamConfig pconf = mConfig.GetParamConfig(paramGuid);
                if (pconf.GetName() == ParameterKeyword)
                {
                    pconf.SetValue(0, true);
                }
                pconf.Dispose();
            }
            mConfig.Dispose();
        }

        public static void ApplyParameterSettings(XPathNavigator nav, IBaseFilter filt)
        {
            IntPtr comPtr = Marshal.GetComInterfaceForObject(filt, typeof(IBaseFilter));
            ModuleConfig config = ModuleConfigAdapter.GetConfigInterface(comPtr);
            Trace.WriteLine("Setting params on: " + nav.Name);
            // This relative path matches the layout WriteFilterElement produces: Parameter
            // elements inside a Parameters child of the current filter node.
            XPathNodeIterator iter = nav.Select("Parameters/Parameter");
            while (iter.MoveNext())
            {
                string paramGuid = XMLTools.GetRequiredStringAttribute(iter.Current, "guid");
                string value = XMLTools.GetRequiredStringAttribute(iter.Current, "value");
                XMLTools.GetRequiredStringAttribute(iter.Current, "name");
                // The guid text must parse as a Guid, otherwise the constructor throws
                // FormatException and no parameter is committed.
                Guid nextGuid = new Guid(paramGuid);
                ParamConfig pconf = config.GetParamConfig(nextGuid);
                // A parameter the module does not know (null) or one marked read-only is skipped
                // without any error.
                if (pconf != null && !pconf.IsReadOnly())
                {
                    if (value != null && pconf != null)
                    {
                        SetValueOnInterface(pconf, value, iter, config, nextGuid);
                    }
                    pconf.Dispose();
                }
            }
            // SetValueOnInterface writes each value without committing. This single CommitChanges
            // applies them all, and it runs only when at least one Parameter element was selected.
            if (iter.Count > 0)
            {
                config.CommitChanges();
            }
            config.Dispose();
            // This releases the reference taken by GetComInterfaceForObject above.
            Marshal.Release(comPtr);
        }

        /// <summary>
        /// Writes a filter element under parent, using descriptionName as the tag. For AlmeVo
        /// filters it also writes a Parameters list of every writable parameter, which
        /// ApplyParameterSettings reads back later.
        /// </summary>
        public static XmlElement WriteFilterElement(XmlDocument target, XmlElement parent, string name, string guid, string file, bool isAlmeVoFilter, IBaseFilter filter, string descriptionName)
        {
            XmlElement mainWrapper = XMLTools.AddSubNode(target, parent, descriptionName);
            XMLTools.AddAttribute(target, mainWrapper, "name", name);
            XMLTools.AddAttribute(target, mainWrapper, "IsAlmeVoFilter", isAlmeVoFilter);
            // Guid and filename are written only as a pair. CreateFilterDescription needs both of
            // them to load the filter from a local file.
            if (guid != null && file != null)
            {
                XMLTools.AddAttribute(target, mainWrapper, "guid", guid);
                XMLTools.AddAttribute(target, mainWrapper, "filename", file);
            }
            // These two parameter ids are left out of the saved list, together with "_CLSID" and
            // every read-only parameter.
            Guid pUID = new Guid("{7B86C379-B4E8-4f16-8AF1-D99FC0CB31F9}");
            Guid mCEncoderCategory = new Guid("{880D3877-82C1-40e7-80F2-B5B6D3530F57}");
            if (isAlmeVoFilter)
            {
                XmlElement paramList = XMLTools.AddSubNode(target, mainWrapper, "Parameters");
                IntPtr comPtr = Marshal.GetComInterfaceForObject(filter, typeof(IBaseFilter));
                ModuleConfig config = ModuleConfigAdapter.GetConfigInterface(comPtr);
                foreach (Guid paramGuid in config.EnumParams())
                {
                    if (!(paramGuid == pUID) && !(paramGuid == mCEncoderCategory))
                    {
                        ParamConfig pconf = config.GetParamConfig(paramGuid);
                        string paramName = pconf.GetName();
                        if (!(paramName == "_CLSID") && !pconf.IsReadOnly())
                        {
                            object value;
                            try
                            {
                                // A parameter whose value is null is skipped silently. One whose
                                // read throws is skipped after a trace line, so a single bad
                                // parameter does not stop the save.
                                value = pconf.GetValue(true);
                                if (value == null)
                                {
                                    continue;
                                }
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine(e.ToString() + " was not able to save value of " + pconf.GetName());
                                continue;
                            }
                            // The value is stored as its meaning text when the module provides
                            // one, otherwise as the raw value. ApplyParameterSettings first passes
                            // this text to MeaningToValue, which lets meaning strings round-trip.
                            string valueToMeaning = pconf.ValueToMeaning(value);
                            XmlElement nextElement = XMLTools.AddSubNode(target, paramList, "Parameter");
                            XMLTools.AddAttribute(target, nextElement, "name", paramName);
                            XMLTools.AddAttribute(target, nextElement, "guid", paramGuid.ToString());
                            if (valueToMeaning != null)
                            {
                                XMLTools.AddAttribute(target, nextElement, "value", valueToMeaning);
                            }
                            else if (value != null)
                            {
                                XMLTools.AddAttribute(target, nextElement, "value", value);
                            }
                            else
                            {
                                XMLTools.AddAttribute(target, nextElement, "value", "");
                            }
                            pconf.Dispose();
                        }
                    }
                }
                config.Dispose();
            }
            return mainWrapper;
        }

        /// <summary>
        /// Converts the stored attribute text to a parameter value and writes it without
        /// committing. The caller commits all values together afterwards.
        /// </summary>
        private static void SetValueOnInterface(ParamConfig config, string value, XPathNodeIterator iter, ModuleConfig modSettings, Guid nextGuid)
        {
            bool changed = false;
            object defaultValue = config.GetDefValue();
            // MeaningToValue translates a meaning string into its value. A null result means the
            // text is not a meaning, so the raw "value" attribute is parsed by the type of the
            // parameter's default value instead.
            object newVal = config.MeaningToValue(value);
            if (config.IsReadOnly())
            {
                return;
            }
            if (newVal == null)
            {
                Type defaultType = defaultValue.GetType();
                object parsed;
                // The type name of the default value chooses the parser. For example, a default of
                // 5 is an Int32, so "value" is read as Int32. Int16 and SByte defaults are also
                // read as Int32, and unsigned 64-bit ones as Int64.
                switch (defaultType.Name)
                {
                    case "Int32":
                    case "Int16":
                    case "SByte":
                        parsed = XMLTools.GetRequiredInt32Attribute(iter.Current, "value");
                        break;
                    case "Int64":
                    case "UInt64":
                        parsed = XMLTools.GetRequiredInt64Attribute(iter.Current, "value");
                        break;
                    case "UInt32":
                        parsed = XMLTools.GetRequiredUInt32Attribute(iter.Current, "value");
                        break;
                    case "Double":
                        parsed = XMLTools.GetRequiredDoubleAttribute(iter.Current, "value");
                        break;
                    case "String":
                    case "Boolean":
                        parsed = XMLTools.GetRequiredStringAttribute(iter.Current, "value");
                        break;
                    // A default type not listed above throws, which aborts ApplyParameterSettings
                    // before its commit.
                    default:
                        newVal = XMLTools.GetRequiredInt32Attribute(iter.Current, "value");
                        throw new Exception("Can not find the type of underlying value: " + defaultType.Name);
                }
                // This path returns without calling VerifyValueSet.
                changed = config.SetValue(parsed, false);
                return;
            }
            Type type = newVal.GetType();
            // A boolean meaning is written as the integer 1 or 0, not as a bool.
            if (type.Name == "Boolean")
            {
                changed = ((!(bool)newVal) ? config.SetValue(0, false) : config.SetValue(1, false));
            }
            else
            {
                changed = config.SetValue(newVal, false);
            }
            // If SetValue reports failure, an exception carrying the parameter name propagates out
            // of ApplyParameterSettings before CommitChanges runs.
            VerifyValueSet(changed, "ParamConfig.SetValue() failed for: " + config.GetName());
        }

        /// <summary>
        /// Turns a false status from SetValue into an exception with the given message.
        /// </summary>
        private static void VerifyValueSet(bool status, string message)
        {
            if (!status)
            {
                throw new Exception(message);
            }
        }
    }
}
