/*
 * Serves localized strings through static members that forward to one shared instance. Each table
 * is loaded from resources on first use and then kept: label ids, the pack count, the language
 * index, and the strings of the current language, built by joining each pack's strings to their
 * labels by position. GetText looks up the prefixed label first and then the raw one. Changing
 * language drops only the string table and tells text components, and Reset replaces the instance
 * so every table is reloaded.
 */
using System.Collections.Generic;
using UnityEngine;
using MelviFen.Tools.Unity;

namespace MelviFen.Unity
{
    public class UTextManager
    {
        protected const string	TEXTIDS_PATH = "Generated/TextsIds.h";
        protected const string	TEXTPACKS_PATH = "Generated/TextsPacks.h";
        protected const string	TEXTLANG_PATH = "Text/I";
        protected const string	TEXTPACK_PATH = "Text/{0}";
        protected const string	FONTSUBST_PATH = "Font/FontSubst";
        protected const string	DEFAULT_LABEL_PREFIX = "txt_";
        static protected readonly LangEntry	DEFAULT_LANG = new LangEntry("en", "English");
        /// <summary>
        /// Created when the type is first used; every static member goes through this instance.
        /// </summary>
        static protected UTextManager	m_instance = new UTextManager();

        protected Dictionary<string, int>	m_packs;

        protected List<LangEntry>	m_langs;
        protected Dictionary<string, int>	m_dicNumIds;
        protected Dictionary<int, string>	m_dicLabels;
        protected Dictionary<string, string>	m_dicStrings;
        /// <summary>
        /// Index into m_langs, starting at 0, which is the first entry of the language index; it
        /// also names the pack files to load.
        /// </summary>
        protected int		m_nLang;
        protected FontSubst	m_fontSubst;
        /// <summary>
        /// -1 means the pack count has not been read yet.
        /// </summary>
        protected int		m_nPackMax = -1;
        protected UTextManager()
        {
        }

        static public List<LangEntry>	Languages
        {
            get { return m_instance.GetLangs(); }
        }

        static public LangEntry CurrentLanguage
        {
            get
            {
                // Falls back to English whenever the index has not been loaded yet, even though
                // m_nLang is already 0.
                if (m_instance.m_langs == null || m_instance.m_nLang < 0 || m_instance.m_nLang >= m_instance.m_langs.Count)
                    return DEFAULT_LANG;
                return m_instance.m_langs[m_instance.m_nLang];
            }
        }

        static public FontSubst FontSubst
        {
            get { return m_instance.GetFontSubst(); }
        }

        /// <summary>
        /// For "HELLO" this first looks up "TXT_HELLO"; if that is missing or empty it looks up
        /// "HELLO", and it returns "" when neither is found.
        /// </summary>
        static public string GetText(string strLabel)
        {
            string	str;

            str = m_instance._GetText(DEFAULT_LABEL_PREFIX + strLabel);
            if (!string.IsNullOrEmpty(str))
                return str;
            return m_instance._GetText(strLabel);
        }

        static public void	SetLanguage(string strLangCode)
        {
            m_instance._SetLanguage(strLangCode);
        }

        /// <summary>
        /// Every cache is dropped and the language goes back to index 0.
        /// </summary>
        static public void	Reset()
        {
            m_instance = new UTextManager();
        }

        protected string _GetText(string strLabel)
        {
            if (string.IsNullOrEmpty(strLabel))
                return "";

            Dictionary<string, string> dicStrings;

            dicStrings = GetTextStrings();
            string strOut;
            // Labels are upper-cased before lookup, so only labels stored in upper case can match.
            if (!dicStrings.TryGetValue(strLabel.ToUpper(), out strOut))
                return "";
            return strOut;
        }

        protected Dictionary<string, int>    GetTextNumIds()
        {
            if (m_dicNumIds == null)
            {
                DefineIdFile	idFile;

                idFile = new DefineIdFile();
                idFile.Load(TEXTIDS_PATH);
                m_dicNumIds = idFile;
            }
            return m_dicNumIds;
        }

