// Stands in for the Unity engine: UnityEngine.WWWForm, a form body. Plain fields give
// application/x-www-form-urlencoded data; with binary data it becomes multipart/form-data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<string> m_FieldNames = new List<string>();
		readonly List<byte[]> m_FormData = new List<byte[]>();
		readonly List<string> m_FileNames = new List<string>();
		readonly List<string> m_Types = new List<string>();
		readonly string m_Boundary;
		bool m_ContainsFiles;

		public WWWForm()
		{
			const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
			char[] b = new char[40];
			System.Random random = new System.Random();
			for (int i = 0; i < b.Length; i++) b[i] = chars[random.Next(chars.Length)];
			m_Boundary = new string(b);
		}

		public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
		public void AddField(string fieldName, string value, Encoding e)
		{
			m_FieldNames.Add(fieldName);
			m_FileNames.Add(null);
			// A null value is sent as an empty field in this stub, where Unity passes it straight
			// to the encoding and gets an exception.
			m_FormData.Add(e.GetBytes(value ?? ""));
			m_Types.Add("text/plain; charset=\"" + e.WebName + "\"");
		}
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			m_ContainsFiles = true;
			bool isPng = contents.Length > 8 && contents[0] == 0x89 && contents[1] == 0x50 && contents[2] == 0x4e && contents[3] == 0x47;
			if (fileName == null) fileName = fieldName + (isPng ? ".png" : ".dat");
			if (mimeType == null) mimeType = isPng ? "image/png" : "application/octet-stream";
			m_FieldNames.Add(fieldName);
			m_FileNames.Add(fileName);
			m_FormData.Add(contents);
			m_Types.Add(mimeType);
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				if (m_ContainsFiles) h["Content-Type"] = "multipart/form-data; boundary=\"" + m_Boundary + "\"";
				else h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				if (m_ContainsFiles) return Multipart();
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < m_FormData.Count; i++)
				{
					if (i > 0) sb.Append('&');
					sb.Append(WWW.EscapeURL(m_FieldNames[i]));
					sb.Append('=');
					// The field's bytes are read back as UTF-8 before escaping, so a field added
					// with another encoding is sent re-encoded as UTF-8; Unity escapes the bytes
					// as they were stored.
					sb.Append(WWW.EscapeURL(Encoding.UTF8.GetString(m_FormData[i])));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}

		byte[] Multipart()
		{
			MemoryStream ms = new MemoryStream();
			void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
			for (int i = 0; i < m_FormData.Count; i++)
			{
				Write("--" + m_Boundary + "\r\n");
				Write("Content-Type: " + m_Types[i] + "\r\n");
				Write("Content-disposition: form-data; name=\"" + m_FieldNames[i] + "\"");
				if (m_FileNames[i] != null) Write("; filename=\"" + m_FileNames[i] + "\"");
				Write("\r\n\r\n");
				ms.Write(m_FormData[i], 0, m_FormData[i].Length);
				Write("\r\n");
			}
			Write("--" + m_Boundary + "--\r\n");
			return ms.ToArray();
		}
	}
}
