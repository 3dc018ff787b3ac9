using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.XPath;

namespace UltraGauge
{
    /// <summary>
    /// The steps of a non-linear analog scale: each step pins a data value to an angle, and values
    /// between two steps are placed between their angles. Steps are kept in ascending value order.
    /// </summary>
    public class AnalogStepSettings : ICloneable
    {
        /// <summary>
        /// One step of the scale.
        /// </summary>
        public class AnalogStepInfo
        {
            public double stepValue;
            public float stepAngle;

            public AnalogStepInfo(double stepValue, float stepAngle)
            {
                this.stepValue = stepValue;
                this.stepAngle = stepAngle;
            }

            /// <summary>
            /// The text a list shows for the step.
            /// </summary>
            public override string ToString()
            {
                return stepValue + " : " + stepAngle;
            }
        }

        private const string StepsNodeName = "analogSteps";
        private const string StepNodeName = "step";
        private const string ValueAttribute = "value";
        private const string AngleAttribute = "angle";

        private ObservableCollection<AnalogStepInfo> steps = new ObservableCollection<AnalogStepInfo>();

        public AnalogStepSettings()
        {
        }

        /// <summary>
        /// Reads the steps written by Serialize under the component node; a node without them
        /// gives no steps.
        /// </summary>
        public AnalogStepSettings(XPathNavigator componentNode)
        {
            XPathNodeIterator iter = componentNode.Select(StepsNodeName + "/" + StepNodeName);
            while (iter.MoveNext())
            {
                steps.Add(new AnalogStepInfo(
                    XMLTools.GetRequiredDoubleAttribute(iter.Current, ValueAttribute),
                    XMLTools.GetRequiredFloatAttribute(iter.Current, AngleAttribute)));
            }
        }

        public void Serialize(XmlDocument xmlDoc, XmlNode componentNode)
        {
            XmlElement stepsNode = XMLTools.AddSubNode(xmlDoc, componentNode, StepsNodeName);
            foreach (AnalogStepInfo step in steps)
            {
                XmlElement stepNode = XMLTools.AddSubNode(xmlDoc, stepsNode, StepNodeName);
                XMLTools.AddAttribute(xmlDoc, stepNode, ValueAttribute, step.stepValue);
                XMLTools.AddAttribute(xmlDoc, stepNode, AngleAttribute, step.stepAngle);
            }
        }

        /// <summary>
        /// The steps are copied, so the clone shares no step with this instance.
        /// </summary>
        public object Clone()
        {
            AnalogStepSettings retVal = new AnalogStepSettings();
            foreach (AnalogStepInfo step in steps)
            {
                retVal.steps.Add(new AnalogStepInfo(step.stepValue, step.stepAngle));
            }
            return retVal;
        }

        public ObservableCollection<AnalogStepInfo> Steps
        {
            get { return steps; }
        }
    }
}
