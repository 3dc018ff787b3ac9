using System;
using System.Xml;
using System.Xml.XPath;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace UltraGauge
{
	public class XMLTools
	{
		#region XPath Getter Functions
		
		/// <summary>
		/// This utility function locates the node with the specified node name within the parent node specified.
		/// An exception is thrown if node not found
		/// </summary>
		/// <param name="node">The parent node</param>
		/// <param name="nodeName">The name of the node to locate</param>
		/// <returns>The XPathNavigator of the node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XPathNavigator GetRequiredSingleNode(XPathNavigator node, string nodeName)
		{
			// The @ in @nodeName only escapes the identifier and changes nothing here. The same
			// holds for every @name argument in this class.
			XPathNavigator singleNode = node.SelectSingleNode(@nodeName);
			if (singleNode == null)
			{
				// nodeName is passed through as an XPath expression, not matched as a plain name,
				// so paths such as "a/b" or predicates also work. Only the first match in document
				// order is returned.
				throw new Exception("required node, '" +
					nodeName + "', with a parent node, '" +
					node.Name + "' not found");
			}
			return singleNode;
		}

		/// <summary>
		/// This utility function locates the node with the specified node name within the parent node specified.
		/// </summary>
		/// <param name="node">The parent node</param>
		/// <param name="nodeName">The name of the node to locate</param>
		/// <returns>The XPathNavigator of the node.  Null if not found.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XPathNavigator GetSingleNode(XPathNavigator node, string nodeName)
		{
			// Unlike GetRequiredSingleNode, a missing node gives null here rather than an
			// exception, so callers must check for null.
			return node.SelectSingleNode(@nodeName);
		}

		/// <summary>
		/// This helper function returns a value assigned to a node in an XML file.  
		/// For example, if in an XML file you have the following entry:
		/// 
		/// <boolValue>true</boolValue>
		/// 
		/// then GetBoolValue(node, "boolValue", null).Value == true;
		/// </summary>
		/// <param name="node">The parent node containing the child node to parse the boolean value out of.</param>
		/// <param name="nodeName">The name of the node to parse the boolen value in</param>
		/// <param name="defaultValue">The default value to return if the node was not found</param>
		/// <returns>The boolean value from the child node with the parent "node" named nodeName</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool? GetBoolValue(XPathNavigator node, string nodeName, bool? defaultValue)
		{
			// An absent node gives defaultValue, but a node that is present and unparseable always
			// throws. A bad value is never replaced by the default.
			XPathNavigator noderesult = node.SelectSingleNode(@nodeName);
			if (noderesult == null)
			{
				return defaultValue;
			}

			bool returnValue;
			// bool.TryParse accepts only "true" or "false" in any letter case, with surrounding
			// whitespace allowed. "1", "0", "yes" and an empty element all fail and throw.
			if (!bool.TryParse(@noderesult.Value, out returnValue))
			{
				throw new System.Exception("invalid boolean value '" +
					nodeName + "' with a value of '" +
					noderesult.Value + "'");
			}

			return returnValue;
		}

		/// <summary>
		/// This helper function returns a value assigned to a node in an XML file.  An exception is thrown
		/// if node is not found.  For example, if in an XML file you have the following entry:
		/// 
		/// <boolValue>true</boolValue>
		/// 
		/// then GetRequiredBoolValue(node, "boolValue") == true;
		/// </summary>
		/// <param name="node">The parent node containing the child node to parse the boolean value out of.</param>
		/// <param name="nodeName">The name of the node to parse the boolen value in</param>
		/// <returns>The boolean value from the child node with the parent "node" named nodeName</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool GetRequiredBoolValue(
			XPathNavigator node,
			string nodeName)
		{
			// Passing null as the default makes a null result mean "node absent". A present but
			// invalid value has already thrown inside GetBoolValue with its own message.
			bool? retVal = GetBoolValue(node, @nodeName, null);

			if (retVal == null)
			{
				throw new Exception("required boolean, '" +
					nodeName + "', with a parent node, '" +
					node.Name + "' not found");
			}

			return retVal.Value;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		/// <int32value attr="true">100</int32value>
		/// 
		/// then GetBoolAttribute(node, "attr", false).Value == true;
		/// </summary>
		/// <param name="node">The node with the attribute</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <param name="defaultValue">The value to return if the node is not found</param>
		/// <returns>The boolean value from the named attribute of the node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool? GetBoolAttribute(
			XPathNavigator node,
			string attributeName,
			bool? defaultValue)
		{
			// Prefixing "@" turns the name into an XPath attribute step on node itself. It does
			// not search child elements, so the attribute must sit on this exact node.
			XPathNavigator noderesult = node.SelectSingleNode("@" + attributeName);
			if (noderesult == null)
			{
				return defaultValue;
			}

			bool returnValue;
			if (!bool.TryParse(noderesult.Value, out returnValue))
			{
				throw new System.Exception("invalid boolean value for, '" +
					attributeName + "' with a parent node, '" +
					node.Name + "' with a value of '" +
					noderesult.Value + "'");
			}

			return returnValue;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  An exception is thrown if
		/// the attribute is not found. For example,
		/// if in an XML file you have the following entry:
		/// 
		/// <int32value attr="true">100</int32value>
		/// 
		/// then GetRequiredBoolAttribute(node, "attr") == true;
		/// </summary>
		/// <param name="node">The node with the attribute to parse</param>
		/// <param name="attributeName">The name of the attribute to parse out</param>
		/// <returns>The boolean value contained in the named attribute of the node.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool GetRequiredBoolAttribute(
			XPathNavigator node,
			string attributeName)
		{
			// A null default means null can only come from a missing attribute. Parse failures
			// surface as the "invalid boolean value" exception from GetBoolAttribute.
			bool? retVal = GetBoolAttribute(node, @attributeName, null);

			if (retVal == null)
			{
				throw new Exception("required boolean attribute, '" +
					attributeName + "', with a parent node, '" +
					node.Name + "' not found");
			}
			return retVal.Value;
		}

		/// <summary>
		/// This helper function returns an Int32 value assigned to a node in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		/// <int32Value>100</int32Value>
		/// 
		/// then GetInt32Value(node, "int32Value", null).Value == 100;
		/// </summary>
		/// <param name="node">The parent node</param>
		/// <param name="nodeName">The name of the child node</param>
		/// <param name="defaultValue">The value to return if the node is not found</param>
		/// <returns>The int value contained in the a child node of the specified parent node named nodeName</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Int32? GetInt32Value(XPathNavigator node, string nodeName, Int32? defaultValue)
		{
			// Value of an element is the concatenated text of all its descendants. A child element
			// nested inside the node therefore becomes part of the text that is parsed.
			XPathNavigator noderesult = node.SelectSingleNode(@nodeName);
			if (noderesult == null)
			{
				return defaultValue;
			}

			Int32 returnValue;
			// Int32.TryParse uses the current culture, and only a sign and surrounding whitespace
			// are allowed. "1,000", "1.0", hex and values outside Int32 range such as "2147483648"
			// all fail and throw.
			if (!Int32.TryParse(@noderesult.Value, out returnValue))
			{
				throw new System.Exception("invalid Int32 value for, '" +
					nodeName + "' with a value of '" +
					noderesult.Value + "'");
			}

			return returnValue;
		}

		/// <summary>
		/// This helper function returns an Int32 value assigned to a node in an XML file.  An exception is thrown
		/// if the node is not found.  For example,
		/// if in an XML file you have the following entry:
		/// 
		/// <int32Value>100</int32Value>
		/// 
		/// then GetRequiredInt32Value(node, "int32Value") == 100;
		/// </summary>
		/// <param name="node">The parent node</param>
		/// <param name="nodeName">The name of the child node</param>
		/// <returns>The Int32 value specified</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Int32 GetRequiredInt32Value(
			XPathNavigator node,
			string nodeName)
		{
			// Missing node becomes the "required int" error here. A malformed value throws
			// earlier, inside GetInt32Value.
			Int32? retVal = GetInt32Value(node, @nodeName, null);

			if (retVal == null)
			{
				throw new Exception("required int, '" +
					nodeName + "', with a parent node, '" +
					node.Name + "' not found");
			}

			return retVal.Value;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		/// <int32Value attr="100">Test Value</int32Value>
		/// 
		/// then GetInt32Attribute(node, "attr", 0).Value == 100;
		/// </summary>
		/// <param name="node">The node with the attribute</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <param name="defaultValue">The value to return if the node is not found</param>
		/// <returns>The int value contained in the specified attribute of the node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Int32? GetInt32Attribute(
			XPathNavigator node,
			string attributeName,
			Int32? defaultValue)
		{
			XPathNavigator noderesult = node.SelectSingleNode("@" + attributeName);
			if (noderesult == null)
			{
				return defaultValue;
			}

			Int32 returnValue;
			if (!Int32.TryParse(noderesult.Value, out returnValue))
			{
				throw new System.Exception("invalid Int32 value for, '" +
					attributeName + "' with a parent node, '" +
					node.Name + "' with a value of '" +
					noderesult.Value + "'");
			}

			return returnValue;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		/// <int64Value attr="100">Test Value</int64Value>
		/// 
		/// then GetInt64Attribute(node, "attr", 0).Value == 100;
		/// </summary>
		/// <param name="node">The node with the attribute</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <param name="defaultValue">The value to return if the node is not found</param>
		/// <returns>The long value contained in the specified attribute of the node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Int64? GetInt64Attribute(
			XPathNavigator node,
			string attributeName,
			Int64? defaultValue)
		{
			XPathNavigator noderesult = node.SelectSingleNode("@" + attributeName);
			if (noderesult == null)
			{
				return defaultValue;
			}

			Int64 returnValue;
			// Range is Int64, so "9223372036854775808" overflows, TryParse returns false, and the
			// call throws instead of wrapping.
			if (!Int64.TryParse(noderesult.Value, out returnValue))
			{
				throw new System.Exception("invalid Int64 value for, '" +
					attributeName + "' with a parent node, '" +
					node.Name + "' with a value of '" +
					noderesult.Value + "'");
			}

			return returnValue;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		/// <int32Value attr="100">Test Value</int32Value>
		/// 
		/// then GetRequiredInt32Attribute(node, "attr") == 100;
		/// </summary>
		/// <param name="node">The node with the attribute</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <returns>The int value contained in the specfied attribute of the node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Int32 GetRequiredInt32Attribute(
			XPathNavigator node,
			string attributeName)
		{
			Int32? retVal = GetInt32Attribute(node, @attributeName, null);

			if (retVal == null)
			{
				throw new Exception("required int, '" +
					attributeName + "', with a parent node, '" +
					node.Name + "' not found");
			}

			return retVal.Value;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		/// <int64Value attr="100">Text Value</int64Value>
		/// 
		/// then GetRequiredInt64Attribute(node, "attr") == 100;
		/// </summary>
		/// <param name="node">The node with the attribute</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <returns>The long value stored in the attribute of the node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Int64 GetRequiredInt64Attribute(
			XPathNavigator node,
			string attributeName)
		{
			Int64? retVal = GetInt64Attribute(node, @attributeName, null);

			if (retVal == null)
			{
				throw new Exception("required int, '" +
					attributeName + "', with a parent node, '" +
					node.Name + "' not found");
			}

			return retVal.Value;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		///		<int32Value attr="100">Test Value</int32Value>
		/// 
		/// then GetUInt32Attribute(node, "attr", 0).Value == 100;
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static UInt32? GetUInt32Attribute(
			XPathNavigator node,
			string attributeName,
			UInt32? defaultValue)
		{
			XPathNavigator noderesult = node.SelectSingleNode("@" + attributeName);
			if (noderesult == null)
			{
				return defaultValue;
			}

			UInt32 returnValue;
			// UInt32 parsing rejects any negative text such as "-1" and anything above 4294967295.
			// Both cases throw rather than clamp.
			if (!UInt32.TryParse(noderesult.Value, out returnValue))
			{
				throw new System.Exception("invalid unsigned integer value for, '" +
					attributeName + "' with a parent node, '" +
					node.Name + "' with a value of '" +
					noderesult.Value + "'");
			}

			return returnValue;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		///		<int32Value attr="100">Test Value</int32Value>
		/// 
		/// then GetRequiredUInt32Attribute(node, "attr") == 100;
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static UInt32 GetRequiredUInt32Attribute(
			XPathNavigator node,
			string attributeName)
		{
			UInt32? retVal = GetUInt32Attribute(node, @attributeName, null);

			if (retVal == null)
			{
				throw new Exception("required unsigned integer, '" +
					attributeName + "', with a parent node, '" +
					node.Name + "' not found");
			}

			return retVal.Value;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		///		<valueNode attr="100">Test Value</valueNode>
		/// 
		/// then GetFloatAttribute(node, "attr", 0)).Value == 100.0f;
		/// </summary>
		/// <param name="node">The parent node with the attribute</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <param name="defaultValue">The value to return if the node is not found</param>
		/// <returns>The float value stored in the named attribute of the parent node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float? GetFloatAttribute(
			XPathNavigator node,
			string attributeName,
			float? defaultValue)
		{
			XPathNavigator noderesult = node.SelectSingleNode("@" + attributeName);
			if (noderesult == null)
			{
				return defaultValue;
			}

			float returnValue;
			// The invariant culture is tried first, so "1.5" parses as one and a half on every
			// machine. A value AddAttribute wrote under a decimal comma, such as "1,5", fails there
			// and is read with the current culture. Very large values such as "1e39" do not throw,
			// because parsing does not reject them for being out of range.
			if (!float.TryParse(noderesult.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out returnValue)
				&& !float.TryParse(noderesult.Value, out returnValue))
			{
				throw new System.Exception("invalid float value for, '" +
					attributeName + "' with a parent node, '" +
					node.Name + "' with a value of '" +
					noderesult.Value + "'");
			}

			return returnValue;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		///		<valueNode attr="100">Test Value</valueNode>
		/// 
		/// then GetRequiredFloatAttribute(node, "attr") == 100.0f;
		/// </summary>
		/// <param name="node">The node with the attribute</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <returns>The float value contained in the specified attribute of the node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float GetRequiredFloatAttribute(
			XPathNavigator node,
			string attributeName)
		{
			float? retVal = GetFloatAttribute(node, @attributeName, null);

			if (retVal == null)
			{
				throw new Exception("required float, '" +
					attributeName + "', with a parent node, '" +
					node.Name + "' not found");
			}

			return retVal.Value;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		///		<valueNode attr="100">Test Value</valueNode>
		/// 
		/// then GetDoubleAttribute(node, "attr", 0.0)).Value == 100.0;
		/// </summary>
		/// <param name="node">The node containing the attribute to parse</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <param name="defaultValue">The value to return if the node is not found</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static double? GetDoubleAttribute(
			XPathNavigator node,
			string attributeName,
			double? defaultValue)
		{
			XPathNavigator noderesult = node.SelectSingleNode("@" + attributeName);
			if (noderesult == null)
			{
				return defaultValue;
			}

			double returnValue;
			// Same cultures as GetFloatAttribute, so a dot-decimal file parses the same on every
			// machine.
			if (!double.TryParse(noderesult.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out returnValue)
				&& !double.TryParse(noderesult.Value, out returnValue))
			{
				throw new System.Exception("invalid double value for, '" +
					attributeName + "' with a parent node, '" +
					node.Name + "' with a value of '" +
					noderesult.Value + "'");
			}

			return returnValue;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		///		<valueNode attr="100">Test Value</valueNode>
		/// 
		/// then GetRequiredDoubleAttribute(node, "attr") == 100.0;
		/// </summary>
		/// <param name="node">The node with the attribute</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <returns>The double value contained in the specified attribute of the node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static double GetRequiredDoubleAttribute(
			XPathNavigator node,
			string attributeName)
		{
			double? retVal = GetDoubleAttribute(node, @attributeName, null);

			if (retVal == null)
			{
				throw new Exception("required double, '" +
					attributeName + "', with a parent node, '" +
					node.Name + "' not found");
			}

			return retVal.Value;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		///		<valueNode attr="2">Test Value</valueNode>
		/// 
		/// then GetEnumAttribute(node, "attr", typeof(StringAlignment), null) == Enum for StringAlignment.Far;
		/// </summary>
		/// <param name="node">The node containing the attribute</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <param name="enumType">The type of the enumeration to parse</param>
		/// <param name="defaultValue">The value to return if the node is not found or a value is not present in the attribute of the node</param>
		/// <returns>The Enum value contained in the specified attribute of the node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static System.Enum GetEnumAttribute(
			XPathNavigator node,
			string attributeName,
			Type enumType,
			System.Enum defaultValue)
		{
			XPathNavigator noderesult = node.SelectSingleNode(@"@" + attributeName);
			if (noderesult == null)
			{
				return defaultValue;
			}

			System.Enum returnValue = null;
			try
			{
				// ignoreCase is true, so "far" and "FAR" both match a member named Far. Enum.Parse
				// also accepts numeric text, so "2" maps to the member with value 2. A number with
				// no defined member, such as "99", is still accepted and returned as an undefined
				// enum value. Comma-separated names are combined.
				returnValue = (System.Enum)System.Enum.Parse(enumType, noderesult.Value, true);
			}
			catch (Exception)
			{
				throw new System.Exception("invalid " + enumType.ToString() + " value for, '" +
					attributeName + "' with a parent node, '" +
					node.Name + "' with a value of '" +
					noderesult.Value + "'");
			}

			return returnValue;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		///		<valueNode attr="2">Test Value</valueNode>
		/// 
		/// then GetRequiredEnumAttribute(node, "attr", typeof(StringAlignment)) == Enum for StringAlignment.Far;
		/// </summary>
		/// <param name="node">The node with the attribute</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <param name="enumType">The type of the enumeration to parse</param>
		/// <returns>The Enum value contained in the specified attribute of the node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static System.Enum GetRequiredEnumAttribute(
			XPathNavigator node,
			string attributeName,
			Type enumType)
		{
			// A null default lets a null result stand only for a missing attribute. Invalid text
			// has already thrown from GetEnumAttribute.
			Enum retVal = GetEnumAttribute(node, @attributeName, enumType, null);

			if (retVal == null)
			{
				throw new Exception("required Enum, '" + 
					attributeName + "', with a parent node, '" +
					node.Name + "' not found");
			}

			return retVal;
		}

		/// <summary>
		/// This helper function returns a value assigned to the text body of a node in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		///		<valueNode>Test Value</valueNode>
		/// 
		/// then GetStringValue(node, "valueNode", null)) == "Test Value";
		/// </summary>
		/// <param name="node">The parent node</param>
		/// <param name="nodeName">The child node name to retrieve the string from</param>
		/// <param name="defaultValue">The value to return if the node is not found</param>
		/// <returns>The string value of the specified node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetStringValue(XPathNavigator node, string nodeName, string defaultValue)
		{
			XPathNavigator noderesult = node.SelectSingleNode(@nodeName);
			if (noderesult == null)
			{
				return defaultValue;
			}

			// An element that is present but empty returns "" rather than defaultValue. Only a
			// missing node falls back to the default.
			return noderesult.Value;
		}

		/// <summary>
		/// This helper function returns a value assigned to the text body of a node in an XML file.  An exception is thrown
		/// if the specified node is not found.  For example,
		/// if in an XML file you have the following entry:
		/// 
		///		<valueNode>Test Value</valueNode>
		/// 
		/// then GetRequiredStringValue(node, "valueNode") == "Test Value";
		/// </summary>
		/// <param name="node">The parent node</param>
		/// <param name="nodeName">The name of the child node that contains the string value to retrieve</param>
		/// <returns>The string value from the specified node of the parent node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetRequiredStringValue(
			XPathNavigator node,
			string nodeName)
		{
			// Because an empty element yields "" and not null, <valueNode/> passes this check.
			// Only a missing node throws.
			string retVal = GetStringValue(node, @nodeName, null);

			if (retVal == null)
			{
				throw new Exception("required string, '" +
					nodeName + "', with a parent node, '" +
					node.Name + "' not found");
			}

			return retVal;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  For example,
		/// if in an XML file you have the following entry:
		/// 
		///		<valueNode attr="Value">Test Value</valueNode>
		/// 
		/// then GetStringAttribute(node, "attr", null) == "Value";
		/// </summary>
		/// <param name="node">The node with the attribute</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <param name="defaultValue">The value to return if the node is not found</param>
		/// <returns>The value contained in the attribute of the node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetStringAttribute(
			XPathNavigator node,
			string attributeName,
			string defaultValue)
		{
			XPathNavigator noderesult = node.SelectSingleNode("@" + attributeName);
			if (noderesult == null)
			{
				return defaultValue;
			}

			// An attribute written as attr="" returns "" and never defaultValue.
			return noderesult.Value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetAttribute(
			XPathNavigator node,
			string attributeName,
			string defaultValue)
		{
			XPathNavigator noderesult = node.SelectSingleNode("@" + attributeName);
			if (noderesult == null)
			{
				return defaultValue;
			}

			// TypedValue is returned as object. For an attribute without schema type information
			// this is its string value, so callers should not assume a numeric or boolean type.
			// The string default and the typed result share this object return type.
			return noderesult.TypedValue;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  An exception 
		/// is thrown if the specified attribute is not found.  For example,
		/// if in an XML file you have the following entry:
		/// 
		///		<valueNode attr="Value">Test Value</valueNode>
		/// 
		/// then GetRequiredStringAttribute(node, "attr") == "Value";
		/// </summary>
		/// <param name="node">The node with the attribute</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <returns>The value contained in the attribute of the node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetRequiredStringAttribute(
			XPathNavigator node,
			string attributeName)
		{
			string retVal = GetStringAttribute(node, @attributeName, null);

			if (retVal == null)
			{
				throw new Exception("required string attribute, '" +
					attributeName + "', with a parent node, '" +
					node.Name + "' not found");
			}

			return retVal;
		}

		/// <summary>
		/// This helper function returns a value assigned to an attribute in an XML file.  An exception 
		/// is thrown if the specified attribute is not found.  For example,
		/// if in an XML file you have the following entry:
		/// 
		///		<valueNode attr="Value">Test Value</valueNode>
		/// 
		/// then GetRequiredAttribute(node, "attr") == "Value";
		/// </summary>
		/// <param name="node">The node with the attribute</param>
		/// <param name="attributeName">The name of the attribute</param>
		/// <returns>The value contained in the attribute of the node</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetRequiredAttribute(
			XPathNavigator node,
			string attributeName)
		{
			// Null here means the attribute is missing, because GetAttribute only yields null when
			// no attribute matched and the default passed in is null.
			object retVal = GetAttribute(node, @attributeName, null);

			if (retVal == null)
			{
				throw new Exception("required attribute, '" +
					attributeName + "', with a parent node, '" +
					node.Name + "' not found");
			}

			return retVal;
		}

		#endregion XPath Getter Functions

		#region XmlDocument Functions

		/// <summary>
		/// Only direct children are searched, in document order, and the first match wins. Name
		/// includes any namespace prefix and is compared case-sensitively and ordinally, so
		/// "p:gauge" does not match "gauge". Returns null when nothing matches, including when
		/// there are no children.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XmlNode GetFirstChildXmlNode(XmlNode parentNode, string childNodeName)
		{
			foreach (XmlNode childNode in parentNode.ChildNodes)
			{
				if (childNode.Name.Equals(@childNodeName))
				{
					return childNode;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the zero-based position in the collection, or -1 when absent. For attributes
		/// a="1" b="2", "b" gives 1 and "c" gives -1. The comparison is case-sensitive and includes
		/// any prefix.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetAttributeIndex(XmlAttributeCollection attributeCollection, string attributeName)
		{
			int index = 0;
			foreach (XmlAttribute attr in attributeCollection)
			{
				if (attr.Name.Equals(attributeName))
				{
					return index;
				}
				// index must advance only after a failed match, so that the returned value equals
				// the position of the match.
				index++;
			}

			return -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XmlElement AddSubNode(XmlDocument xmlDoc, XmlNode parent, string nodeName)
		{
			// The element must be created by the document that owns parent. AppendChild throws
			// ArgumentException for a node from another document. The new element is always added
			// as the last child.
			XmlElement subnode = xmlDoc.CreateElement(nodeName);
			parent.AppendChild(subnode);
			return subnode;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XmlText AddNodeText(XmlDocument xmlDoc, XmlNode parent, string nodeText)
		{
			// Text is escaped when the document is saved, so characters such as '<' and '&' are
			// stored safely. Repeated calls append separate text nodes that read back as one
			// concatenated Value.
			XmlText textNode = xmlDoc.CreateTextNode(nodeText);
			parent.AppendChild(textNode);
			return textNode;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XmlText AddNodeText(XmlDocument xmlDoc, XmlNode parent, object objValue)
		{
			// ToString() follows the current culture for numbers, so 1.5 may be written as "1,5".
			// The ToString call throws if objValue is null.
			return AddNodeText(xmlDoc, parent, objValue.ToString());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XmlAttribute AddAttribute(XmlDocument xmlDoc, XmlNode parent, string name, string value)
		{
			// Attributes is null for nodes that are not elements, so parent must be an element. If
			// an attribute with the same name already exists, Append removes it and appends the
			// new one, so the last value set wins.
			XmlAttribute attr = xmlDoc.CreateAttribute(name);
			attr.Value = value;
			parent.Attributes.Append(attr);
			return attr;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XmlAttribute AddAttribute(XmlDocument xmlDoc, XmlNode parent, string name, object objValue)
		{
			// A string argument binds to the string overload at compile time. Only other types
			// reach here, and they are converted with the culture-dependent ToString(), which
			// throws on null.
			return AddAttribute(xmlDoc, parent, name, objValue.ToString());
		}

		#endregion XmlDocument functions
	}
}
