using System;
using System.Xml.XPath;
using DirectShowLib;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using App.Filters;

namespace UltraGauge
{
    /// <summary>
    /// Wraps a DirectShow filter with its name and, for AlmeVo filters, the XML node holding
    /// its parameter settings.
    /// </summary>
    public class FilterDescription
    {
        public string name;
        public string guid;
        public string filename;
        private IBaseFilter filter;
        private XPathNavigator filterNode;
        private bool isAlmeVoFilter;

        public string FilterName
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get { return name; }
            [MethodImpl (MethodImplOptions.NoInlining)] set { name = value; }
        }

        /// <summary>
        /// This overload leaves guid, filename and the XML node null, so ConfigureFilter on a
        /// AlmeVo filter built this way has no settings node to apply.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public FilterDescription(
            string name, string guid,
            string filename,
            IBaseFilter filter, bool IsAlmeVo)
        {
            this.name = name;
            this.filter = filter;
            this.IsAlmeVoFilter = IsAlmeVo;
            this.filterNode = null;
        }

        [MethodImpl (MethodImplOptions.NoInlining)] public FilterDescription(
            string name, string guid,
            string filename,
            IBaseFilter filter, bool IsAlmeVo,
            XPathNavigator filterNode)
        {
            this.name = name;
            this.guid = guid;
            this.filename = filename;
            this.filter = filter;
            this.IsAlmeVoFilter = IsAlmeVo;
            this.filterNode = filterNode;
        }
        [MethodImpl (MethodImplOptions.NoInlining)] public IBaseFilter GetFilter()
        {
            return filter;
        }
        /// <summary>
        /// Parameter settings are applied only for AlmeVo filters; any other filter is left as
        /// it is.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public void ConfigureFilter()
        {
            if (isAlmeVoFilter)
				FilterXmlHelper.ApplyParameterSettings(filterNode, filter);
        }
        [MethodImpl (MethodImplOptions.NoInlining)] public void ConfigureFilterAsBase()
        {
            // The class ID read here is not used by the rest of the method.
            Guid classID = Guid.Empty;
            filter.GetClassID(out classID);
            if (isAlmeVoFilter)
				FilterXmlHelper.EnableFilterParameter(filter);
        }

        /// <summary>
        /// Same configuration as ConfigureFilter, then hands back the filter so the call can be
        /// used inline.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public IBaseFilter GetAndConfigureFilter()
        {
            if (isAlmeVoFilter)
				FilterXmlHelper.ApplyParameterSettings(filterNode, filter);
            return filter;
        }

        public bool IsAlmeVoFilter
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get { return isAlmeVoFilter; }
            [MethodImpl (MethodImplOptions.NoInlining)] set { isAlmeVoFilter = value; }
        }
        public IBaseFilter Filter
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get { return filter; }
            [MethodImpl (MethodImplOptions.NoInlining)] set { filter = value; }
        }
        public XPathNavigator XMLNode
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get { return filterNode; }
            [MethodImpl (MethodImplOptions.NoInlining)] set { filterNode = value; }
        }
    }

}
