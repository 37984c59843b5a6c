// Stand-in for the Unity engine: TextAsset.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] m_Bytes;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
		}

		internal TextAsset(byte[] bytes)
		{
			m_Bytes = bytes ?? new byte[0];
		}

		public string text => Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF');

		public byte[] bytes => (byte[])m_Bytes.Clone();

		public override string ToString()
		{
			return text;
		}
	}
}
