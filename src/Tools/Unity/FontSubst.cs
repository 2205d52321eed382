/*
 * Maps a font name and size to a substitute font for each language, read from XML whose fonts root
 * holds lang elements (keyed by their name attribute) with font children carrying name, size,
 * substName and substSize. Load parses either raw UTF-8 bytes or a TextAsset from Resources into
 * m_substs and replaces the earlier content. DoSubst then looks up one language and tries three
 * passes in order: an exact name-and-size rule, then a name rule with size 0, then a nameless
 * catch-all rule. The first pass that matches wins.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

namespace MelviFen.Tools.Unity
{
  /**
   *  FontSubstEntry
   */
  public class FontSubstEntry
  {
    public string name;
    public int    size;
    public string substName;
    public int    substSize;
  }

  public class FontSubst
  {
    protected const string XML_NODE_FONTS    = "fonts";
    protected const string XML_NODE_LANG     = "lang";
    protected const string XML_NODE_FONT     = "font";
    protected const string XML_ATTR_NAME     = "name";
    protected const string XML_ATTR_SIZE     = "size";
    protected const string XML_ATTR_SUBSTNAME= "substName";
    protected const string XML_ATTR_SUBSTSIZE= "substSize";

    /// <summary>
    /// Keyed by the lang element's name attribute. A later lang element with the same key replaces
    /// the earlier list, and a language with no font children is not stored.
    /// </summary>
    protected Dictionary<string, List<FontSubstEntry> > m_substs = new Dictionary<string, List<FontSubstEntry>>();

    /**
     * Constructor
     */
    public FontSubst()
    {
    }

    /**
     * Constructor
     */
    public FontSubst(byte[] data)
    {
      Load(data);
    }

    /**
     * Constructor
     */
    public FontSubst(string strFilename)
    {
      Load(strFilename);
    }
    
    /**
     * Load
     */
    public bool Load(byte[] data)
    {
      // Cleared before parsing, so a parse failure leaves only the languages stored before the
      // exception.
      m_substs.Clear();
      return Read(System.Text.Encoding.UTF8.GetString(data));
    }
    
    /**
     * Load
     */
    public bool Load(string strFilename)
    {
      m_substs.Clear();
      
      // The path is relative to a Resources folder and has no file extension.
      TextAsset ta = (TextAsset)Resources.Load(strFilename, typeof(TextAsset));
      if (ta == null) {
        Debug.LogError ("Failed to load: " + strFilename + " (TextAsset not found)");
        return false;
      }
      
      return Read(ta.text);
    }

    /**
     * DoSubst
     */
    public bool DoSubst(string strCode2Lang, string strFontName, int nSize,
                               out string strSubstFontName, out int nSubstSize)
    {
      // The outputs start as the inputs, so a false return still yields the requested name and
      // size.
      strSubstFontName = strFontName;
      nSubstSize = nSize;

      List<FontSubstEntry> li;
      if( !m_substs.TryGetValue( strCode2Lang, out li ) ) {
        return false;
      }

      FontSubstEntry entry;
      entry = li.Find((FontSubstEntry font) => {
        return !string.IsNullOrEmpty (font.name) &&
          font.name == strFontName && font.size == nSize; 
      });
      if (entry != null) {
        strSubstFontName = entry.substName;
        nSubstSize = entry.substSize;
        return true;
      }

      entry = li.Find((FontSubstEntry font) => {
        return !string.IsNullOrEmpty (font.name) &&
          font.name == strFontName && font.size == 0;
      });
      // Second pass: a size-0 rule replaces only the name and keeps the requested size. For
      // example, a rule (A, 0, B, 14) with a request for (A, 12) gives (B, 12).
      if (entry != null) {
        strSubstFontName = entry.substName;
        return true;
      }

      entry = li.Find((FontSubstEntry font) => {
        return string.IsNullOrEmpty (font.name) &&
          !string.IsNullOrEmpty(font.substName);
      });
      // Third pass: the first nameless entry with a non-empty substName. Its substSize applies
      // only when it is positive, so substSize 0 keeps the requested size.
      if (entry != null) {
        strSubstFontName = entry.substName;
        if (entry.substSize > 0) {
          nSubstSize = entry.substSize;
        }
        return true;
      }
      return false;
    }
    
    
    /**
     * Read
     */
    protected bool Read(string s)
    {
      if (string.IsNullOrEmpty (s)) {
        return false;
      }
      
      try {
        XmlDocument doc = new XmlDocument ();
        // With no resolver, the parser does not fetch external DTDs or entities.
        doc.XmlResolver = null;
        doc.LoadXml (s);
        
        XmlElement rootNode = doc.DocumentElement;
        // Any other root element returns true with no rules loaded.
        if (rootNode.Name == XML_NODE_FONTS) {
          // The relative name selects direct children only.
          foreach (XmlElement langNode in rootNode.SelectNodes (XML_NODE_LANG)) {
            string strCode2 = langNode.GetAttribute (XML_ATTR_NAME);
            if (!string.IsNullOrEmpty (strCode2)) {
              List<FontSubstEntry> li = new List<FontSubstEntry>();
              foreach (XmlElement fontNode in langNode.SelectNodes (XML_NODE_FONT)) {
                FontSubstEntry entry = new FontSubstEntry();
                entry.name       = fontNode.GetAttribute (XML_ATTR_NAME);
                entry.size       = StringToInt32 (fontNode.GetAttribute (XML_ATTR_SIZE));
                entry.substName  = fontNode.GetAttribute (XML_ATTR_SUBSTNAME);
                entry.substSize  = StringToInt32 (fontNode.GetAttribute (XML_ATTR_SUBSTSIZE));
                li.Add( entry );
              }
              if (li.Count > 0) {
                m_substs[strCode2] = li;
              }
            }
          }
        }
      } catch (Exception ex) {
        Debug.LogError (ex.Message + "\n" + ex.StackTrace);
        return false;
      }
      return true;
    }

    /**
     * StringToInt32
     */
    protected static int StringToInt32(string strNumber)
    {
      return StringToInt32 (strNumber, 0);
    }

    /**
     * StringToInt32
     */
    protected static int StringToInt32(string strNumber, int nDefault)
    {
      if (string.IsNullOrEmpty (strNumber)) {
        return 0;
      }
      
      // Empty or null text gives 0. Text that Convert.ToInt32 rejects as malformed or out of Int32
      // range also gives 0, because v keeps its initial value.
      int v = 0;
      try {
        v = Convert.ToInt32 (strNumber);
      } catch (System.OverflowException) {
      } catch (System.FormatException) {
      }
      return v;
    }
  }
}
