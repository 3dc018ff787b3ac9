/*
 * Holds one mapping from a gauge input to a data column in the data file at dataFileIndex, plus
 * the fromFastestLapSamePos flag. No member validates anything: null strings and any index,
 * whether negative or past the end, are stored as given. All four values can be changed later
 * through the properties.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.XPath;

namespace UltraGauge
{
    public class InputMapping
    {
        private string gaugeInput;
        private int dataFileIndex;
        private string dataColumn;
        private bool fromFastestLapSamePos;

        /// <summary>
        /// Without arguments the index starts at -1, both strings stay null and the flag is false.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public InputMapping()
        {
            dataFileIndex = -1;
        }
        /// <summary>
        /// Copies all four values through the full constructor, so the copy can then be changed
        /// without touching other; a null other throws NullReferenceException.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public InputMapping(InputMapping other) : this(other.gaugeInput, other.dataFileIndex, other.dataColumn, other.fromFastestLapSamePos) { }
        [MethodImpl (MethodImplOptions.NoInlining)] public InputMapping(string gaugeInput, int dataFileIndex, string dataColumn, bool fromFastestLapSamePos)
        {
            this.dataFileIndex = -1;
            this.gaugeInput = gaugeInput;
            this.dataFileIndex = dataFileIndex;
            this.dataColumn = dataColumn;
            this.fromFastestLapSamePos = fromFastestLapSamePos;
        }
        public string GaugeInput
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get { return gaugeInput; }
            [MethodImpl (MethodImplOptions.NoInlining)] set { gaugeInput = value; }
        }
        public int DataFileIndex
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get { return dataFileIndex; }
            [MethodImpl (MethodImplOptions.NoInlining)] set { dataFileIndex = value; }
        }
        public string DataColumn
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get { return dataColumn; }
            [MethodImpl (MethodImplOptions.NoInlining)] set { dataColumn = value; }
        }
        public bool FromFastestLapSamePos
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get { return fromFastestLapSamePos; }
            [MethodImpl (MethodImplOptions.NoInlining)] set { fromFastestLapSamePos = value; }
        }
    }
}
