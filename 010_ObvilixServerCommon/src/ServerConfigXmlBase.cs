using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Base of the server's settings classes: writes and reads the public read/write properties as
    /// XML elements named after them (simple values as text, settings sections and lists nested
    /// through XmlSerializer), copies them, compares them and notifies the subscribers of a
    /// property when a comparison finds it changed.
    /// </summary>
    public abstract class ServerConfigXmlBase : IXmlSerializable
    {
        #region Fields

        static readonly XmlSerializerNamespaces m_NoNamespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });

        /// <summary>
        /// Handlers per property name.
        /// </summary>
        readonly Dictionary<string, PropertyValueChangedHandler> m_Subscribers = new Dictionary<string, PropertyValueChangedHandler>();

        #endregion

        #region Properties

        /// <summary>
        /// Written as a comment at the top of the element; null writes none.
        /// </summary>
        protected virtual string FileDescription
        {
            get { return null; }
        }

        /// <summary>
        /// The settings: public instance properties with a getter and a setter of any visibility.
        /// </summary>
        IEnumerable<PropertyInfo> Properties
        {
            get
            {
                return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
            }
        }

        /// <summary>
        /// The settings that go into the XML: those without XmlIgnore.
        /// </summary>
        IEnumerable<PropertyInfo> XmlProperties
        {
            get { return Properties.Where(p => !IsXmlIgnored(p)); }
        }

        #endregion

        #region XML

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            SaveXml(writer);
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            LoadXml(reader);
        }

        /// <summary>
        /// Writes the description comment and one element per setting into the open element; a
        /// null value writes no element.
        /// </summary>
        protected virtual void SaveXml(XmlWriter writer)
        {
            if (FileDescription != null)
            {
                writer.WriteComment(FileDescription);
            }
            foreach (PropertyInfo l_Property in XmlProperties)
            {
                object l_Value = l_Property.GetValue(this, null);
                if (l_Value == null)
                {
                    continue;
                }
                writer.WriteStartElement(l_Property.Name);
                if (IsSimple(l_Property.PropertyType))
                {
                    writer.WriteString(TypeDescriptor.GetConverter(l_Property.PropertyType).ConvertToInvariantString(l_Value));
                }
                else
                {
                    new XmlSerializer(l_Property.PropertyType).Serialize(writer, l_Value, m_NoNamespaces);
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads the element the reader stands on, through its end. Each child element named after
        /// a setting goes to ReadProperty; other nodes are skipped, so a setting missing from the
        /// XML keeps its current value.
        /// </summary>
        protected virtual void LoadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                PropertyInfo l_Property = XmlProperties.FirstOrDefault(p => p.Name == reader.LocalName);
                if (l_Property == null)
                {
                    reader.Skip();
                    continue;
                }
                // The subtree keeps ReadProperty inside the setting's element, however far it
                // reads; the reader then stands on that element's end.
                using (XmlReader l_Subtree = reader.ReadSubtree())
                {
                    l_Subtree.MoveToContent();
                    ReadProperty(l_Subtree, l_Property);
                }
                reader.Read();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Reads one setting from its element, on which the reader stands.
        /// </summary>
        protected virtual void ReadProperty(XmlReader reader, PropertyInfo property)
        {
            object l_Value;
            if (IsSimple(property.PropertyType))
            {
                l_Value = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(reader.ReadElementContentAsString());
            }
            else
            {
                reader.Read();
                l_Value = new XmlSerializer(property.PropertyType).Deserialize(reader);
            }
            property.SetValue(this, l_Value, null);
        }

        static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(TimeSpan) ||
                type == typeof(DateTime) || type == typeof(Guid) || type == typeof(decimal);
        }

        static bool IsXmlIgnored(PropertyInfo property)
        {
            return property.IsDefined(typeof(XmlIgnoreAttribute), true);
        }

        #endregion

        #region Copies

        /// <summary>
        /// Takes every setting of source (XmlIgnore ones included) by reference.
        /// </summary>
        public void CopyFrom(ServerConfigXmlBase source)
        {
            foreach (PropertyInfo l_Property in Properties)
            {
                l_Property.SetValue(this, l_Property.GetValue(source, null), null);
            }
        }

        /// <summary>
        /// Takes every setting of source as a copy that shares nothing with it: settings sections
        /// and lists are copied too.
        /// </summary>
        public void DeepCopyFrom(ServerConfigXmlBase source)
        {
            foreach (PropertyInfo l_Property in Properties)
            {
                l_Property.SetValue(this, DeepCopy(l_Property.GetValue(source, null)), null);
            }
        }

        static object DeepCopy(object value)
        {
            var l_Section = value as ServerConfigXmlBase;
            if (l_Section != null)
            {
                var l_Copy = (ServerConfigXmlBase)Activator.CreateInstance(value.GetType(), true);
                l_Copy.DeepCopyFrom(l_Section);
                return l_Copy;
            }
            var l_List = value as IList;
            if (l_List != null)
            {
                var l_Copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object l_Item in l_List)
                {
                    l_Copy.Add(DeepCopy(l_Item));
                }
                return l_Copy;
            }
            return value;
        }

        #endregion

        #region Change notification

        /// <summary>
        /// Whether EvaluatePropertyChanges compares this setting; by default those that go into the
        /// XML.
        /// </summary>
        protected virtual bool EvaluateProperty(PropertyInfo property)
        {
            return !IsXmlIgnored(property);
        }

        /// <summary>
        /// Compares the evaluated settings with those of previous, deeply, and calls
        /// NotifyPropertyChange for each one that differs. True when none differs.
        /// </summary>
        public bool EvaluatePropertyChanges(ServerConfigXmlBase previous)
        {
            bool l_Unchanged = true;
            foreach (PropertyInfo l_Property in Properties.Where(EvaluateProperty))
            {
                object l_OldValue = l_Property.GetValue(previous, null);
                object l_NewValue = l_Property.GetValue(this, null);
                if (!AreEqual(l_OldValue, l_NewValue))
                {
                    l_Unchanged = false;
                    NotifyPropertyChange(l_Property, l_OldValue, l_NewValue);
                }
            }
            return l_Unchanged;
        }

        static bool AreEqual(object first, object second)
        {
            if (first == null || second == null || first.GetType() != second.GetType())
            {
                return first == second;
            }
            var l_Section = first as ServerConfigXmlBase;
            if (l_Section != null)
            {
                return l_Section.Properties.All(p => AreEqual(p.GetValue(first, null), p.GetValue(second, null)));
            }
            if (first is IList)
            {
                var l_First = (IList)first;
                var l_Second = (IList)second;
                return l_First.Count == l_Second.Count && Enumerable.Range(0, l_First.Count).All(i => AreEqual(l_First[i], l_Second[i]));
            }
            return first.Equals(second);
        }

        /// <summary>
        /// Calls the handlers subscribed to the property, with this object as the sender.
        /// </summary>
        protected virtual void NotifyPropertyChange(PropertyInfo property, object oldValue, object newValue)
        {
            PropertyValueChangedHandler l_Handler;
            lock (m_Subscribers)
            {
                m_Subscribers.TryGetValue(property.Name, out l_Handler);
            }
            if (l_Handler != null)
            {
                l_Handler(this, new PropertyChangedEventArgs(property.Name, oldValue, newValue));
            }
        }

        public void SubscribeToPropertyChangedEvent(string propertyName, PropertyValueChangedHandler handler)
        {
            lock (m_Subscribers)
            {
                PropertyValueChangedHandler l_Handlers;
                m_Subscribers.TryGetValue(propertyName, out l_Handlers);
                m_Subscribers[propertyName] = l_Handlers + handler;
            }
        }

        public void UnsubscribeFromPropertyChangedEvent(string propertyName, PropertyValueChangedHandler handler)
        {
            lock (m_Subscribers)
            {
                PropertyValueChangedHandler l_Handlers;
                if (m_Subscribers.TryGetValue(propertyName, out l_Handlers))
                {
                    m_Subscribers[propertyName] = l_Handlers - handler;
                }
            }
        }

        #endregion
    }
}
