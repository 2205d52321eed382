/*
 * Fits text into a box on a TextMesh. The text comes from the text field or, when that is empty
 * and SetText was never called, from UTextManager.GetText(textId), and is word-wrapped to boxSize
 * by measuring with a GUIStyle built from the mesh's font. With autofit, words are never cut and a
 * binary search picks the largest font size that fits. Update compares public fields against
 * last-seen copies and calls ApplyText at most once per frame, and a language change first reloads
 * the font through UTextManager.FontSubst. Color, outline and vertical centering write to the
 * renderer's material, the anchor and the local position.
 */
using UnityEngine;
using MelviFen.Tools.Unity;

namespace MelviFen.Unity
{
	public class UMovieClipText : UMovieClipBase
	{
		/// <summary>
		/// Key resolved by UTextManager.GetText when no custom text is in use.
		/// </summary>
		public string textId = DEFAULT_TEXTID;
		public string text = DEFAULT_TEXT;
		public Color color = DEFAULT_COLOR;
		/// <summary>
		/// x is the wrap width and y limits the line count. GetBox places this size around the
		/// anchor.
		/// </summary>
		public Vector3 boxSize = Vector3.zero;
		public bool autofit = DEFAULT_AUTOFIT;
		public string baseFontName = "";
		/// <summary>
		/// Size used to measure and render the text, and the upper bound of the autofit search.
		/// </summary>
		public int baseFontSize = 10;
		public bool verticalCenter = DEFAULT_VCENTER;
		
		/// <summary>
		/// Together with m_nTextAnchor0, captured in Awake and restored when verticalCenter is
		/// turned off.
		/// </summary>
		private Vector3 m_vPos0 = Vector3.zero;
		private Color m_cLastColor = DEFAULT_COLOR;
		/// <summary>
		/// Last arguments given to SetColorModifiers, reused when color changes or the outline is
		/// toggled. m_cComputedColor is the resulting material color, which ApplyFont writes back
		/// after swapping materials.
		/// </summary>
		private Color m_cRatioColor = DEFAULT_COLOR;
		private Color m_cComputedColor = DEFAULT_COLOR;
		private float m_fAlpha = DEFAULT_ALPHA;
		private Vector4 m_vColorOffset = Vector4.zero;
		private bool m_bOutline = false;
		private string m_strLastTextId = DEFAULT_TEXTID;
		private string m_strLastText = DEFAULT_TEXT;
		private Vector3 m_vLastBoxSize = Vector3.zero;
		private bool m_bLastAutofit = DEFAULT_AUTOFIT;
		/// <summary>
		/// Unwrapped source text. GetWordWrapText splits this field rather than its text argument,
		/// so ApplyText sets it before wrapping.
		/// </summary>
		private string m_strInternalText = "";
		private Material m_matOutline = null;
		private bool m_bLastVCenter = DEFAULT_VCENTER;
		private TextAnchor m_nTextAnchor0 = TextAnchor.LowerLeft;
		private bool m_bLanguageChanged = false;
		/// <summary>
		/// Set by SetText and never cleared here, so custom text stays in use afterwards even when
		/// it is empty.
		/// </summary>
		private bool m_bForceText = false;
		/// <summary>
		/// Line budget and line count of the wrap pass in progress, reset at the start of each
		/// GetWordWrapText.
		/// </summary>
		private int m_nMaxLines = 0;
		private int m_nLines = 0;

