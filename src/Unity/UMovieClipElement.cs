/*
 * Movie clip node that tracks a visibility flag and a color with offset, and pushes changes out
 * after the base LateUpdate. A change in visibility is passed to each direct child through
 * SetVisibility. A color or offset that differs from the stored last values triggers
 * SetRenderChangedForAncestor.
 */
using UnityEngine;

namespace MelviFen.Unity
{
	public class UMovieClipElement : UMovieClipBase
	{
		protected static readonly Color DEFAULT_COLOR = Color.white;
		protected static readonly Vector4 DEFAULT_OFFSET = Vector4.zero;
		protected const bool DEFAULT_VISIBLE = true;
		
		public bool m_Visible = DEFAULT_VISIBLE;
		public Color m_Color = DEFAULT_COLOR;
		public Vector4 m_ColorOffset = DEFAULT_OFFSET;
		public string tagInstance;
		
		/// <summary>
		/// Last-seen values used for change detection. The visibility copy is updated here, while
		/// the color copies change only through the Last* properties.
		/// </summary>
		protected bool m_bLastVisible = DEFAULT_VISIBLE;
		protected Color m_cLastColor = DEFAULT_COLOR;
		protected Vector4 m_vLastColorOffset = DEFAULT_OFFSET;
		protected Color m_cLastComputedColor = DEFAULT_COLOR;
		protected Vector4 m_vLastComputedColorOffset = DEFAULT_OFFSET;

		public Color Color {
			get { return this.m_Color; }
			set { this.m_Color = value; }
		}
		public Vector4 ColorOffset {
			get { return this.m_ColorOffset; }
			set { this.m_ColorOffset = value; }
		}
		public Color LastColor {
			get { return this.m_cLastColor; }
			set { this.m_cLastColor = value; }
		}
		public Vector4 LastColorOffset {
			get { return this.m_vLastColorOffset; }
			set { this.m_vLastColorOffset = value; }
		}
		public Color LastComputedColor {
			get { return this.m_cLastComputedColor; }
			set { this.m_cLastComputedColor = value; }
		}
		public Vector4 LastComputedColorOffset {
			get { return this.m_vLastComputedColorOffset; }
			set { this.m_vLastComputedColorOffset = value; }
		}

		/// <summary>
		/// Returns the UMovieClipBase on the first child transform only, or null when there are no
		/// children or that child has none.
		/// </summary>
		public UMovieClipBase GetChild()
		{
			if (this.transform.childCount < 1) {
				return null;
			}
			
			Transform child = this.transform.GetChild(0);
			return child.GetComponent<UMovieClipBase>();
		}
		
		protected void Awake()
		{
			// Since m_bLastVisible starts true, Awake pushes visibility to the children only when
			// m_Visible was already set false.
			base.Awake ();
			
			UpdateVisibilityChildren();
			UpdateColorChange();
		}
		
		protected void Update()
		{
			base.Update();
		}

		protected void LateUpdate()
		{
			base.LateUpdate();
			
			UpdateVisibilityChildren();
			UpdateColorChange();
		}

		protected void UpdateVisibilityChildren()
		{
			if (this.m_bLastVisible != this.m_Visible) {
				this.m_bLastVisible = this.m_Visible;
				
				foreach( Transform child in this.transform ) {
					SetVisibility( child.gameObject, this.m_Visible );
				}
			}
		}
		
		protected void UpdateColorChange()
		{
			// Compares each float exactly. This method does not update LastColor or
			// LastColorOffset, so the call repeats every LateUpdate until those are set to match.
			if (this.m_cLastColor.r != this.m_Color.r ||
			    this.m_cLastColor.g != this.m_Color.g ||
			    this.m_cLastColor.b != this.m_Color.b ||
			    this.m_cLastColor.a != this.m_Color.a ||
			    this.m_vLastColorOffset.x != this.m_ColorOffset.x ||
			    this.m_vLastColorOffset.y != this.m_ColorOffset.y ||
			    this.m_vLastColorOffset.z != this.m_ColorOffset.z ||
			    this.m_vLastColorOffset.w != this.m_ColorOffset.w) {
				SetRenderChangedForAncestor();
			}
		}
		
	}
}
