/*
 * Extends Dictionary with IXmlSerializable so XmlSerializer can store it as an items element
 * holding item entries. Each item has a key element and a value element, around a key and a value
 * serialized on their own. WriteXml and ReadXml must agree on these element names. The enclosing
 * element is written by the caller and consumed by ReadXml.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

/// <summary>
/// Словарь, который поддерживает сериализациию-десериализацию в формат XML
/// </summary>
[XmlRoot("Dictionary")]
public class XmlSerializableDictionary<TKey, TValue>
    : Dictionary<TKey, TValue>, IXmlSerializable
{
    public XmlSchema GetSchema()
    {
        // No schema is supplied for this type.
        return null;
    }

    /// <summary>
    /// Десериализация
    /// </summary>
    /// <param name="reader">XML-файл</param>
    public void ReadXml(XmlReader reader)
    {       
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        // An empty wrapper element means an empty dictionary: it is consumed and nothing is added.
        bool wasEmpty = reader.IsEmptyElement;
        reader.Read();

        if (wasEmpty)
            return;

        reader.MoveToContent();
        // For an empty items element, ReadStartElement consumes the whole element, so no closing
        // items tag is read later.
        bool itemsWasEmpty = reader.IsEmptyElement;
        reader.ReadStartElement("items");
        // Stops at the closing items or wrapper tag, or at the end of input (NodeType None).
        while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != 0)
        {
            reader.ReadStartElement("item");

            reader.ReadStartElement("key");
            TKey key = (TKey)keySerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("value");
            TValue value = (TValue)valueSerializer.Deserialize(reader);
            reader.ReadEndElement();

            // Add throws on a key already present, including one that was in the dictionary before
            // this call.
            this.Add(key, value);

            reader.ReadEndElement();
            reader.MoveToContent();
        }
        if (!itemsWasEmpty)
            reader.ReadEndElement();
        // Consumes the wrapper's end tag so the reader is left after this dictionary.
        reader.ReadEndElement();
    }

    /// <summary>
    /// Сериализация
    /// </summary>
    /// <param name="writer">XML-файл</param>
    public void WriteXml(XmlWriter writer)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        writer.WriteStartElement("items");
        foreach (TKey key in this.Keys)
        {
            writer.WriteStartElement("item");

            writer.WriteStartElement("key");
            keySerializer.Serialize(writer, key);
            writer.WriteEndElement();

            writer.WriteStartElement("value");
            TValue value = this[key];
            valueSerializer.Serialize(writer, value);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }
}