		private static readonly Color  DEFAULT_COLOR             = Color.white;
		private static readonly Color  DEFAULT_COLOR_OUTLINE     = Color.black;
		private const string  DEFAULT_TEXTID          = "";
		private const string  DEFAULT_TEXT            = "";
		private const float   FONT_RATIO              = 10.0f;
		/// <summary>
		/// Font resource path built from name, language code and size, e.g. name Body, code fr and
		/// size 12 give Font/Body-fr-12.
		/// </summary>
		private const string  FONT_PATH               = "Font/{0}-{1}-{2}";
		/// <summary>
		/// Words on one wrapped line are joined with this no-break space instead of their original
		/// space or tab.
		/// </summary>
		private const char    CHAR_SP                 = '\u00A0';
		private const char    CHAR_LF                 = '\n';
		private static readonly char[] SEP_PARAG      = new char[] { CHAR_LF };
		private static readonly char[] SEP_WORD       = new char[] { ' ', '\t' };
		/// <summary>
		/// The height of "A" in the current style counts as one line height.
		/// </summary>
		private static readonly GUIContent GUICONTENT_CALCHEIGHT = new GUIContent( "A" );
		private const string  SHADER_OUTLINE          = "MovieClip/OutlineText";
		/// <summary>
		/// Font size at which the outline width factor reaches 1. Smaller sizes scale the factor
		/// linearly.
		/// </summary>
		private const int     FONT_SIZE_MAX_OUTLINE   = 20;
		/// <summary>
		/// Smallest font size autofit can choose.
		/// </summary>
		private const int     MIN_FONTSIZE            = 2;

		private const bool    DEFAULT_AUTOFIT         = false;
		private const bool    DEFAULT_VCENTER         = false;
		
		public Bounds Box {
			get { return GetBox(); }
		}

		new private void Awake()
		{
			base.Awake();

			// Captured before ApplyVCenter moves the object, so turning centering off returns to
			// these values.
			this.m_vPos0 = this.transform.localPosition;

			// Save TextAnchor
			TextMesh tm = GetComponent<TextMesh>();
			if (tm != null) {
				this.m_nTextAnchor0 = tm.anchor;
			}
			
			// An empty text alongside a textId becomes null, leaving the id as the source
			// ApplyText resolves.
			if (!string.IsNullOrEmpty(this.textId) &&
			    this.text != null && this.text.Length == 0) {
				this.text = null;
			}
			
			// Applies the current modifiers once so the material color matches the color field
			// from the start.
			SetColorModifiers( this.m_fAlpha, this.m_cRatioColor, this.m_vColorOffset );
			
			ApplyVCenter();
			ApplyText();
		}

		new private void Update()
		{
			base.Update();

			// SetColorModifiers records color into m_cLastColor, so this fires once per change.
			if( this.color != this.m_cLastColor ) {
				SetColorModifiers( this.m_fAlpha, this.m_cRatioColor, this.m_vColorOffset );
			}

			bool applyText = false;
			
			// The font is reloaded before ApplyText runs at the end, because wrapping measures
			// with tm.font.
			if (this.m_bLanguageChanged) {
				// apply font
				applyText = true;
				this.m_bLanguageChanged = false;
				
				ApplyFont();
			}
			
			if (this.m_bLastVCenter != this.verticalCenter) {
				this.m_bLastVCenter = this.verticalCenter;
				ApplyVCenter();
			}
			
			// Only the active source is watched. With custom text, textId changes are ignored, and
			// without it only textId is compared.
			if (HasCustomText()) {
				if (this.m_strLastText != this.text) {
					applyText = true;
					this.m_strLastText = this.text;
				}
			} else {
				if (this.m_strLastTextId != this.textId) {
					applyText = true;
					this.m_strLastTextId = this.textId;
				}
			}
			
			if (this.m_vLastBoxSize.x != this.boxSize.x ||
			    this.m_vLastBoxSize.y != this.boxSize.y ||
			    this.m_vLastBoxSize.z != this.boxSize.z) {
				applyText = true;
				this.m_vLastBoxSize = this.boxSize;
			}

			if (this.m_bLastAutofit != this.autofit) {
				applyText = true;
				this.m_bLastAutofit = this.autofit;
			}
			
			// Several triggers in one frame still cause a single ApplyText.
			if (applyText)
				ApplyText();
		}
		
		/**
		 * OnDrawGizmosSelected
		 */
		void OnDrawGizmosSelected()
		{
			// Draws the box in the inverse of the text color at 0.4 alpha.
			Gizmos.color = new Color( 1.0f - this.color.r,
									 1.0f - this.color.g,
									 1.0f - this.color.b,
									 0.4f );
			Bounds rect = Box;
			Gizmos.DrawCube( rect.center, rect.size );
		}
		
