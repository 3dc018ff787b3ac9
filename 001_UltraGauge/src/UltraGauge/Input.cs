using System;
using System.Collections.Generic;

namespace UltraGauge
{
    /// <summary>
    /// A named input of a gauge or component: the data type it wants and, once configured, the
    /// data file (index into the project's loggers) and column it reads.
    /// </summary>
    public class Input : ICloneable
    {
        private string name;
        private DataProfileManager.DataType type;
        private bool fromFastestLapSamePos;
        private int dataFileIndex = -1;
        private int dataColumnIndex = -1;
        private string dataColumnName;

        public Input()
        {
        }

        public Input(string name)
        {
            this.name = name;
        }

        public Input(string name, DataProfileManager.DataType type, bool fromFastestLapSamePos)
        {
            this.name = name;
            this.type = type;
            this.fromFastestLapSamePos = fromFastestLapSamePos;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public DataProfileManager.DataType Type { get { return type; } }

        /// <summary>
        /// Read the value from the fastest lap at the same point of the lap instead of the current row.
        /// </summary>
        public bool FromFastestLapSamePos { get { return fromFastestLapSamePos; } }

        public int DataFileIndex { get { return dataFileIndex; } }
        public int DataColumnIndex { get { return dataColumnIndex; } }
        public string DataColumnName { get { return dataColumnName; } }

        /// <summary>
        /// Takes the gauge-level mapping of this input (file, column, fastest-lap flag). A new input
        /// has no mapping in the project yet (null) and stays unbound.
        /// </summary>
        public void Configure(InputMapping inputMapping)
        {
            if (inputMapping == null)
                return;
            dataFileIndex = inputMapping.DataFileIndex;
            dataColumnName = inputMapping.DataColumn;
            fromFastestLapSamePos = inputMapping.FromFastestLapSamePos;
        }

        /// <summary>
        /// A component's input takes the gauge input of the same name and finds its column in that
        /// input's logger.
        /// </summary>
        public void Configure(IList<Input> gaugeInputs, IList<DataProfile> loggers)
        {
            dataColumnIndex = -1;
            foreach (Input gaugeInput in gaugeInputs)
            {
                if (gaugeInput.Name != name)
                    continue;
                type = gaugeInput.type;
                dataFileIndex = gaugeInput.dataFileIndex;
                dataColumnName = gaugeInput.dataColumnName;
                fromFastestLapSamePos = gaugeInput.fromFastestLapSamePos;
                DataProfile logger = GetLogger(loggers);
                if (logger != null && dataColumnName != null)
                    dataColumnIndex = logger.GetColumnIndex(dataColumnName);
                break;
            }
        }

        /// <summary>
        /// The logger this input reads, or null when it is unbound.
        /// </summary>
        public DataProfile GetLogger(IList<DataProfile> loggers)
        {
            if (loggers == null || dataFileIndex < 0 || dataFileIndex >= loggers.Count)
                return null;
            return loggers[dataFileIndex];
        }

        /// <summary>
        /// The input's value at the logger's current time; NaN when unbound.
        /// </summary>
        public double GetCurrentValue(IList<DataProfile> loggers)
        {
            DataProfile logger = GetLogger(loggers);
            if (logger == null || dataColumnIndex < 0)
                return double.NaN;
            if (fromFastestLapSamePos)
            {
                int row = logger.GetFastestLapRowAtCurrentPosition();
                return row < 0 ? double.NaN : logger.GetDataValueAtRowIndex(row, dataColumnIndex);
            }
            return logger.GetCurrentDataValue(dataColumnIndex);
        }

        public object Clone()
        {
            Input result = (Input)MemberwiseClone();
            if (type != null)
                result.type = new DataProfileManager.DataType(type.Category, type.Name, type.IsReadOnly);
            return result;
        }
    }
}
