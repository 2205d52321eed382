/*
 * Loads one pack of UTF-8 strings, selected by index, from a binary TextAsset that starts with
 * nNbPack Int32 byte offsets, one per pack. At the chosen offset lie an Int16 string count and
 * then, for each string, an Int16 byte length and its bytes, which are decoded into this list in
 * order.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

namespace MelviFen.Tools.Unity
{
	/**
	 * LangPack
	 */
	class LangPack : List<string>
	{
		/**
		 * Load
		 */
		public bool Load(string strFilename, int nNbPack, int nPackId)
		{
			this.Clear();
			
			// An out-of-range pack id returns false before the asset is loaded, leaving the list
			// empty.
			if (nPackId >= nNbPack) {
				return false;
			}
			
			TextAsset ta = (TextAsset)Resources.Load(strFilename, typeof(TextAsset));
			if (ta == null) {
				Debug.LogError ("Failed to load: " + strFilename + " (TextAsset not found)");
				return false;
			}
			
			try {
				byte[] data = new byte[32];
				
				MemoryStream ms = new MemoryStream(ta.bytes);
				BinaryReader br = new BinaryReader(ms, System.Text.Encoding.UTF8);
				
				// read pointer to data packs
				int[] anPackIndex = new int[nNbPack];
				for(int p = 0; p < nNbPack; p++) {
					anPackIndex[p] = br.ReadInt32();
				}

				// go on pack
				br.BaseStream.Seek(anPackIndex[nPackId], SeekOrigin.Begin);
				
				int nbEntries = br.ReadInt16();
				for (int e = 0; e < nbEntries; e++) {
					int nLen = br.ReadInt16();
					if (nLen > data.Length) {
						// Grows to 1.5 times the needed length, e.g. 50 bytes over the initial 32
						// allocates 75.
						data = new byte[nLen + (nLen >> 1)];
					}
					br.Read(data, 0, nLen);
					
					string strText = System.Text.UTF8Encoding.UTF8.GetString(data, 0, nLen);
					this.Add (strText);
				}
				br.Close();
				
			} catch (Exception ex) {
				Debug.LogError ("Failed to load: " + strFilename);
				Debug.LogError (ex.Message + "\n" + ex.StackTrace);
				return false;
			}
			return true;
		}
	}
}