		/**
		 * NotityLanguageChanged
		 */
		public void NotityLanguageChanged()
		{
			// Only sets a flag; the font and text are reapplied on the next Update.
			this.m_bLanguageChanged = true;
		}

		/**
		 * SetText
		 */
		public void SetText(string strText)
		{
			// Switches to custom text for good. The new text is applied on the next Update when it
			// differs from the last applied text.
			this.m_bForceText = true;
			this.text = strText;
		}
		
		/**
		 * SetBaseFontName
		 */
		public void SetBaseFontName(string strName, int nSize)
		{
			// Only stores the values. They take effect when ApplyFont or ApplyText next reads
			// them.
			this.baseFontName = strName;
			this.baseFontSize = nSize;
		}
		
		/**
		 * SetColorModifiers
		 */
		public void SetColorModifiers(float fAlpha, Color color, Vector4 vColorOffset)
		{
			// The result is the color field times the modifier color per component, with alpha
			// times fAlpha, then the offset added and clamped to 0..1. Example: color
			// (1,0.5,0.5,1), modifier (0.5,1,1,1), fAlpha 0.5 and offset (0.6,0,0,0) give
			// (1,0.5,0.5,0.5), with red clamped from 1.1.
			Color ccolor = this.color * color;
			ccolor.a *= fAlpha;
			
			// A zero offset skips the clamping entirely.
			if (vColorOffset != Vector4.zero) {
				ccolor.r = Mathf.Clamp01(ccolor.r + vColorOffset.x);
				ccolor.g = Mathf.Clamp01(ccolor.g + vColorOffset.y);
				ccolor.b = Mathf.Clamp01(ccolor.b + vColorOffset.z);
				ccolor.a = Mathf.Clamp01(ccolor.a + vColorOffset.w);
			}
			
			if( this.renderer != null ) {
				this.renderer.material.color = ccolor;
			}
			
			// Stored so that Update and SetOutlineText reuse the same modifiers and ApplyFont
			// reuses the computed color.
			this.m_fAlpha = fAlpha;
			this.m_cRatioColor = color;
			this.m_vColorOffset = vColorOffset;
			this.m_cComputedColor = ccolor;
			this.m_cLastColor = this.color;
		}

		/**
		 * SetOutlineText
		 */
		public void SetOutlineText(bool bOutline)
		{
			SetOutlineText (bOutline, DEFAULT_COLOR_OUTLINE, 1.0f);
		}

		public void SetOutlineText(bool bOutline, Color color, float fRatio)
		{
			this.m_bOutline = bOutline;
			
			if( bOutline ) {
				SetOutlineText( color, fRatio );
			} else {
				UnsetOutline();
			}
			
			// Reapplied because the renderer's material may just have changed and needs the
			// computed color.
			SetColorModifiers( this.m_fAlpha, this.m_cRatioColor, this.m_vColorOffset );
		}

		private void ApplyText()
		{
			if( HasCustomText() ) {
				this.m_strInternalText = this.text;
			} else {
				// With no custom text, the id is resolved anew on every call.
				this.m_strInternalText = UTextManager.GetText( this.textId );
			}

			TextMesh tm = GetComponent<TextMesh>();
			if (tm == null) {
				return ; // nothing to do
			}

			// Empty text leaves the mesh empty at baseFontSize.
			int nFontSize = this.baseFontSize;
			string strInternalText = "";

			if (!string.IsNullOrEmpty( this.m_strInternalText )) {
				GUIStyle st = new GUIStyle();
				st.font = tm.font;
				st.fontSize = this.baseFontSize;
				st.fontStyle = tm.fontStyle;

				// Autofit wraps without cutting words and may lower the size. Otherwise, words
				// wider than the box are cut across lines at the base size.
				if( this.autofit ) {
					strInternalText = GetWordWrapFitText( this.m_strInternalText, st, out nFontSize );
				} else {
					strInternalText = GetWordWrapText( this.m_strInternalText, st );
				}
			}

			tm.fontSize = nFontSize;
			tm.text = strInternalText;
		}

