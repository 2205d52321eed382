/*
 * Base behaviour for movie clip nodes: each node keeps its own alpha, can run a timed fade in or
 * out, and takes part in a pass that multiplies colour and alpha down the object tree. Update runs
 * any fade, then LateUpdate compares the alpha with the last one applied and, if it differs,
 * stamps the current frame number into this node and its movie clip ancestors. ApplyColorEffect, a
 * static recursive walk from a given object, reads those stamps to choose which children to visit.
 * It caches each node's combined values and sends them to a sprite or text component only when
 * something changed.
 */
using UnityEngine;

namespace MelviFen.Unity
{
    public abstract class UMovieClipBase : MonoBehaviour
    {
        protected const float	DEFAULT_ALPHA = 1.0f;

        protected const string	SHADER_DEFAULT = "MovieClip/MCDefault";
        protected const string	SHADER_ADVCOLOR = "MovieClip/MCAdvancedColor";

        public float	m_Alpha = DEFAULT_ALPHA;
        /// <summary>
        /// Alpha last folded into LastComputedAlpha by ApplyColorEffect; a gap between it and
        /// m_Alpha is how a change is detected.
        /// </summary>
        protected float	m_fLastAlpha = DEFAULT_ALPHA;
        /// <summary>
        /// This node's alpha multiplied by its ancestors' alpha, reused on frames where neither
        /// changed.
        /// </summary>
        protected float m_fLastComputedAlpha = DEFAULT_ALPHA;

        /// <summary>
        /// Frame number on which this node or one of its descendants was marked as changed; -1
        /// matches no frame, so a new node starts unmarked.
        /// </summary>
        protected int	m_nRenderChanged = -1;
        protected float m_fFadeTimeElapsed;
        /// <summary>
        /// One duration serves both fade directions; zero means no fade is running.
        /// </summary>
        protected float m_fFadeTime = 0;
        protected bool  m_bFadeOut = false;
        protected bool  m_bFadeIn = false;

        protected UMovieClipBase()
        {
        }

        public bool	Visible
        {
            get { return gameObject.activeSelf; }
            set { SetVisibility(value);	}
        }

