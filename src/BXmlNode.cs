using System.Collections.Generic;
using System.Text;
using System.Xml;

/// <summary>
/// One element of a BXmlDocument: its name, attributes, text and child elements.
/// </summary>
public class BXmlNode
{
	/// <summary>
	/// Attribute values by name; ToString lists them as name="value".
	/// </summary>
	public class BXmlAttributes : Dictionary<string, string>
	{
		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, string> attribute in this)
			{
				if (text.Length > 0)
				{
					text.Append(' ');
				}
				text.Append(attribute.Key).Append("=\"").Append(attribute.Value).Append('"');
			}
			return text.ToString();
		}
	}

	private string m_name;
	private string m_value;
	private BXmlAttributes m_attributes = new BXmlAttributes();
	private List<BXmlNode> m_children = new List<BXmlNode>();

	public BXmlNode(XmlElement element)
	{
		m_name = element.Name;
		StringBuilder text = new StringBuilder();
		foreach (XmlAttribute attribute in element.Attributes)
		{
			m_attributes[attribute.Name] = attribute.Value;
		}
		foreach (XmlNode child in element.ChildNodes)
		{
			XmlElement childElement = child as XmlElement;
			if (childElement != null)
			{
				m_children.Add(new BXmlNode(childElement));
			}
			else if (child is XmlText || child is XmlCDataSection)
			{
				text.Append(child.Value);
			}
		}
		m_value = text.ToString();
	}

	/// <summary>
	/// The element's own text (its text and CDATA children, not those of its child elements).
	/// </summary>
	public string Value
	{
		get { return m_value; }
	}

	public BXmlAttributes Attributes
	{
		get { return m_attributes; }
	}

	public bool HasAttribute(string name)
	{
		return m_attributes.ContainsKey(name);
	}

	/// <summary>
	/// Null when the element has no such attribute.
	/// </summary>
	public string GetAttribute(string name)
	{
		string value;
		return m_attributes.TryGetValue(name, out value) ? value : null;
	}

	/// <summary>
	/// The first child element with that name, or null.
	/// </summary>
	public BXmlNode FindChild(string name)
	{
		foreach (BXmlNode child in m_children)
		{
			if (child.m_name == name)
			{
				return child;
			}
		}
		return null;
	}

	public BXmlNodeCollection FindChildren(string name)
	{
		List<BXmlNode> found = new List<BXmlNode>();
		foreach (BXmlNode child in m_children)
		{
			if (child.m_name == name)
			{
				found.Add(child);
			}
		}
		return new BXmlNodeCollection(found);
	}
}