		/**
		 * ApplyFont
		 */
		private void ApplyFont()
		{
			// Retrieve font name and size for current context
			TextMesh tm = GetComponent<TextMesh>();
			if (tm == null) {
				return ; // nothing to do
			}
			
			string strLangCode2 = UTextManager.CurrentLanguage.code2;
			string strSubstFontName;
			int    nSubstFontSize;
			// The result is not checked. When no rule matches, the outputs keep the base name and
			// size, so the path is built from those.
			UTextManager.FontSubst.DoSubst(strLangCode2, this.baseFontName, this.baseFontSize,
			                               out strSubstFontName, out nSubstFontSize);
			
			string fontpath = string.Format(FONT_PATH, strSubstFontName, strLangCode2, nSubstFontSize);
			Font newFont = (Font)Resources.Load(fontpath, typeof(Font));
			
			if (newFont == null) {
				Debug.LogError(string.Format("Failed to load font \"{0}\" from Resources", fontpath));
				return ; // nothing to do
			}
			
			tm.font = newFont;
			// The substituted size only selects the font asset. The mesh returns to baseFontSize,
			// and the ApplyText that follows in Update sets the final size.
			tm.fontSize = this.baseFontSize;
			
			if (this.renderer != null &&
			    this.renderer.material != null) {
				// The font's own material replaces any outline material here, and the stored
				// computed color is then written onto it.
				this.renderer.material = newFont.material;
				this.renderer.material.color = this.m_cComputedColor;
			}
		}

		/**
		 * ApplyVCenter
		 */
		private void ApplyVCenter()
		{
			TextMesh tm = GetComponent<TextMesh>();
			if (tm == null) {
				return ; // nothing to do
			}
			
			// Centering moves top- or bottom-anchored text by half the box height onto the box's
			// middle and anchors it to the middle row. Example: UpperLeft at y 10 with boxSize.y 4
			// becomes MiddleLeft at y 8. Middle anchors are not moved, so repeated calls do not
			// shift the text again.
			Vector3 vPos = this.transform.localPosition;
			float fHalfHeight = this.boxSize.y / 2.0f;

			if (this.verticalCenter) {
				TextAnchor newAnchor = TextAnchorToVAlign(tm.anchor);
				
				switch(tm.anchor) {
				case TextAnchor.UpperLeft:
				case TextAnchor.UpperCenter:
				case TextAnchor.UpperRight:
					vPos.y -= fHalfHeight;
					break;
				case TextAnchor.LowerLeft:
				case TextAnchor.LowerCenter:
				case TextAnchor.LowerRight:
					vPos.y += fHalfHeight;
					break;
				}
				
				tm.anchor = newAnchor;
				this.transform.localPosition = vPos;
			} else {
				// Restores the Awake values, discarding any local position set since then.
				tm.anchor = this.m_nTextAnchor0;
				this.transform.localPosition = this.m_vPos0;
			}
		}
		
		private bool HasCustomText()
		{
			// Custom text wins once SetText was called, or whenever text is non-empty.
			return this.m_bForceText || (this.text != null && this.text.Length != 0);
		}

