/*
 * Serializes a dictionary to XML as a sequence of DictionaryItem elements, each wrapping a Key
 * element and a Value element, and reads the same shape back. Both directions build one
 * XmlSerializer for the key type and one for the value type, each given the static ExtraTypes as
 * known extra types. ExtraTypes must be set before reading or writing whenever keys or values are
 * derived types. A static helper copies a dictionary and clones each value through ICloneable.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Fox.Collections.Generic
{
	[XmlRoot("Dictionary")]
	[Serializable]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
	{
		/// <summary>
		/// Shared by every instance of the same closed generic type; null means no extra types.
		/// </summary>
		public static Type[] ExtraTypes { get; set; }

		public static Dictionary<TDictKey, TDictValue> CloneDictionaryCloningValues<TDictKey, TDictValue>(Dictionary<TDictKey, TDictValue> original)
			where TDictValue : ICloneable
		{
			// Keeps the original comparer so lookups match; keys are reused as they are, and only
			// values are cloned.
			Dictionary<TDictKey, TDictValue> ret = new Dictionary<TDictKey, TDictValue>(original.Count, original.Comparer);

			foreach(KeyValuePair<TDictKey, TDictValue> entry in original)
			{
				ret.Add(entry.Key, (TDictValue)entry.Value.Clone());
			}

			return ret;
		}

		public XmlSchema GetSchema()
		{
			return (null);
		}

		public void ReadXml(XmlReader reader)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey), ExtraTypes);
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue), ExtraTypes);

			// Read this before Read() moves past the start tag; an empty element such as a
			// self-closing Dictionary has no end tag to consume.
			bool wasEmpty = reader.IsEmptyElement;
			reader.Read();

			if(wasEmpty)
				return;

			while(reader.NodeType != XmlNodeType.EndElement)
			{
				reader.ReadStartElement("DictionaryItem");

				reader.ReadStartElement("Key");
				TKey key = (TKey)keySerializer.Deserialize(reader);
				reader.ReadEndElement();

				reader.ReadStartElement("Value");
				TValue value = (TValue)valueSerializer.Deserialize(reader);
				reader.ReadEndElement();

				// Add throws if the XML repeats a key or the dictionary already holds it.
				this.Add(key, value);

				reader.ReadEndElement();
				// Skips whitespace so the loop test sees the next item or the closing tag.
				reader.MoveToContent();
			}

			reader.ReadEndElement();
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey), ExtraTypes);
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue), ExtraTypes);

			// No wrapper element is written here, because XmlSerializer writes the root element
			// around IXmlSerializable content.
			foreach(TKey key in this.Keys)
			{
				writer.WriteStartElement("DictionaryItem");

				writer.WriteStartElement("Key");
				keySerializer.Serialize(writer, key);
				writer.WriteEndElement();

				writer.WriteStartElement("Value");
				TValue value = this[key];
				valueSerializer.Serialize(writer, value);
				writer.WriteEndElement();

				writer.WriteEndElement();
			}
		}
	}

}