        public float	Alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = value;	}
        }

        public float	LastAlpha
        {
            get { return m_fLastAlpha; }
            set { m_fLastAlpha = value; }
        }

        public float	LastComputedAlpha
        {
            get { return m_fLastComputedAlpha; }
            set { m_fLastComputedAlpha = value; }
        }

        public bool	IsMovieClipRoot
        {
            get	{ return _IsMovieClipRoot(); }
        }

        /// <summary>
        /// Restarts a fade-out from the current alpha rather than from 1. From 0.5 over 2 s, alpha
        /// reaches 0 after 1 s, but the object stays active until the full 2 s have passed.
        /// </summary>
        public float	FadeOutTime
        {
            get	{ return m_fFadeTime; }
            set	{ m_fFadeTimeElapsed = 0.0f;
                m_fFadeTime = value;
                m_bFadeOut = true;
                m_bFadeIn = false;}
        }

        public float	FadeInTime
        {
            get	{ return m_fFadeTime; }
            // A fade-in always starts from fully transparent, whatever the alpha was before. A hidden
            // object is shown at once, as Update, which runs the fade, only reaches active objects.
            set	{ m_Alpha = 0.0f;
                m_fFadeTimeElapsed = 0.0f;
                m_fFadeTime = value;
                m_bFadeIn = true;
                m_bFadeOut = false;
                SetVisibility(true);}
        }

        protected void Awake()
        {
        }

        // Update is called once per frame
        protected void Update()
        {
            ComputeFade();
        }

        /// <summary>
        /// Runs after the Update calls of this frame, so a change made by ComputeFade is caught the
        /// same frame. While alpha differs from the last applied value, ancestors are stamped again
        /// on each frame.
        /// </summary>
        protected void	LateUpdate()
        {
            if (m_Alpha != m_fLastAlpha)
                SetRenderChangedForAncestor();
        }

        // return true if go is visible in his ancestors
        public bool CheckVisibility()
        {
            return this.gameObject.activeInHierarchy;
        }

        public void	SetOutlineText(bool bOutline)
        {
            SetOutlineText(bOutline, Color.black, 1.0f);
        }

        public void	SetOutlineText(bool bOutline, Color color, float fRatio)
        {
            foreach (UMovieClipText	mcText in GetComponentsInChildren<UMovieClipText>(true))
                mcText.SetOutlineText(bOutline, color, fRatio);
        }


        /// <summary>
        /// Moves alpha by deltaTime / m_fFadeTime per frame. With a 0.5 s fade and 0.1 s frames, a
        /// fade-in goes 0.2, 0.4 … and ends after about five frames.
        /// </summary>
        protected void	ComputeFade()
        {
            // A fade time of zero means no fade is running, which also keeps the divisions below
            // from being by zero.
            if (m_fFadeTime != 0.0f)
            {
                m_fFadeTimeElapsed += Time.deltaTime;
                if (m_bFadeOut)
                    m_Alpha = Mathf.Clamp(m_Alpha - (Time.deltaTime/m_fFadeTime), 0.0f, 1.0f);

                else if (m_bFadeIn)
                    m_Alpha = Mathf.Clamp(m_Alpha + (Time.deltaTime/m_fFadeTime), 0.0f, 1.0f);

                // At the end the object is shown or hidden and alpha is reset to 1, even after a
                // fade-out, so a hidden clip comes back at full alpha when it is shown again.
                if (m_fFadeTimeElapsed >= m_fFadeTime)
                {
                    if (m_bFadeIn)  this.SetVisibility(true);
                    else            this.SetVisibility(false);

                    m_fFadeTime = 0.0f;
                    m_fFadeTimeElapsed = 0.0f;
                    m_Alpha = DEFAULT_ALPHA;
                    m_bFadeIn = false;
                    m_bFadeOut = false;
                }
            }
        }

        /// <summary>
        /// Does nothing when go is null or has no movie clip component; otherwise this is the same
        /// as setting FadeOutTime on it.
        /// </summary>
        protected static void	FadeOut(GameObject go, float time)
        {
            if (go == null) return;
            var mcChild = go.GetComponent<UMovieClipBase>();
            if (mcChild == null) return;
            mcChild.FadeOutTime = time;
        }

        protected static void	FadeIn(GameObject go, float time)
        {
            if (go == null) return;
            var mcChild = go.GetComponent<UMovieClipBase>();
            if (mcChild == null) return;
            mcChild.FadeInTime = time;
        }

        // Ends a fade still running on go, so that its end no longer shows or hides it; alpha goes
        // back to 1 as when a fade ends.
        protected static void	StopFade(GameObject go)
        {
            if (go == null) return;
            var mcChild = go.GetComponent<UMovieClipBase>();
            if (mcChild == null || mcChild.m_fFadeTime == 0.0f) return;
            mcChild.m_fFadeTime = 0.0f;
            mcChild.m_fFadeTimeElapsed = 0.0f;
            mcChild.m_Alpha = DEFAULT_ALPHA;
            mcChild.m_bFadeIn = false;
            mcChild.m_bFadeOut = false;
        }

        /// <summary>
        /// Hiding an object this way also stops its Update, so any fade running on it pauses until
        /// it is active again.
        /// </summary>
        protected static void	SetVisibility(GameObject go, bool bVisible)
        {
            go.SetActive(bVisible);
        }

        protected void SetVisibility(bool bVisible)
        {
            this.gameObject.SetActive(bVisible);
        }

        /// <summary>
        /// A root is a movie clip whose parent is missing or is not a movie clip element, so an
        /// upward walk ends there.
        /// </summary>
        protected bool  _IsMovieClipRoot()
        {
            // not a movie clip
            if (GetComponent<UMovieClip>() == null)
                return false;

            Transform	parent = transform.parent;

            return parent == null || parent.GetComponent<UMovieClipElement>() == null;
        }

        /// <summary>
        /// Walks up from this node, including it, and stamps each movie clip component it meets
        /// with the current frame. Objects with no such component are passed over. The walk stops
        /// at a movie clip root, at a node already stamped this frame (its ancestors were stamped
        /// then too), or at the top of the tree.
        /// </summary>
        protected void	SetRenderChangedForAncestor()
        {
            if (m_nRenderChanged == Time.frameCount) // le parent a déjà ete notifié des le depart, pas besoin de remonter encore plus
                return;

            bool bSetRenderChangedRoot;
            Transform	parent = transform;
            do
            {
                bSetRenderChangedRoot = false;
                UMovieClipBase	mcParent = parent.GetComponent<UMovieClipBase>();
                if (mcParent != null)
                {
                    if (mcParent.m_nRenderChanged != Time.frameCount)
                    {
                        mcParent.m_nRenderChanged = Time.frameCount;
                        bSetRenderChangedRoot = mcParent.IsMovieClipRoot;
                    }
                    else
                        bSetRenderChangedRoot = true;
                }
                parent = parent.parent;
            } while (!bSetRenderChangedRoot && parent != null);
        }

        /// <summary>
        /// Recursive. Colour is the parent colour times the element colour. The offset is the
        /// element offset scaled by the parent colour, plus the parent offset. For example, parent
        /// colour 0.5, element offset 0.2 and parent offset 0.1 give 0.2. Alpha is the parent alpha
        /// times this alpha, so 0.5 × 0.8 gives 0.4. Each value is recomputed only if the parent's
        /// changed or the node's own value differs from its last one; otherwise the cached result
        /// is used.
        /// </summary>
        protected static void	ApplyColorEffect(GameObject go, bool bColorChanged, Color colorParent, Vector4 vColorOffsetParent, bool bAlphaChanged, float fAlphaParent)
        {
            Color	color;
            Vector4	vColorOffset;

            UMovieClipBase		mc = go.GetComponent<UMovieClipBase>();
            UMovieClipElement	mce = go.GetComponent<UMovieClipElement>();
            if (mce != null)
            {
                if (bColorChanged || mce.LastColor != mce.Color || mce.LastColorOffset != mce.ColorOffset)
                {
                    color = colorParent * mce.Color;
                    vColorOffset = Vector4.Scale(mce.ColorOffset, colorParent) + vColorOffsetParent;
                    mce.LastComputedColor = color;
                    mce.LastComputedColorOffset = vColorOffset;
                    mce.LastColor = mce.Color;
                    mce.LastColorOffset = mce.ColorOffset;
                    // Once set, the flag stays true for the whole subtree below, which forces
                    // every descendant to recompute from the new parent colour.
                    bColorChanged = true;
                }
                else
                {
                    color = mce.LastComputedColor;
                    vColorOffset = mce.LastComputedColorOffset;
                }
            }
            else
            {
                color = colorParent;
                vColorOffset = vColorOffsetParent;
            }

            float	fAlpha;
            if (mc != null)
            {
                if (bAlphaChanged || mc.LastAlpha != mc.Alpha)
                {
                    fAlpha = fAlphaParent * mc.Alpha;
                    mc.LastComputedAlpha = fAlpha;
                    mc.LastAlpha = mc.Alpha;
                    bAlphaChanged = true;
                }
                else
                    fAlpha = mc.LastComputedAlpha;
            }
            else
                fAlpha = fAlphaParent;

            if (bColorChanged || bAlphaChanged)
            {
                // The sprite component is preferred; the text component is used only when no
                // sprite is found.
                if (go.renderer != null && go.renderer.material != null)
                {
                    var	mcSprite = go.GetComponent<UMovieClipSprite>();
                    if (mcSprite != null)
                        mcSprite.SetColorModifiers(fAlpha, color, vColorOffset);
                    else
                    {
                        var mcText = go.GetComponent<UMovieClipText>();
                        if (mcText != null)
                            mcText.SetColorModifiers(fAlpha, color, vColorOffset);
                    }
                }
            }

            foreach (Transform transformChild in go.transform)
            {
                UMovieClipBase	mcChild = transformChild.GetComponent<UMovieClipBase>();
                // A child is visited if something changed at this level, if it has no movie clip
                // component and so carries no stamp, or if it was stamped this frame. Other
                // subtrees are skipped.
                if (bColorChanged || bAlphaChanged || mcChild == null || mcChild.m_nRenderChanged == Time.frameCount)
                    ApplyColorEffect(transformChild.gameObject, bColorChanged, color, vColorOffset, bAlphaChanged, fAlpha);
            }
        }
    }
}