		/**
		 * GetBox
		 */
		private Bounds GetBox()
		{
			Bounds r = new Bounds();
			TextMesh tm = GetComponent<TextMesh>();
			// Without a TextMesh the bounds are zero-sized at the origin.
			if (tm == null) {
				return r; // nothing to do
			}

			Vector3 vCenter = Vector3.zero;
			
			// The anchor marks the matching corner or edge of the box at the world position, e.g.
			// UpperLeft at (0,0) with size (4,2) gives center (2,-1).
			switch( tm.anchor ) {
			case TextAnchor.UpperLeft:
				vCenter.x = this.transform.position.x + this.boxSize.x / 2.0f;
				vCenter.y = this.transform.position.y - this.boxSize.y / 2.0f;
				break;
			case TextAnchor.UpperCenter:
				vCenter.x = this.transform.position.x;
				vCenter.y = this.transform.position.y - this.boxSize.y / 2.0f;
				break;
			case TextAnchor.UpperRight:
				vCenter.x = this.transform.position.x - this.boxSize.x / 2.0f;
				vCenter.y = this.transform.position.y - this.boxSize.y / 2.0f;
				break;
			case TextAnchor.MiddleLeft:
				vCenter.x = this.transform.position.x + this.boxSize.x / 2.0f;
				vCenter.y = this.transform.position.y;
				break;
			case TextAnchor.MiddleCenter:
				vCenter = this.transform.position;
				break;
			case TextAnchor.MiddleRight:
				vCenter.x = this.transform.position.x - this.boxSize.x / 2.0f;
				vCenter.y = this.transform.position.y;
				break;
			case TextAnchor.LowerLeft:
				vCenter.x = this.transform.position.x + this.boxSize.x / 2.0f;
				vCenter.y = this.transform.position.y + this.boxSize.y / 2.0f;
				break;
			case TextAnchor.LowerCenter:
				vCenter.x = this.transform.position.x;
				vCenter.y = this.transform.position.y + this.boxSize.y / 2.0f;
				break;
			case TextAnchor.LowerRight:
				vCenter.x = this.transform.position.x - this.boxSize.x / 2.0f;
				vCenter.y = this.transform.position.y + this.boxSize.y / 2.0f;
				break;
			}
			
			vCenter.z = this.transform.position.z;
			
			r.center = vCenter;
			r.size = this.boxSize;
			return r;
		}

		/**
		 * UnsetOutline
		 */
		private void UnsetOutline()
		{
			TextMesh tm = GetComponent<TextMesh>();
			if (tm == null ||
			    this.renderer == null) {
				return ; // nothing to do
			}
			
			// Falls back to the current font's own material.
			this.renderer.material = tm.font.material;
		}
		
		/**
		 * SetOutlineText
		 */
		private void SetOutlineText(Color color, float fRatio)
		{
			TextMesh tm = GetComponent<TextMesh>();
			if (tm == null ||
			    this.renderer == null) {
				return ; // nothing to do
			}

			// The outline material is built once, cloned from the font material with the outline
			// shader, and reused with a new color and width on later calls.
			if( this.m_matOutline == null ) {
				Shader sh = Shader.Find(SHADER_OUTLINE);
				if( sh != null ) {
					this.m_matOutline = new Material(tm.font.material);
					this.m_matOutline.shader = sh;
				}
			}
			if( this.m_matOutline == null ) {
				return ; // no outline shader in the build: the font material stays
			}
			
			// The factor is 1 from size 20 up, else size/20, and is then multiplied by fRatio. For
			// example, size 10 with ratio 2 gives a width of 1.
			float fOutlineWidth = (tm.fontSize >= FONT_SIZE_MAX_OUTLINE) ?
				1.0f :
				(float)tm.fontSize / (float)FONT_SIZE_MAX_OUTLINE;
			
			float fWidth = fOutlineWidth * fRatio;

			// _Color2 and _Width are properties of the outline shader.
			this.m_matOutline.SetColor("_Color2", color);
			this.m_matOutline.SetFloat("_Width", fWidth);
			
			this.renderer.material = this.m_matOutline;
		}

		/**
		 * GetWordWrapText
		 */
		private string GetWordWrapText(string strTextSource, GUIStyle st)
		{
			bool bAbort;
			// Cutting is enabled, so only running out of lines aborts.
			return GetWordWrapText( strTextSource, st, true, out bAbort);
		}

