// Stands in for IIS's Microsoft.Web.Administration: configuration elements backed by the XML of applicationHost.config.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// One element of applicationHost.config; its attributes are those of the XML element.
    /// </summary>
    public class ConfigurationElement
    {
        internal readonly XElement Element;

        internal ConfigurationElement(XElement element)
        {
            Element = element;
        }

        public ConfigurationAttributeCollection Attributes
        {
            get { return new ConfigurationAttributeCollection(this); }
        }

        /// <summary>
        /// Sets an attribute as IIS writes it: booleans as "true"/"false", enums by name; null removes it.
        /// </summary>
        public void SetAttributeValue(string attributeName, object value)
        {
            Element.SetAttributeValue(attributeName, value);
        }

        internal string GetValue(string attributeName)
        {
            return (string)Element.Attribute(attributeName);
        }

        /// <summary>
        /// The child element at a '/' separated path, created where missing.
        /// </summary>
        internal static XElement Child(XElement parent, string path)
        {
            foreach (string name in path.Split('/'))
            {
                var child = parent.Element(name);
                if (child == null)
                {
                    child = new XElement(name);
                    parent.Add(child);
                }

                parent = child;
            }

            return parent;
        }
    }

    public sealed class ConfigurationAttributeCollection
    {
        private readonly ConfigurationElement owner;

        internal ConfigurationAttributeCollection(ConfigurationElement owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// There is no schema here, so every name is accepted; one missing from the file has a null Value.
        /// </summary>
        public ConfigurationAttribute this[string name]
        {
            get { return new ConfigurationAttribute(owner, name); }
        }
    }

    public sealed class ConfigurationAttribute
    {
        private readonly ConfigurationElement owner;
        private readonly string name;

        internal ConfigurationAttribute(ConfigurationElement owner, string name)
        {
            this.owner = owner;
            this.name = name;
        }

        public object Value
        {
            get { return owner.GetValue(name); }
            set { owner.SetAttributeValue(name, value); }
        }
    }

    /// <summary>
    /// The child elements named itemName of one element. An element made by CreateElement belongs
    /// to the collection only once added.
    /// </summary>
    public abstract class ConfigurationElementCollectionBase<T> : ConfigurationElement, IEnumerable<T> where T : ConfigurationElement
    {
        private readonly string itemName;
        private readonly Func<XElement, T> wrap;

        internal ConfigurationElementCollectionBase(XElement element, string itemName, Func<XElement, T> wrap) : base(element)
        {
            this.itemName = itemName;
            this.wrap = wrap;
        }

        public int Count
        {
            get { return Element.Elements(itemName).Count(); }
        }

        public T this[int index]
        {
            get { return wrap(Element.Elements(itemName).ElementAt(index)); }
        }

        public T CreateElement()
        {
            return wrap(new XElement(itemName));
        }

        public T Add(T element)
        {
            Element.Add(element.Element);
            return element;
        }

        /// <summary>
        /// The item whose key attribute matches, ignoring case as IIS does; null when none does.
        /// </summary>
        internal T Find(string keyAttribute, string value)
        {
            return this.FirstOrDefault(e => string.Equals(e.GetValue(keyAttribute), value, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Element.Elements(itemName).Select(wrap).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The "add" entries of a configuration section.
    /// </summary>
    public sealed class ConfigurationElementCollection : ConfigurationElementCollectionBase<ConfigurationElement>
    {
        internal ConfigurationElementCollection(XElement element) : base(element, "add", e => new ConfigurationElement(e))
        {
        }
    }
}
