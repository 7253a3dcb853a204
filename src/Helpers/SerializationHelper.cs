/*
 * Converts between XML and objects with XmlSerializer, reads single values from JSON, checks
 * whether text parses as JSON, and pulls setting values out of a userSettings XML layout. XML
 * conversions and the JSON check log errors through LogManager.SendError and return a default or
 * partial result instead of throwing. JsonToObject and the settings lookups do not catch, so their
 * errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Updater.Helpers
{
	public static class SerializationHelper
	{
		public static T XmlToObject<T>(string xml)
		{
			StringReader stringReader = null;
			XmlTextReader reader = null;

			T objectOut = default(T);
			try
			{
				stringReader = new StringReader(xml);
				XmlSerializer serializer = new XmlSerializer(typeof(T));
				// A null XmlResolver keeps the reader from fetching external resources the
				// document refers to.
				reader = new XmlTextReader(stringReader) { XmlResolver = null };
				objectOut = (T) serializer.Deserialize(reader);
			}
			catch (Exception exp)
			{
                // On any failure the error is logged and default(T) is returned.
                LogManager.SendError(exp);
			}
			finally
			{
				reader?.Close();
				stringReader?.Close();
			}
			return objectOut;
		}

        public static T XmlToObject<T>(XNode element)
        {
            object result = default(T);
            try
            {
                // A null element skips deserialization and leaves the default result.
                if (element != null) result = new XmlSerializer(typeof(T)).Deserialize(element.CreateReader());
            }
            catch (Exception exception)
            {
                LogManager.SendError(exception);
            }
            return (T) result;
        }

		public static string ObjectToXml(object o)
		{
			var stringWriter = new StringWriter();
			XmlTextWriter writer = null;

			try
			{
				var serializer = new XmlSerializer(o.GetType());

				writer = new XmlTextWriter(stringWriter);
				serializer.Serialize(writer, o);
			}
			catch (Exception exp)
			{
                LogManager.SendError(exp);
			}
			finally
			{
				writer?.Close();
				stringWriter.Close();
			}
			// StringWriter keeps its text after Close. On a serialization error, whatever was
			// written before the failure is returned.
			return stringWriter.ToString();
		}

		public static T JsonToObject<T>(string jsonString, string value)
		{
			var dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);
			object outValue;
		    // Only top-level keys are looked up, and a missing key gives default(T). Json.NET
		    // yields long for integers and JObject for nested objects, so T must match: a value 5
		    // read as int throws InvalidCastException, while long works.
		    return dictionary.TryGetValue(value, out outValue) ? (T) outValue : default(T);
		}

		public static bool IsValidJson(string strInput)
		{
			if (string.IsNullOrEmpty(strInput)) return false;
			strInput = strInput.Trim();
			// A cheap shape check: the text must be wrapped in {} or []. So "42" or "true" return
			// false without being parsed.
			if ((!strInput.StartsWith("{") || !strInput.EndsWith("}")) && (!strInput.StartsWith("[") || !strInput.EndsWith("]"))) return false;
			try
			{
				JToken.Parse(strInput);
				return true;
			}
			catch (JsonReaderException jex)
			{
				LogManager.SendError(jex);
				return false;
			}
			catch (Exception ex)
			{
				LogManager.SendError(ex);
				return false;
			}
		}

        public static Dictionary<string, string> GetValuesFromXml(XElement element, string settingsName, IEnumerable<string> values)
		{
			// Looks under element/userSettings/{settingsName}/setting. The result is null only
			// when userSettings is missing. Each requested name maps to the text of the first
			// setting with that name attribute, or to null when there is none. Duplicate names in
			// values make ToDictionary throw.
			var settings = element.Element("userSettings")?.Elements(settingsName).Elements("setting");
		    return settings != null ? values.ToDictionary(value => value, value => settings.FirstOrDefault(x => x.Attribute("name")?.Value == value)?.Element("value")?.Value) : null;
		}

		public static T GetValuesFromXml<T>(XElement element, string settingsName, string property)
		{
		    var settings = element.Element("userSettings")?.Elements(settingsName).Elements("setting");
		    // Deserializes the first child node of the matching setting's value element as T. A
		    // missing setting or empty value passes null and yields default(T).
		    return settings != null ? XmlToObject<T>(settings.FirstOrDefault(x => x.Attribute("name")?.Value == property)?.Element("value")?.FirstNode) : default(T);
		}
	}
}
