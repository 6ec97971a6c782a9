using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The child elements BXmlNode.FindChildren found, in document order.
/// </summary>
public class BXmlNodeCollection : IEnumerable<BXmlNode>
{
	private List<BXmlNode> m_nodes;

	public BXmlNodeCollection(List<BXmlNode> nodes)
	{
		m_nodes = nodes;
	}

	public IEnumerator<BXmlNode> GetEnumerator()
	{
		return m_nodes.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
