using System.IO;
using System.Xml;

/// <summary>
/// The config document the game reads, as a tree of BXmlNode. It is built from a parsed
/// XmlDocument, or from a stream holding the document's XML text (the cached config file).
/// </summary>
public class BXmlDocument
{
	private BXmlNode m_root;

	public BXmlNode Root
	{
		get { return m_root; }
	}

	public void Load(XmlDocument document)
	{
		m_root = new BXmlNode(document.DocumentElement);
	}

	public void Load(Stream stream)
	{
		XmlDocument document = new XmlDocument();
		document.Load(stream);
		Load(document);
	}
}