        /// <summary>
        /// Inverts the id table; two labels with the same id would make Add throw.
        /// </summary>
        protected Dictionary<int, string>	GetTextLabels()
        {
            if (m_dicLabels == null)
            {
                Dictionary<string, int>	ids;

                ids = GetTextNumIds();
                var	labels = new Dictionary<int, string>(ids.Count);
                foreach (var pair in ids)
                    labels.Add(pair.Value, pair.Key);
                m_dicLabels = labels;
            }
            return m_dicLabels;
        }

        /// <summary>
        /// A label id holds the pack number in its high 16 bits and the position in the pack in its
        /// low bits. For example, the third string of pack 1 is id 65538. Strings with no label are
        /// skipped, and a label found in two packs would make Add throw.
        /// </summary>
        protected Dictionary<string, string>    GetTextStrings()
        {
            if (m_dicStrings == null)
            {
                Dictionary<string, string>	dicValues = new Dictionary<string, string>();
                LangPack	pack = new LangPack();

                int	nPackMax = GetPackMax();
                for (int packId = 0; packId < nPackMax; packId++)
                {
                    // The file path uses the language index, for example "Text/2", not the
                    // language code.
                    string	strPackPath = string.Format(TEXTPACK_PATH, m_nLang);
                    pack.Load(strPackPath, nPackMax, packId);

                    Dictionary<int, string>	dicLabels = GetTextLabels();
                    int		labelId = packId << 16;
                    string	strLabel;

                    foreach (var strOut in pack)
                    {
                        if (dicLabels.TryGetValue(labelId, out strLabel))
                            dicValues.Add(strLabel, strOut);
                        ++labelId;
                    }
                }
                m_dicStrings = dicValues;
            }
            return m_dicStrings;
        }

        protected Dictionary<string, int>    GetDefPacks()
        {
            if (m_packs == null)
            {
                DefineIdFile	idFile;

                idFile = new DefineIdFile();
                idFile.Load(TEXTPACKS_PATH);
                m_packs = idFile;
            }
            return m_packs;
        }

        protected int	GetPackMax()
        {
            if (m_nPackMax < 0)
            {
                Dictionary<string, int>	defValues = GetDefPacks();
                // If the definition is missing, the count is 0, so no packs are loaded and every
                // GetText returns "".
                if (!defValues.TryGetValue("DEFINE_PACK_MAX", out m_nPackMax))
                    m_nPackMax = 0;
            }
            return m_nPackMax;
        }

        /// <summary>
        /// The code must match code2 exactly. An unknown code only logs an error and keeps the
        /// current language, and choosing the same language again clears nothing.
        /// </summary>
        protected void _SetLanguage(string strLangCode2)
        {
            List<LangEntry>	langs = GetLangs();
            int	nLang = langs.FindIndex((LangEntry lang) => {return lang.code2 == strLangCode2;});
            if (nLang < 0)
            {
                Debug.LogError(string.Format("SetLanguage(): unknown language code \"{0}\"", strLangCode2));
                return;
            }
            if (m_nLang != nLang)
            {
                m_nLang = nLang;
                m_dicStrings = null;	// force recomputation at next GetText().
                // FindObjectsOfType returns active objects only, so inactive text components are
                // not told of the change here.
                foreach (UMovieClipText	mcText in GameObject.FindObjectsOfType(typeof(UMovieClipText)))
                    mcText.NotityLanguageChanged();
            }
        }

        protected List<LangEntry>	GetLangs()
        {
            if (m_langs == null)
            {
                LangIndex	idxFile;

                idxFile = new LangIndex();
                idxFile.Load(TEXTLANG_PATH);
                m_langs = idxFile;
            }
            return m_langs;
        }

        protected FontSubst	GetFontSubst()
        {
            if (m_fontSubst == null)
            {
                m_fontSubst = new FontSubst();
                m_fontSubst.Load(FONTSUBST_PATH);
            }
            return m_fontSubst;
        }

    }
}
