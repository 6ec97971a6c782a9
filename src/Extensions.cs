using System.Text;

public static class Extensions
{
	/// <summary>
	/// The UTF-8 bytes of the text; null gives no bytes.
	/// </summary>
	public static byte[] ToBytes(this string text)
	{
		return text == null ? new byte[0] : Encoding.UTF8.GetBytes(text);
	}
}
