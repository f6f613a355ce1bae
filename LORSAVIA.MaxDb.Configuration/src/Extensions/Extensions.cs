/*
 * Defines the extension contracts and a configuration collection whose entries can each be of a
 * different element type, named in their type attribute. On reading, each add element's type is
 * resolved, created and filled through ConfigurationElement's non-public DeserializeElement,
 * called by reflection, and clear empties the list read so far. On writing, a clear is put out
 * first, then each element with its type and assembly name and its own attributes, through
 * SerializeElement. Unmerge copies the whole source list and IsModified returns true, so the full
 * list is saved each time.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Xml;

namespace LORSAVIA.Configuration.Extensions
{
	/// <summary>An extension read from configuration.</summary>
	public interface IExtension
	{
	}

	public interface IExtensionProvider
	{
		IEnumerable<IExtension> GetExtensions(ContextInformation evaluationContext);
	}

	/// <summary>
	/// A list of extension elements of any type, each written as &lt;add type="..." /&gt; with the
	/// element's own attributes (the element accepts the type attribute); &lt;clear /&gt; drops the
	/// entries read before it.
	/// </summary>
	public class ExtensionTypeConfigurationCollection : ConfigurationElementCollection
	{
		private const string TypeAttribute = "type";
		/// <summary>
		/// Looked up once for all instances; these non-public framework methods let each element
		/// read and write its own attributes.
		/// </summary>
		private static readonly MethodInfo DeserializeMethod = typeof(ConfigurationElement).GetMethod("DeserializeElement", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly MethodInfo SerializeMethod = typeof(ConfigurationElement).GetMethod("SerializeElement", BindingFlags.Instance | BindingFlags.NonPublic);

		public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;

		protected override string ElementName => "add";

		/// <summary>
		/// Returning false hands every child element to OnDeserializeUnrecognizedElement, where the
		/// type attribute is read.
		/// </summary>
		protected override bool IsElementName(string elementName) => false;

		/// <summary>
		/// The base class cannot create an entry, because only the type attribute says which type
		/// to create.
		/// </summary>
		protected override ConfigurationElement CreateNewElement() => throw new NotSupportedException("An extension needs its type.");

		/// <summary>
		/// Each element serves as its own key.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element) => element;

		public void Add(ConfigurationElement element) => BaseAdd(element);

		public void Clear() => BaseClear();

		protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
		{
			if (elementName == "clear")
			{
				BaseClear();
				reader.Skip();
				return true;
			}
			// Any other element name returns false and is left to the base class as unrecognized.
			if (elementName != ElementName) return false;
			var typeName = reader.GetAttribute(TypeAttribute);
			// Both a missing attribute and a name that Type.GetType cannot resolve end in the
			// error below.
			var type = typeName == null ? null : Type.GetType(typeName);
			if (type == null) throw new ConfigurationErrorsException(string.Format("Unknown extension type {0}", typeName), reader);
			var element = (ConfigurationElement)Activator.CreateInstance(type);
			DeserializeMethod.Invoke(element, new object[] { reader, false });
			BaseAdd(element);
			return true;
		}

		protected override bool SerializeElement(XmlWriter writer, bool serializeCollectionKey)
		{
			// With a null writer, the method only reports whether there is anything to write.
			if (writer == null) return Count > 0;
			// Writing clear first makes the saved list, when read back, replace the entries read
			// before it rather than add to them.
			writer.WriteStartElement("clear");
			writer.WriteEndElement();
			foreach (ConfigurationElement element in this)
			{
				writer.WriteStartElement(ElementName);
				// For example "N.T, Asm": the full type name plus the assembly's simple name,
				// which reading passes to Type.GetType.
				writer.WriteAttributeString(TypeAttribute, element.GetType().FullName + ", " + element.GetType().Assembly.GetName().Name);
				SerializeMethod.Invoke(element, new object[] { writer, false });
				writer.WriteEndElement();
			}
			return true;
		}

		protected override void Unmerge(ConfigurationElement sourceElement, ConfigurationElement parentElement, ConfigurationSaveMode saveMode)
		{
			// the saved list is the whole list, so what the defaults hold is not added twice
			foreach (ConfigurationElement element in (ExtensionTypeConfigurationCollection)sourceElement) BaseAdd(element);
		}

		protected override bool IsModified() => true;

	}
}
