/*
 * Loads a list of languages, each a name plus a short code, from a binary TextAsset in Resources.
 * The data is one byte holding the entry count, then for each entry an Int16 byte length and that
 * many UTF-8 bytes for the name, followed the same way by the code. A shared scratch buffer from
 * ReserveData receives each string's bytes before decoding.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

namespace MelviFen.Tools.Unity
{
	/**
	 * LangEntry
	 */
	public struct LangEntry
	{
		public string name;
		public string code2;
		
		public LangEntry(string strCode2, string strName)
		{
			this.code2 = strCode2;
			this.name = strName;
		}
	}
	
	/**
	 * LangIndex
	 */
	class LangIndex : List<LangEntry>
	{
		/// <summary>
		/// Scratch buffer reused for every string and dropped after a successful load.
		/// </summary>
		protected byte[] m_data;

		/**
		 * Load
		 */
		public bool Load(string strFilename)
		{
			this.Clear();
			
			TextAsset ta = (TextAsset)Resources.Load(strFilename, typeof(TextAsset));
			if (ta == null) {
				Debug.LogError ("Failed to load: " + strFilename + " (TextAsset not found)");
				return false;
			}
			
			try {
				ReserveData(32);
				
				MemoryStream ms = new MemoryStream(ta.bytes);
				BinaryReader br = new BinaryReader(ms, System.Text.Encoding.UTF8);

				// The count is a single byte, so at most 255 entries are read.
				int nbEntries = br.ReadByte();
				for (int e = 0; e < nbEntries; e++) {
					byte[] data;

					// read name
					int nNameLen = br.ReadInt16();
					// The buffer may be longer than the string, so decoding uses only nNameLen
					// bytes.
					data = ReserveData(nNameLen);
					br.Read(data, 0, nNameLen);
					string strName = System.Text.UTF8Encoding.UTF8.GetString(data, 0, nNameLen);

					// read code 2
					int nCode2Len = br.ReadInt16();
					data = ReserveData(nCode2Len);
					br.Read(data, 0, nCode2Len);
					string strCode2 = System.Text.UTF8Encoding.UTF8.GetString(data, 0, nCode2Len);

					// add entry
					LangEntry entry = default(LangEntry);
					entry.name  = strName;
					entry.code2 = strCode2;
					this.Add (entry);
				}
				br.Close();
				
				m_data = null;
				
			} catch (Exception ex) {
				Debug.LogError ("Failed to load: " + strFilename);
				Debug.LogError (ex.Message + "\n" + ex.StackTrace);
				return false;
			}
			return true;
		}

		/**
		 * ReserveData
		 */
		protected byte[] ReserveData(int nMinSize)
		{
			if (m_data == null) {
				m_data = new byte[nMinSize];
			} else if (nMinSize > m_data.Length) {
				// Grows to half again the request, e.g. a 40-byte request against a 32-byte buffer
				// allocates 60. Old contents are not kept.
				m_data = new byte[nMinSize + (nMinSize >> 1)];
			}
			return m_data;
		}
	}
}