		/**
		 * GetWordWrapFitText
		 */
		private string GetWordWrapFitText(string strTextSource, GUIStyle st,
		                                  out int nAutoFontSize)
		{
			// check whether the text fits without cutting
			bool bAbort;
			// Without cutting, a word wider than the box or too many lines aborts. If the base
			// size passes, it is kept as is.
			string strText = GetWordWrapText(strTextSource, st, false, out bAbort);
			if (!bAbort) {
				// text fitted
				nAutoFontSize = st.fontSize;
				return strText;
			}

			// dichotomic search
			GUIStyle st2 = new GUIStyle(st);
			int nMinSize = MIN_FONTSIZE;
			int nMaxSize = st.fontSize;
			// Searches between MIN_FONTSIZE and the failing base size. Example with base 20 where
			// sizes up to 13 fit: it tries 11 (fits), 15 (fails), 13 (fits) and 14 (fails). The
			// midpoint then equals the lower bound 13, which is returned with its text.
			int nSize = nMinSize + ((nMaxSize - nMinSize) >> 1);
			int nLastFit = nMinSize;
			
			strText = "";
			// The loop ends when the midpoint equals the lower bound, which it never measures; that
			// is done after it. If no size fits, the result is MIN_FONTSIZE with an empty string.
			while (nMinSize != nSize) {
				st2.fontSize = nSize;
				string strText2 = GetWordWrapText(strTextSource, st2, false, out bAbort);
				if (bAbort) {
					// too big
					nMaxSize = nSize;
				} else {
					// fit
					nMinSize = nLastFit = nSize;
					strText = strText2;
				}
				nSize = nMinSize + ((nMaxSize - nMinSize) >> 1);
			}
			// A base size of 3 skips the loop, since the first midpoint is already 2, and lands
			// here.
			if (nLastFit == MIN_FONTSIZE) {
				st2.fontSize = MIN_FONTSIZE;
				string strText2 = GetWordWrapText(strTextSource, st2, false, out bAbort);
				strText = bAbort ? "" : strText2;
			}
			nAutoFontSize = nLastFit;
			return strText;
		}


		/**
		 * GetWordWrapText
		 */
		private string GetWordWrapText(string strTextSource, GUIStyle st,
			bool bEnableCutWord, out bool bAbort)
		{
			Bounds box = Box;
			
			float fBoxWidth = box.size.x;
			float fBoxHeight = box.size.y;
			
			m_nLines = 0;
			// Lines allowed = box height divided by the height of "A", truncated, at least 1. For
			// example, height 5 with line height 2 allows 2 lines.
			m_nMaxLines = Mathf.Max(1, (int)(fBoxHeight / ((st.CalcSize(GUICONTENT_CALCHEIGHT)).y)));
			
			string strText = "";
			bAbort = false;

			// Each line feed starts a paragraph that adds at least one line, so empty paragraphs
			// become blank lines counted against the limit.
			string[] aszParagraphs = m_strInternalText.Split(SEP_PARAG);
			foreach (string strP in aszParagraphs) {
				string strLine = "";
				// Repeated spaces yield empty words, and each still adds a no-break space to the
				// line.
				string[] aszWords = strP.Split(SEP_WORD);

				int w = 0;
				while (w < aszWords.Length) {
					string strWord = aszWords[w];
					string strNewLine = strLine;
					if (strNewLine.Length > 0) {
						strNewLine += CHAR_SP;
					}
					strNewLine += strWord;
					
					// calc text size
					float fWidth = st.CalcSize (new GUIContent (strNewLine)).x;
					
					if (fWidth > fBoxWidth) {
						// boundary exceeded
						if (!bEnableCutWord && strLine.Length == 0) {
							bAbort = true;
							return strText;
						}
						
						// add subline; a word too long for an empty line adds no empty line before its cut
						if (strLine.Length > 0) {
							AddLine(ref strText, strLine, out bAbort);
						}
						if (bAbort) {
							return strText;
						}
						
						// check cutting of word
						if (bEnableCutWord) {
							// CutWord leaves a word that fits alone untouched, so the whole word
							// starts the new line. Otherwise, the word's last piece does.
							string unconsumed = strWord;
							
							CutWord(ref strText, ref unconsumed, st, fBoxWidth, out bAbort);
							if (bAbort) {
								return strText;
							}
							
							// set unconsumed char(s)
							strLine = unconsumed;
							
							// forward next word
							w++;
						} else {
							// retry with empty line
							strLine = "";
						}
					} else {
						// line fit - add word
						strLine = strNewLine;
						
						// forward next word
						w++;
					}
				}
				
				// add last subline
				AddLine(ref strText, strLine, out bAbort);
				if (bAbort) {
					return strText;
				}
			}
			return strText;
		}
		
