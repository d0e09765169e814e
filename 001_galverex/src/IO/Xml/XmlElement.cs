using galverex.Serialization.ParameterNodes;
using System;
using System.Globalization;
using System.Xml;

namespace galverex.IO.Xml
{
    /// <summary>
    /// A base class representing a xml element.
    /// </summary>
    public abstract class XmlElement : IDisposable
    {
        /// <summary>
        /// Gets the <see cref="System.Xml.XmlWriter"/> (if any), that this element is bound to.
        /// </summary>
        public XmlWriter XmlWriter { get; }
        /// <summary>
        /// Gets the <see cref="System.Xml.XmlReader"/> (if any), that this element is bound to.
        /// </summary>
        public XmlReader XmlReader { get; }

        /// <summary>
        /// Gets <b>true</b> if this element is being parsed from a serialized source.
        /// </summary>
        public bool IsReader => XmlReader != null;
        /// <summary>
        /// Gets <b>true</b> if this element is being written onto a serialized destination.
        /// </summary>
        public bool IsWriter => XmlWriter != null;

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlElement"/> class.
        /// </summary>
        protected XmlElement(XmlWriter w)
        {
            XmlWriter = w;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlElement"/> class.
        /// </summary>
        protected XmlElement(XmlReader r)
        {
            XmlReader = r;
        }

        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Text"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="content">The string content of the object.</param>
        public XmlContent Content(ref string content)
        {
            // Every accessor uses one call site for both directions: with a writer it emits the
            // value, otherwise it reads and assigns it. Exactly one of writer and reader is set,
            // depending on which constructor ran.
            if (XmlWriter != null)
                return new XmlContent(XmlWriter, content);

            XmlContent node = new XmlContent(XmlReader);
            content = node.Content;
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Text"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="valueReader">A function that returns the value to be serialized.</param>
        /// <param name="valueWriter">A function that parses the value.</param>
        public XmlContent Content(Func<string> valueReader, Action<string> valueWriter)
        {
            if (XmlWriter != null)
                return new XmlContent(XmlWriter, valueReader());

            XmlContent node = new XmlContent(XmlReader);
            valueWriter(node.Content);
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Text"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="content">The <see cref="int"/> content of the object.</param>
        public XmlContent Content(ref int content)
        {
            if (XmlWriter != null)
                return new XmlContent(XmlWriter, content.ToString(CultureInfo.InvariantCulture));

            XmlContent node = new XmlContent(XmlReader);
            content = Int32.Parse(node.Content, CultureInfo.InvariantCulture);
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Text"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="valueReader">A function that returns the value to be serialized.</param>
        /// <param name="valueWriter">A function that parses the value.</param>
        public XmlContent Content(Func<int> valueReader, Action<int> valueWriter)
        {
            if (XmlWriter != null)
                return new XmlContent(XmlWriter, valueReader().ToString(CultureInfo.InvariantCulture));

            XmlContent node = new XmlContent(XmlReader);
            valueWriter(Int32.Parse(node.Content, CultureInfo.InvariantCulture));
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Text"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="content">The <see cref="float"/> content of the object.</param>
        public XmlContent Content(ref float content)
        {
            if (XmlWriter != null)
                return new XmlContent(XmlWriter, content.ToString(CultureInfo.InvariantCulture));

            XmlContent node = new XmlContent(XmlReader);
            content = Single.Parse(node.Content, CultureInfo.InvariantCulture);
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Text"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="valueReader">A function that returns the value to be serialized.</param>
        /// <param name="valueWriter">A function that parses the value.</param>
        public XmlContent Content(Func<float> valueReader, Action<float> valueWriter)
        {
            if (XmlWriter != null)
                return new XmlContent(XmlWriter, valueReader().ToString(CultureInfo.InvariantCulture));

            XmlContent node = new XmlContent(XmlReader);
            valueWriter(Single.Parse(node.Content, CultureInfo.InvariantCulture));
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Text"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="content">The <see cref="double"/> content of the object.</param>
        public XmlContent Content(ref double content)
        {
            if (XmlWriter != null)
                return new XmlContent(XmlWriter, content.ToString(CultureInfo.InvariantCulture));

            XmlContent node = new XmlContent(XmlReader);
            content = Double.Parse(node.Content, CultureInfo.InvariantCulture);
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Text"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="valueReader">A function that returns the value to be serialized.</param>
        /// <param name="valueWriter">A function that parses the value.</param>
        public XmlContent Content(Func<double> valueReader, Action<double> valueWriter)
        {
            if (XmlWriter != null)
                return new XmlContent(XmlWriter, valueReader().ToString(CultureInfo.InvariantCulture));

            XmlContent node = new XmlContent(XmlReader);
            valueWriter(Double.Parse(node.Content, CultureInfo.InvariantCulture));
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Text"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="content">The <see cref="bool"/> content of the object.</param>
        public XmlContent Content(ref bool content)
        {
            // bool.ToString gives "True" or "False"; Boolean.Parse accepts these in any case.
            if (XmlWriter != null)
                return new XmlContent(XmlWriter, content.ToString(CultureInfo.InvariantCulture));

            XmlContent node = new XmlContent(XmlReader);
            content = Boolean.Parse(node.Content);
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Text"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="valueReader">A function that returns the value to be serialized.</param>
        /// <param name="valueWriter">A function that parses the value.</param>
        public XmlContent Content(Func<bool> valueReader, Action<bool> valueWriter)
        {
            if (XmlWriter != null)
                return new XmlContent(XmlWriter, valueReader().ToString(CultureInfo.InvariantCulture));

            XmlContent node = new XmlContent(XmlReader);
            valueWriter(Boolean.Parse(node.Content));
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Text"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="content">The content of the object.</param>
        public XmlContent Content<T>(ref T content)
        {
            // content.GetType() is called on the value itself, so a null content throws here.
            if (content.GetType().IsEnum)
            {
                if (XmlWriter != null)
                    return new XmlContent(XmlWriter, content.ToString());

                XmlContent node = new XmlContent(XmlReader);
                // Enum names are written as text; a name that is not defined throws on read.
                content = (T)Enum.Parse(content.GetType(), node.Content);
                return node;
            }
            else if (content is ICustomXml)
            {
                if (XmlWriter != null)
                    return new XmlContent(XmlWriter, (content as ICustomXml).ToXmlString());

                // Values implementing ICustomXml can only be written; reading them throws
                // NotSupportedException.
                throw new NotSupportedException();
            }
            else
            {
                // All other types go through the type converter that ParameterNode provides for
                // the runtime type.
                var converter = ParameterNode.GetTypeConverter(content.GetType());

                if (XmlWriter != null)
                    return new XmlContent(XmlWriter, converter.ConvertToString(content));

                XmlContent node = new XmlContent(XmlReader);
                content = (T)converter.ConvertFromString(node.Content);
                return node;
            }
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Text"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="valueReader">A function that returns the value to be serialized.</param>
        /// <param name="valueWriter">A function that parses the value.</param>
        public XmlContent Content<T>(Func<T> valueReader, Action<T> valueWriter)
        {
            // Unlike the ref overload, this one checks the declared type T rather than the runtime
            // type, and it has no ICustomXml branch.
            if (typeof(T).IsEnum)
            {
                if (XmlWriter != null)
                    return new XmlContent(XmlWriter, valueReader().ToString());

                XmlContent node = new XmlContent(XmlReader);
                valueWriter((T)Enum.Parse(typeof(T), node.Content));
                return node;
            }
            else
            {
                if (XmlWriter != null)
                    return new XmlContent(XmlWriter, ParameterNode.ConvertToString(valueReader()));

                XmlContent node = new XmlContent(XmlReader);
                valueWriter(ParameterNode.ConvertFromString<T>(node.Content));
                return node;
            }
        }

        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Element"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlNodeType.Element">tag</see>.</param>
        public XmlTag Tag(string name)
        {
            // Disposing the tag closes the element. Attributes have to be added before any content
            // or child tags are written to it.
            if (XmlWriter != null)
                return new XmlTag(XmlWriter, name);

            return new XmlTag(XmlReader, name);
        }

        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Attribute"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlNodeType.Attribute">attribute</see>.</param>
        /// <param name="value">The string value of the object.</param>
        public XmlAttribute Attribute(string name, ref string value)
        {
            if (XmlWriter != null)
                return new XmlAttribute(XmlWriter, name, value);

            return new XmlAttribute(XmlReader, name, out value);
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Attribute"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlNodeType.Attribute">attribute</see>.</param>
        /// <param name="valueReader">A function that returns the value to be serialized.</param>
        /// <param name="valueWriter">A function that parses the value.</param>
        public XmlAttribute Attribute(string name, Func<string> valueReader, Action<string> valueWriter)
        {
            if (XmlWriter != null)
                return new XmlAttribute(XmlWriter, name, valueReader());

            XmlAttribute node = new XmlAttribute(XmlReader, name, out string content);
            valueWriter(content);
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Attribute"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlNodeType.Attribute">attribute</see>.</param>
        /// <param name="value">The <see cref="int"/> value of the object.</param>
        public XmlAttribute Attribute(string name, ref int value)
        {
            if (XmlWriter != null)
                return new XmlAttribute(XmlWriter, name, value.ToString(CultureInfo.InvariantCulture));

            XmlAttribute node = new XmlAttribute(XmlReader, name);
            value = Int32.Parse(node.Value, CultureInfo.InvariantCulture);
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Attribute"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlNodeType.Attribute">attribute</see>.</param>
        /// <param name="valueReader">A function that returns the value to be serialized.</param>
        /// <param name="valueWriter">A function that parses the value.</param>
        public XmlAttribute Attribute(string name, Func<int> valueReader, Action<int> valueWriter)
        {
            if (XmlWriter != null)
                return new XmlAttribute(XmlWriter, name, valueReader().ToString(CultureInfo.InvariantCulture));

            XmlAttribute node = new XmlAttribute(XmlReader, name);
            valueWriter(Int32.Parse(node.Value, CultureInfo.InvariantCulture));
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Attribute"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlNodeType.Attribute">attribute</see>.</param>
        /// <param name="value">The <see cref="float"/> value of the object.</param>
        public XmlAttribute Attribute(string name, ref float value)
        {
            if (XmlWriter != null)
                return new XmlAttribute(XmlWriter, name, value.ToString(CultureInfo.InvariantCulture));

            XmlAttribute node = new XmlAttribute(XmlReader, name);
            value = Single.Parse(node.Value, CultureInfo.InvariantCulture);
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Attribute"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlNodeType.Attribute">attribute</see>.</param>
        /// <param name="valueReader">A function that returns the value to be serialized.</param>
        /// <param name="valueWriter">A function that parses the value.</param>
        public XmlAttribute Attribute(string name, Func<float> valueReader, Action<float> valueWriter)
        {
            if (XmlWriter != null)
                return new XmlAttribute(XmlWriter, name, valueReader().ToString(CultureInfo.InvariantCulture));

            XmlAttribute node = new XmlAttribute(XmlReader, name);
            valueWriter(Single.Parse(node.Value, CultureInfo.InvariantCulture));
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Attribute"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlNodeType.Attribute">attribute</see>.</param>
        /// <param name="value">The <see cref="double"/> value of the object.</param>
        public XmlAttribute Attribute(string name, ref double value)
        {
            if (XmlWriter != null)
                return new XmlAttribute(XmlWriter, name, value.ToString(CultureInfo.InvariantCulture));

            XmlAttribute node = new XmlAttribute(XmlReader, name);
            value = Double.Parse(node.Value, CultureInfo.InvariantCulture);
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Attribute"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlNodeType.Attribute">attribute</see>.</param>
        /// <param name="valueReader">A function that returns the value to be serialized.</param>
        /// <param name="valueWriter">A function that parses the value.</param>
        public XmlAttribute Attribute(string name, Func<double> valueReader, Action<double> valueWriter)
        {
            if (XmlWriter != null)
                return new XmlAttribute(XmlWriter, name, valueReader().ToString(CultureInfo.InvariantCulture));

            XmlAttribute node = new XmlAttribute(XmlReader, name);
            valueWriter(Double.Parse(node.Value, CultureInfo.InvariantCulture));
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Attribute"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlNodeType.Attribute">attribute</see>.</param>
        /// <param name="value">The <see cref="bool"/> value of the object.</param>
        public XmlAttribute Attribute(string name, ref bool value)
        {
            if (XmlWriter != null)
                return new XmlAttribute(XmlWriter, name, value.ToString(CultureInfo.InvariantCulture));

            XmlAttribute node = new XmlAttribute(XmlReader, name);
            // Unlike the other bool accessors, a missing or invalid value throws FormatException
            // here instead of the exception from Boolean.Parse.
            if (Boolean.TryParse(node.Value, out value))
                return node;

            throw new FormatException();
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Attribute"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlNodeType.Attribute">attribute</see>.</param>
        /// <param name="valueReader">A function that returns the value to be serialized.</param>
        /// <param name="valueWriter">A function that parses the value.</param>
        public XmlAttribute Attribute(string name, Func<bool> valueReader, Action<bool> valueWriter)
        {
            if (XmlWriter != null)
                return new XmlAttribute(XmlWriter, name, valueReader().ToString(CultureInfo.InvariantCulture));

            XmlAttribute node = new XmlAttribute(XmlReader, name);
            valueWriter(Boolean.Parse(node.Value));
            return node;
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Attribute"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlNodeType.Attribute">attribute</see>.</param>
        /// <param name="value">The value of the object.</param>
        public XmlAttribute Attribute<T>(string name, ref T value)
        {
            // Checks the declared T, but parses with value.GetType(), so a null value fails on
            // read as well as on write.
            if (typeof(T).IsEnum)
            {
                if (XmlWriter != null)
                    return new XmlAttribute(XmlWriter, name, value.ToString());

                XmlAttribute node = new XmlAttribute(XmlReader, name);
                value = (T)Enum.Parse(value.GetType(), node.Value);
                return node;
            }
            else
            {
                // The type converter comes from the runtime type of value, so value must not be
                // null.
                var converter = ParameterNode.GetTypeConverter(value.GetType());

                if (XmlWriter != null)
                    return new XmlAttribute(XmlWriter, name, converter.ConvertToString(value));

                XmlAttribute node = new XmlAttribute(XmlReader, name);
                value = (T)converter.ConvertFromString(node.Value);
                return node;
            }
        }
        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.Attribute"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlNodeType.Attribute">attribute</see>.</param>
        /// <param name="valueReader">A function that returns the value to be serialized.</param>
        /// <param name="valueWriter">A function that parses the value.</param>
        public XmlAttribute Attribute<T>(string name, Func<T> valueReader, Action<T> valueWriter)
        {
            if (typeof(T).IsEnum)
            {
                if (XmlWriter != null)
                    return new XmlAttribute(XmlWriter, name, valueReader().ToString());

                XmlAttribute node = new XmlAttribute(XmlReader, name);
                valueWriter((T)Enum.Parse(typeof(T), node.Value));
                return node;
            }
            else
            {
                if (XmlWriter != null)
                    return new XmlAttribute(XmlWriter, name, ParameterNode.ConvertToString(valueReader()));

                XmlAttribute node = new XmlAttribute(XmlReader, name);
                valueWriter(ParameterNode.ConvertFromString<T>(node.Value));
                return node;
            }
        }

        /// <summary>
        /// Serialize an object <see cref="XmlNodeType.ProcessingInstruction"/> to a <see cref="XmlWriter">xml file</see>.
        /// Or parse its <see cref="Type"/> representation from an existing <see cref="XmlReader">xml file</see>.
        /// </summary>
        /// <param name="path">The path of a xml stylesheet.</param>
        /// <remarks>
        /// This method only serializes.
        /// </remarks>
        public XmlStylesheet Stylesheet(ref string path)
        {
            if (XmlWriter != null)
                return new XmlStylesheet(XmlWriter, path);

            // Reading a stylesheet always throws NotSupportedException.
            return new XmlStylesheet(XmlReader);
        }
    }
}