		/**
		 * AddLine
		 */
		private void AddLine(ref string strText, string strLine, out bool bAbort)
		{
			// Refuses any line beyond m_nMaxLines and signals abort. Accepted lines are joined
			// with a line feed.
			if (m_nLines >= m_nMaxLines) {
				bAbort = true;
				return;
			}
			// add to main text
			if (strText.Length > 0) {
				strText += CHAR_LF;
			}
			strText += strLine;
			m_nLines++;
			bAbort = false;
			return;
		}

		/**
		 * CutWord
		 */
		private bool CutWord(ref string strText, ref string strWord,
		                     GUIStyle st, float fBoxWidth, out bool bAbort)
		{
			bAbort = false;

			// A word that fits the width is left for the caller, and false is returned.
			float fWidthWord = st.CalcSize (new GUIContent (strWord)).x;
			if (fWidthWord <= fBoxWidth) {
				// fit
				return false;
			}
			
			string strSubWord = "";
			// Greedy per character. When adding a character overflows, the pieces so far become a
			// line and that character starts the next one. Example: with a box three characters
			// wide, the word abcdefg yields lines abc and def and leaves g in strWord.
			foreach (char c in strWord) {
				string strSubWord2 = strSubWord + c;
				
				// calc text size
				float fWidthSubWord = st.CalcSize (new GUIContent (strSubWord2)).x;
				if (fWidthSubWord > fBoxWidth) {
					// boundary exceeded
					
					// add line
					AddLine(ref strText, strSubWord, out bAbort);
					if (bAbort) {
						return true;
					}
					
					// reset subword
					strSubWord = "" + c;
				} else {
					// fit : update subword
					strSubWord = strSubWord2;
				}
				strWord = strSubWord;
			}
			return true;
		}
		
		/**
		 * TextAnchorToVAlign
		 */
		private static TextAnchor TextAnchorToVAlign(TextAnchor nTextAnchor)
		{
			// Moves Upper and Lower anchors to the Middle anchor of the same column. Middle
			// anchors come back unchanged.
			TextAnchor r = nTextAnchor;
			switch(nTextAnchor) {
			case TextAnchor.LowerLeft:
			case TextAnchor.UpperLeft:
				r = TextAnchor.MiddleLeft;
				break;
			case TextAnchor.LowerRight:
			case TextAnchor.UpperRight:
				r = TextAnchor.MiddleRight;
				break;

			case TextAnchor.LowerCenter:
			case TextAnchor.UpperCenter:
				r = TextAnchor.MiddleCenter;
				break;
			}
			return r;
		}
		
		/**
		 * TextAnchorIsUpper
		 */
		private static bool TextAnchorIsUpper(TextAnchor nTextAnchor)
		{
			// Row tests for TextAnchor, one helper per row.
			return (nTextAnchor == TextAnchor.UpperLeft ||
					nTextAnchor == TextAnchor.UpperCenter ||
					nTextAnchor == TextAnchor.UpperRight);
		}

		/**
		 * TextAnchorIsLower
		 */
		private static bool TextAnchorIsLower(TextAnchor nTextAnchor)
		{
			return (nTextAnchor == TextAnchor.LowerLeft ||
					nTextAnchor == TextAnchor.LowerCenter ||
					nTextAnchor == TextAnchor.LowerRight);
		}
		
		/**
		 * TextAnchorIsMiddle
		 */
		private static bool TextAnchorIsMiddle(TextAnchor nTextAnchor)
		{
			return (nTextAnchor == TextAnchor.MiddleLeft ||
					nTextAnchor == TextAnchor.MiddleCenter ||
					nTextAnchor == TextAnchor.MiddleRight);
		}
	}
}
