/*
 * Drives a movie-clip GameObject: named states pick which layer/element children are shown, its
 * default Animation clip is played, stopped, rewound or set by normalized time, and nested clips
 * are found by element tag or name. Init parses the states strings, lists two-level element paths
 * and groups them by tag, sharing the result through a static cache keyed by modelName. Awake
 * initializes, applies the default state and registers root clips with a list on the main camera.
 * Update and LateUpdate then apply inspector edits, wrap-mode changes, time targets and deferred
 * stops. Play, Stop and Rewind on a clip with states, and time calls on a clip without its own
 * animation, go to the clips nested in its current state's elements.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelviFen.Unity {
	public class UMovieClip : UMovieClipBase
	{
    /// <summary>
    /// Filters combined by the Find methods: OnlyOneResult ends the walk once the result list is
    /// non-empty, OnlyVisible keeps clips passing CheckVisibility, and OnlyActive keeps clips whose
    /// own GameObject is active (activeSelf, not the whole hierarchy).
    /// </summary>
    [Flags]
    private enum FindFlags {
      None = 0,
      OnlyOneResult = 1,
      OnlyVisible = 2,
      OnlyActive = 4
    }
    
		private const short LOOP_PLAY = 0;
		private const short ONCE_PLAY = 1;
		private const short NORMAL_SPEED = 1;
		private const short REVERSE_SPEED = -1;
		private const short PAUSE_SPEED = 0;
		
    /// <summary>
    /// Normalized clip length: times and targets are fractions of one pass, and Update keeps the
    /// current time in [0, 1) with a modulo by this value.
    /// </summary>
    private const float TOTAL_ANIMATION_TIME = 1.0f;
		/// <summary>
		/// Divisor for the target tolerance: precision is 1 / (clip length × 14) in normalized
		/// units, so a 2-second clip gets 1/28, about 0.036.
		/// </summary>
		private const float ANIMATION_THRESHOLD = 14.0f;
		/// <summary>
		/// Written instead of a requested time of exactly 1.0, because Update's 1.0 % 1 would read
		/// back as 0.
		/// </summary>
		private const float MAX_ANIMATION = 0.999f;
		
		/// <summary>
		/// When non-empty, clips sharing this name reuse the parsed states, element paths and tag
		/// map built by whichever of them initializes first, so their hierarchies have to match.
		/// </summary>
		public string modelName;
		public string[] states;// e.g. stateName:elementPath1;elementPath2
		
    [Obsolete("use SetState() instead")]
    public string state;// to set current state in the inspector
    
    /// <summary>
    /// Tolerance in normalized time used by HasReachedTarget; set in InitAnimation.
    /// </summary>
    private float m_fAnimationPrecision;
    
    private class StateElementPath
    {
      public string name;
      public string[] elementPaths;
    };
    /// <summary>
    /// Parsed form of states, indexed like the states array; m_nStateNum indexes it and stays -1
    /// until a valid state has been applied.
    /// </summary>
    private StateElementPath[] m_stateElementPaths;
    private int m_nStateNum = -1;
       
    private bool m_bInitialized = false;
    private class ClipModel {
      public StateElementPath[] states;
      public string[] elements;
      public Dictionary<string, string[]> tags;
    };
    private ClipModel m_model;
    /// <summary>
    /// Static, so it is shared by every instance and outlives any single clip; the first clip to
    /// initialize with a given modelName fills the entry.
    /// </summary>
    private static Dictionary<string, ClipModel> m_models = new Dictionary<string, ClipModel>();
    
    /// <summary>
    /// Last state string applied; Update compares the public state field against it to detect
    /// edits.
    /// </summary>
    private string m_strLastState = null;
    /// <summary>
    /// Paths of the form "layer/element" for every grandchild of this clip, in hierarchy order.
    /// </summary>
    private string[] m_elemPaths = null;
		/// <summary>
		/// Maps an element's tagInstance to the element paths carrying that tag.
		/// </summary>
		private Dictionary<string, string[]> m_tagPaths = null;
			
    private bool m_bAnimated = false;
    /// <summary>
    /// Normalized time of the default clip in [0, 1), copied from the AnimationState each Update; a
    /// serialized nonzero value is instead pushed into the animation on the first Update.
    /// </summary>
    private float m_fCurrentNormalizedTime;
    private bool m_bFirstUpdate = true;
    /// <summary>
    /// Normalized time at which a Once clip pauses; -1 means no target is set.
    /// </summary>
    private float m_fNormalizedTimeTarget = -1;

    private AnimationState m_animationState;
		/// <summary>
		/// Set by Stop and consumed in LateUpdate, which calls animation.Stop; Play clears it, so a
		/// Play later in the same frame cancels the pending stop.
		/// </summary>
		private bool m_bStopRequest = false;

    /// <summary>
    /// Last requested wrap mode, whether it covered children, the Animation components it was
    /// written to, and a flag telling Update to re-apply the current state.
    /// </summary>
    private WrapMode m_nWrapMode;
    private bool m_bWrapModeRecurse;
    private Animation[] m_animWrapModeList = null;
    private bool m_bWrapModeChanged = false;
    
    /// <summary>
    /// One result buffer for all instances; each Find clears it before searching, and
    /// FoundOneResult or FoundAllResults copies it out and clears it again.
    /// </summary>
    private static List<UMovieClipBase> m_mcFindResults = new List<UMovieClipBase>();
    
    private delegate void MovieClipElementDelegate( UMovieClipElement mcElem );
    private delegate void MovieClipDelegate( UMovieClip mc );
    
    public int NbStates
    {
      get
      {
        return (states == null) ? 0 : states.Length;
      }
    }
    
    public int CurrentState
    {
      get
      {
        return m_nStateNum;
      }
    }
    
    public string CurrentStateName
    {
      get
      {
        return (m_stateElementPaths == null || m_nStateNum < 0 || m_nStateNum >= m_stateElementPaths.Length) ?
          "" :
          m_stateElementPaths[m_nStateNum].name;
      }
    }
		
		
    void Awake()
    {
      base.Awake();

      // Init must come before SetDefaultState, which needs the parsed states.
      Init();
      SetDefaultState();

      // Only root clips register with the UMovieClipList on the main camera, added on demand; the
      // Contains check keeps an instance from being listed twice.
      if ( IsMovieClipRoot )
      {
        Camera maincam = Camera.main;
        if ( maincam != null ) {
          // create MovieClipList if necessary
          UMovieClipList mcl = maincam.GetComponent<UMovieClipList>();
          if ( mcl == null ) {
            mcl = maincam.gameObject.AddComponent<UMovieClipList>();
          }
          
          // add myself to the list
          if ( !mcl.Data.Contains( this ) ) {
            mcl.Data.Add( this );
          }
        }        
      }
    }

    void OnDestroy()
    {
      // remove movie clip from the list
      Camera maincam = Camera.main;
      if ( maincam != null ) {
        UMovieClipList mcl = maincam.GetComponent<UMovieClipList>();
        if ( mcl != null && mcl.Data.Contains( this ) ) {
          mcl.Data.Remove( this );
        }
      }      
    }
		
    void Update()
    {
      base.Update();

      // Picks up edits to the public state field; after a successful change SetState_ writes the
      // state's name back, so typing "1" is replaced by the name of state 1 and is applied only
      // once.
      if ( state != m_strLastState )
      {
        SetState( state );
        m_strLastState = state;
      }
      
      if ( m_bWrapModeChanged ) {
        // Forcing the current state runs SetState_ to its end, where RestoreWrapMode rewrites the
        // stored wrap mode; without bForce the same-state check would return early.
        SetState( m_nStateNum, true ); // force
        m_bWrapModeChanged = false;
      }
			
			if ( m_bAnimated && m_animationState != null )
			{
        if ( m_bFirstUpdate && m_fCurrentNormalizedTime != 0.0f )// if graphic with time set has been serialized, set right time at first update call
        {
          m_animationState.normalizedTime = m_fCurrentNormalizedTime;
        }
        else
        {
          // From then on the animation is the source of the time; the modulo maps a looping value
          // such as 1.25 to 0.25.
          m_fCurrentNormalizedTime = m_animationState.normalizedTime % TOTAL_ANIMATION_TIME;
        }

        CheckAnimationStatus();
      }

      m_bFirstUpdate = false;
    }
		
		void LateUpdate()
		{
      base.LateUpdate();
      
			// Stop only raises the flag; the Animation is stopped here, after every Update of the
			// frame, and only if no Play cleared the flag meanwhile.
			if(m_bStopRequest)
			{
				if(m_bAnimated)
				{
					animation.Stop();
				}
				m_bStopRequest = false;
			}
		}
    
    public void OnPreRender()
    {
      if ( IsMovieClipRoot )
      {
        UMovieClipBase.ApplyColorEffect( gameObject, false, Color.white, Vector4.zero, false, 1 );
      }
    }

		/// <summary>
		/// The parameterless wrappers act on this clip only (bRecursive false).
		/// </summary>
		public void Play()
		{
			Play(false);
		}
		
		public void Stop()
		{
			Stop(false);
		}
		
		public void Rewind()
		{
			Rewind(false);
		}
		
    public void SetWrapMode( WrapMode mode )
    {
     SetWrapMode(mode, false);
    }

		public void SetTimeTarget(float time)
		{
			SetTimeTarget(time, false);
		}
		
		public void SetAnimationTime(float time)
		{
			SetAnimationTime(time, false);
		}
		
		/// <summary>
		/// With states, this clip's own animation is left untouched and Play goes to each
		/// UMovieClip nested under the current state's elements; otherwise it restarts the default
		/// clip at normal speed, drops any time target and cancels a pending stop.
		/// </summary>
		public void Play( bool bRecursive ) {
      Init();
      
      if ( HasStates() )
      {
				MovieClipDelegate d = delegate( UMovieClip mc ) {
					mc.Play( bRecursive );
				};
        CallDelegateCurrentStateClips( d );
      }
      else
      {
        if ( m_bAnimated )
  			{
  				m_bStopRequest = false;
  				m_animationState.speed = NORMAL_SPEED;
          m_fNormalizedTimeTarget = -1;
  				animation.Play();
  			}
  			    
        if ( bRecursive ) PlayRecursive( gameObject );
      }
		}
		
		/// <summary>
		/// Rewinds and pauses at once, but the actual Animation.Stop waits for LateUpdate through
		/// m_bStopRequest; a clip with states forwards the call as Play does.
		/// </summary>
		public void Stop( bool bRecursive ) {
      Init();
      
      if ( HasStates() )
      {
				MovieClipDelegate d = delegate( UMovieClip mc ) {
					mc.Stop( bRecursive );
				};
        CallDelegateCurrentStateClips( d );
      }
      else
      {
        if ( m_bAnimated )
  			{
  				m_bStopRequest = true;
  				animation.Rewind();
  				m_animationState.speed = PAUSE_SPEED;
          m_fNormalizedTimeTarget = -1;
        }
  			
        if ( bRecursive ) StopRecursive( gameObject );
      }
		}
		
		/// <summary>
		/// Returns to time 0; the speed goes back to normal only when no stop is pending, so a
		/// Rewind after Stop leaves the clip paused.
		/// </summary>
		public void Rewind( bool bRecursive ) {
      Init();
      
      if ( HasStates() )
      {
				MovieClipDelegate d = delegate( UMovieClip mc ) {
					mc.Rewind( bRecursive );
				};
        CallDelegateCurrentStateClips( d );
      }
      else
      {
        if ( m_bAnimated )
  			{ 				
  				animation.Rewind();
  				if ( !m_bStopRequest )
  				{
  					m_animationState.speed = NORMAL_SPEED;
            m_fNormalizedTimeTarget = -1;
  				}
  				m_fCurrentNormalizedTime = 0.0f;
  			}
        
  			if ( bRecursive ) RewindRecursive( gameObject );
      }
		}
		
    /// <summary>
    /// The public form includes inactive children.
    /// </summary>
    public void SetWrapMode( WrapMode mode, bool bRecursive ) {
      SetWrapMode( mode, bRecursive, true ); // default: Include Inactive
    }
    
    private void SetWrapMode( WrapMode mode, bool bRecursive, bool bIncludeInactive ) {
      Init();
      
      // When inactive objects are excluded, an inactive clip keeps its previous wrap mode and
      // records nothing.
      if ( !bIncludeInactive && !gameObject.activeSelf ) return; // Do not include inactive gameobjects
      
      // Set new wrap mode and flags
      m_nWrapMode = mode;
      m_bWrapModeRecurse = bRecursive;
      m_bWrapModeChanged = true;
      
      if ( bRecursive ) {
        // GetComponentsInChildren also returns this object's own Animation, so the recursive path
        // covers the clip itself.
        Animation[] anims = GetComponentsInChildren<Animation>( bIncludeInactive );
        foreach ( Animation anim in anims ) {
          anim.wrapMode = mode;
        }
        
        // Store for restoring wrap mode on state changes
        m_animWrapModeList = anims;
      } else {
        if ( animation != null ) {
          animation.wrapMode = mode;
          
          // Store for restoring wrap mode on state changes
          m_animWrapModeList = new Animation[] { animation };
        }
      }
    }
    
    /// <summary>
    /// Re-applies the remembered mode; WrapMode.Default, the field's initial value, means none was
    /// set, so an explicit request for Default is never restored.
    /// </summary>
    private void RestoreWrapMode() {
      // If wrap mode has been set once
      if ( ( m_nWrapMode != WrapMode.Default ) && ( m_animWrapModeList != null ) ) {
        foreach ( Animation anim in m_animWrapModeList ) {
          anim.wrapMode = m_nWrapMode;
        }
      }
    }
		
		[Obsolete("use SetWrapMode(WrapMode.Loop) instead")]
		public void SetAnimationLoop()
		{
      SetWrapMode( WrapMode.Loop, false );

		}
		
		[Obsolete("use SetWrapMode(WrapMode.Once) instead")]
		public void SetAnimationOnce()
		{
      SetWrapMode( WrapMode.Once, false );
		}
				
		public void SetTimeTarget(float time, bool bRecursive)
		{
      Init();
      
			if(m_bAnimated)
			{
        if(time != m_fNormalizedTimeTarget)
        {
          // A target of exactly 1.0 is kept because the modulo would turn it into 0; other values
          // wrap, so 1.25 becomes 0.25.
          if(time == TOTAL_ANIMATION_TIME)
          {
            m_fNormalizedTimeTarget = time;
          }
          else
          {
            m_fNormalizedTimeTarget = time % TOTAL_ANIMATION_TIME;
          }
				
          // Direction compares the current time with the unwrapped argument: at 0.6, a target of
          // 0.3 plays backwards at speed -1 and 0.8 plays forwards; the pause itself happens in
          // CheckAnimationStatus and only for WrapMode.Once.
          if(m_fCurrentNormalizedTime > time)
          {
            SetAnimationSpeed(REVERSE_SPEED);
          }
          else
          {
            SetAnimationSpeed(NORMAL_SPEED);
          }
				
          if ( bRecursive ) SetTimeTargetRecursive( gameObject, time );
        }
			}
      else
      {
        // A clip without its own animation passes the target to the clips of its current state, or
        // to none if it has no states.
        MovieClipDelegate d = delegate( UMovieClip mc ) {
          mc.SetTimeTarget( time, bRecursive );
        };
        CallDelegateCurrentStateClips( d );
      }
		}
		
		public void SetAnimationTime(float time, bool bRecursive)
		{
      Init();
      
			if(m_bAnimated)
			{
				// Starts the clip if it is stopped; the time is then written and the speed set to
				// 0, so the clip holds that frame.
				if(!animation.isPlaying)
				{
					animation.Play();
				}
			
        // 1.0 is written as 0.999 so the clip shows its end rather than wrapping to 0 in Update.
        if(time == TOTAL_ANIMATION_TIME)
        {
          m_animationState.normalizedTime = MAX_ANIMATION;
        }
        else
        {
          m_animationState.normalizedTime = time;
        }
        
        // A manual time cancels any pending target.
        m_fNormalizedTimeTarget = -1;
        m_fCurrentNormalizedTime = m_animationState.normalizedTime;
        SetAnimationSpeed(PAUSE_SPEED);
			
        if ( bRecursive ) SetAnimationTimeRecursive( gameObject, time );
			}
      else
      {
        MovieClipDelegate d = delegate( UMovieClip mc ) {
          mc.SetAnimationTime( time, bRecursive );
        };
        CallDelegateCurrentStateClips( d );
      }
		}
    
    /// <summary>
    /// Writes the speed only when it differs from the current one.
    /// </summary>
    private void SetAnimationSpeed(short speed)
    {
      if(speed != m_animationState.speed)
      {
        m_animationState.speed = speed;
      }
    }
    
    /// <summary>
    /// Pauses on reaching the target, but only in WrapMode.Once, while moving and with a target
    /// set; under other wrap modes the clip runs past targets.
    /// </summary>
    private void CheckAnimationStatus()
    {
      if ( animation.wrapMode == WrapMode.Once && m_animationState.speed != PAUSE_SPEED && m_fNormalizedTimeTarget >= 0 && HasReachedTarget() )
      {
        SetAnimationSpeed(PAUSE_SPEED);
      }
    }
		
    /// <summary>
    /// The target counts as reached within m_fAnimationPrecision in the direction of travel: moving
    /// forward with precision 0.036, a current time of 0.47 reaches a target of 0.5 because 0.47 +
    /// 0.036 ≥ 0.5; at speed 0 it is never reached.
    /// </summary>
    private bool HasReachedTarget()
    {
      if((m_animationState.speed > 0 && m_fCurrentNormalizedTime + m_fAnimationPrecision >= m_fNormalizedTimeTarget) ||
         (m_animationState.speed < 0 && m_fCurrentNormalizedTime - m_fAnimationPrecision <= m_fNormalizedTimeTarget))
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    public void SetState( int nStateNum )
    {
      SetState_( nStateNum, 0, false );  
    }

    public void SetState( int nStateNum, bool bForce )
    {
      SetState_( nStateNum, 0, bForce );
    }

    public void SetStateWithFade( int nStateNum, float time )
    {
      SetState_( nStateNum, time, false );
    }

    public void SetStateWithFade( string strStateName, float time )
    {
      Init();
      
      // An unknown name resolves to -1, which SetState_ ignores.
      int nStateNum = GetStateNumFromName( strStateName );
      SetState_( nStateNum, time, false );
    }

    public void SetState( string strStateName )
    {
      Init();
      
      int nStateNum = GetStateNumFromName( strStateName );
      SetState_( nStateNum, 0, false );
    }
    
    /// <summary>
    /// Each argument is an int index or a state name: the first sets this clip, the next sets the
    /// clips nested in that state's elements, and so on down; SetStateList("on", 2) sets this clip
    /// to "on" and each clip directly under its elements to state 2.
    /// </summary>
    public void SetStateList( params object[] args )
    {
      Init();
      
      SetStateList_( args, 0 );
    }
		
		/// <summary>
		/// Searches this clip's cached tag map, then its nested clips; the result is the child clip
		/// of the first matching element, or null.
		/// </summary>
		public UMovieClipBase FindByTag( string strTag ) {
      m_mcFindResults.Clear();
      FindByTag( this, strTag, FindFlags.OnlyOneResult, m_mcFindResults );
      return FoundOneResult( m_mcFindResults );
		}
		
		public UMovieClipBase[] FindAllByTag( string strTag ) {
      m_mcFindResults.Clear();
			FindByTag( this, strTag, FindFlags.None, m_mcFindResults );
      return FoundAllResults( m_mcFindResults );
		}

		/// <summary>
		/// Depth-first name search that also tests this clip itself, so a clip whose own name
		/// matches returns itself.
		/// </summary>
		public UMovieClipBase FindByName( string strName ) {
		  m_mcFindResults.Clear();
			FindByName( gameObject, strName, FindFlags.OnlyOneResult, m_mcFindResults );
      return FoundOneResult( m_mcFindResults );
		}
		
		public UMovieClipBase[] FindAllByName( string strName ) {
      m_mcFindResults.Clear();
			FindByName( gameObject, strName, FindFlags.None, m_mcFindResults );
      return FoundAllResults( m_mcFindResults );
		}

		/// <summary>
		/// The Visible and Active variants only add the matching filter flag to the same searches.
		/// </summary>
		public UMovieClipBase FindVisibleByTag( string strTag ) {
      m_mcFindResults.Clear();
      FindByTag( this, strTag, FindFlags.OnlyOneResult | FindFlags.OnlyVisible, m_mcFindResults );
      return FoundOneResult( m_mcFindResults );
		}
		
		public UMovieClipBase[] FindAllVisibleByTag( string strTag ) {
      m_mcFindResults.Clear();
			FindByTag( this, strTag, FindFlags.OnlyVisible, m_mcFindResults );
      return FoundAllResults( m_mcFindResults );
		}

		public UMovieClipBase FindVisibleByName( string strName ) {
		  m_mcFindResults.Clear();
			FindByName( gameObject, strName, FindFlags.OnlyOneResult | FindFlags.OnlyVisible, m_mcFindResults );
      return FoundOneResult( m_mcFindResults );
		}
		
		public UMovieClipBase[] FindAllVisibleByName( string strName ) {
      m_mcFindResults.Clear();
			FindByName( gameObject, strName, FindFlags.OnlyVisible, m_mcFindResults );
      return FoundAllResults( m_mcFindResults );
		}

		public UMovieClipBase FindActiveByTag( string strTag ) {
      m_mcFindResults.Clear();
      FindByTag( this, strTag, FindFlags.OnlyOneResult | FindFlags.OnlyActive, m_mcFindResults );
      return FoundOneResult( m_mcFindResults );
		}
		
		public UMovieClipBase[] FindAllActiveByTag( string strTag ) {
      m_mcFindResults.Clear();
			FindByTag( this, strTag, FindFlags.OnlyActive, m_mcFindResults );
      return FoundAllResults( m_mcFindResults );
		}

		public UMovieClipBase FindActiveByName( string strName ) {
		  m_mcFindResults.Clear();
			FindByName( gameObject, strName, FindFlags.OnlyOneResult | FindFlags.OnlyActive, m_mcFindResults );
      return FoundOneResult( m_mcFindResults );
		}
		
		public UMovieClipBase[] FindAllActiveByName( string strName ) {
      m_mcFindResults.Clear();
			FindByName( gameObject, strName, FindFlags.OnlyActive, m_mcFindResults );
      return FoundAllResults( m_mcFindResults );
		}
		
		/// <summary>
		/// Looks only among direct children; returns null when the child or its UMovieClipLayer is
		/// missing.
		/// </summary>
		public UMovieClipLayer GetLayer( string strName ) {
		  Transform child = transform.FindChild( strName );
		  if ( child == null ) return null;
		  return child.GetComponent<UMovieClipLayer>();
		}
    
    /// <summary>
    /// Runs once per instance; the playback and state methods call it, so they work even before
    /// this clip's Awake, and the model lookup must precede the Init steps that read the cache.
    /// </summary>
    private void Init()
    {
      if ( m_bInitialized ) return;

      if ( !string.IsNullOrEmpty( modelName ) )
      {
        // create model if needed
        if ( !m_models.TryGetValue( modelName, out m_model ) )
        {
          m_model = new ClipModel();
          m_models.Add( modelName, m_model );
        }
      }
      
      // Element paths must exist before tags are grouped from them.
      InitStateElements();
      InitElementPaths();
      InitTagElements();
      InitAnimation();
      
      m_bInitialized = true;
    }

    private void InitAnimation()
		{
			// Only the component's default clip is tracked; without one, m_bAnimated stays false.
			if(animation != null && animation.clip != null)
      {
			  m_animationState = animation[animation.clip.name];
			  m_bAnimated = (m_animationState != null);
        m_fAnimationPrecision = 1.0f / (animation.clip.length * ANIMATION_THRESHOLD);
      }
		}
    
    private void InitStateElements()
    {
      // Reuses the model's parsed states when present; otherwise parses them and stores them in
      // the model.
      m_stateElementPaths = m_model != null ? m_model.states : null;
      if ( m_stateElementPaths == null ) // create
      {
        int nStates = ( states != null ) ? states.Length : 0;
        m_stateElementPaths = new StateElementPath[nStates];
        
        // e.g state: "light_on", "light_off:element1;element2"
        for ( int i = 0; i < nStates; ++i )
        {
          StateElementPath sep = new StateElementPath();
          // An entry without ':', or one ending in ':', is a state of that name with an empty list of paths.
          string[] stateSetup = states[i].Split( new char[] { ':' } );
          // "light_off:element1;element2" gives the name light_off with paths element1 and
          // element2; text after a second ':' is dropped.
          string name = stateSetup[0];
          string elements = ( stateSetup.Length > 1 ) ? stateSetup[1] : null;
          sep.name = name;
          sep.elementPaths = string.IsNullOrEmpty( elements ) ? new string[0] : elements.Split( new char[] { ';' } );
          m_stateElementPaths[i] = sep;
        }
        if ( m_model != null ) {
          m_model.states = m_stateElementPaths;
        }
      }
    }
    
    private void InitElementPaths()
    {
      m_elemPaths = m_model != null ? m_model.elements : null;
      if ( m_elemPaths == null ) // create
      {
        List<string> paths = new List<string>();
        // Two levels only: each direct child is a layer and each of its children an element,
        // giving paths like "bg/sky"; deeper objects are not listed.
        foreach ( Transform layer in transform ) {
          foreach ( Transform movieclipElem in layer.transform ) {
            string strPath = layer.name + "/" + movieclipElem.name;
            paths.Add( strPath );            
          }
        }
        m_elemPaths = paths.ToArray();
        if ( m_model != null ) {
          m_model.elements = m_elemPaths;
        }
      }
    }
		
    private void InitTagElements()
    {
      m_tagPaths = m_model != null ? m_model.tags : null;
      // Elements without a UMovieClipElement or with an empty tagInstance are left out; several
      // elements may share one tag.
      if ( m_tagPaths == null && m_elemPaths != null ) {
        Dictionary<string, List<string>> listsByTag = new Dictionary<string, List<string>>();
                
        foreach ( string elemPath in m_elemPaths ) {
          Transform elemTransform = transform.Find( elemPath );
          if ( elemTransform != null ) {
            UMovieClipElement mcElem = elemTransform.GetComponent<UMovieClipElement>();
            if ( mcElem != null && !string.IsNullOrEmpty( mcElem.tagInstance ) ) {
              List<string> list;
              if ( !listsByTag.TryGetValue( mcElem.tagInstance, out list ) ) {
                list = new List<string>();
                listsByTag.Add( mcElem.tagInstance, list );
              }
              list.Add( elemPath );
            }
          }
        }
        
        m_tagPaths = new Dictionary<string, string[]>();
        foreach ( KeyValuePair<string, List<string>> kv in listsByTag ) {
          m_tagPaths.Add( kv.Key, kv.Value.ToArray() );
        }
        if ( m_model != null ) {
          m_model.tags = m_tagPaths;
        }
      }
    }
    
    /// Sets the default state if m_nStateNum tells us we have yet to set the state of the current clip.
    private void SetDefaultState()
    {
      // A state already applied before this runs is kept.
      if ( m_nStateNum >= 0 ) return;
      
      if ( !string.IsNullOrEmpty( state ) )
      {
        SetState( state );
      }
      else
      {
        // With no states defined, index 0 is out of range and nothing changes.
        SetState( 0 );
      }
    }

    /// Returns true if this clip has defined states
    private bool HasStates()
    {
      return ( m_stateElementPaths != null && m_stateElementPaths.Length > 0 );
    }
    
    private void SetStateList_( object[] states, int nStart )
    {
      Init();
      
      if ( nStart >= states.Length ) return;
      
      // Set this movieclip
      object state = states[nStart];
      // An argument that is neither an int nor a known name gives -1, which SetState ignores, but
      // the rest of the list is still passed down.
      int nStateNum = GetStateNumFromObject( state );
      SetState( nStateNum );
      ++nStart;
      
      if ( nStart < states.Length )
      {
        // if we have states for this movieclip
        if ( m_nStateNum >= 0 ) {
          // Set state-defined movieclips/elements
          foreach ( string strElemPath in m_stateElementPaths[m_nStateNum].elementPaths )
          {
            Transform elemTransform = transform.Find( strElemPath );
            if ( elemTransform )
            {
              SetStateListSubElem( states, nStart, elemTransform.gameObject );
            }
          }
        } else { // Set any elements
          // for each layer, set the elements it holds
          foreach ( Transform lyr in transform ) {
            if ( lyr.GetComponent<UMovieClipLayer>() ) {
              foreach ( Transform elm in lyr.transform ) {
                if ( elm.GetComponent<UMovieClipElement>() ) {
                  // Set the movieClip's state
                  SetStateListSubElem ( states, nStart, elm.gameObject );
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Only UMovieClip components on the element's direct children take the remaining list.
    /// </summary>
    private void SetStateListSubElem( object[] states, int nStart, GameObject goElem )
    {
      UMovieClip mc;
      foreach ( Transform subitem in goElem.transform ) {
        mc = subitem.GetComponent<UMovieClip>();
        if ( mc )
        {
          mc.SetStateList_( states, nStart );
        }
      }
    }

    /// <summary>
    /// Numeric text is taken as an index first, so "2" means state 2 even if a state is named "2",
    /// and a null name converts to 0. Text that fails to parse, or parses negative, falls back to a
    /// name match that skips unnamed states; no match returns -1.
    /// </summary>
    private int GetStateNumFromName( string strStateName )
    {
      int nStateNum = -1;
      try {
        nStateNum = Convert.ToInt32( strStateName );
      } catch ( Exception ) {
        // leave as below
      }
      
      if ( nStateNum < 0 && m_stateElementPaths != null ) {
        nStateNum = Array.FindIndex( m_stateElementPaths,
                                      s => ( string.IsNullOrEmpty( s.name ) ? false : s.name == strStateName) );
      }
      
      return nStateNum;
    }
    
    private int GetStateNumFromObject( object objState )
    {
      int nStateNum = -1;
      if ( objState is int ) {
        nStateNum = (int)objState;
      } else if ( objState is string ) {
        nStateNum = GetStateNumFromName( (string)objState );
      }
      return nStateNum;
    }
    
    private void SetState_( int nStateNum, float fFadeTime, bool bForce )
    {
      Init();
      
      // Rejects an out-of-range index and, unless forced, the current state; the public field and
      // m_strLastState are then updated together so Update does not apply the change a second
      // time.
      if ( m_stateElementPaths == null || nStateNum < 0 || nStateNum >= m_stateElementPaths.Length ||
           ( !bForce && nStateNum == m_nStateNum ) ) return;
      
      m_nStateNum = nStateNum;
      state = m_strLastState = CurrentStateName;
      
			int i;
			// fade out elements that will not belong anymore to the same state
      for ( i = 0; i < m_stateElementPaths.Length; ++i )
      {
				if(i != nStateNum)
				{
          foreach ( string strElemPath in m_stateElementPaths[i].elementPaths )
          {
            if ( Array.IndexOf( m_stateElementPaths[nStateNum].elementPaths, strElemPath ) < 0 )
            {
              Transform elemTransform = transform.Find( strElemPath );
              if ( elemTransform != null )
              {
                // A positive fade time fades out; zero or a negative value hides at once.
                if ( fFadeTime > 0 )
                {
                  FadeOut( elemTransform.gameObject, fFadeTime );
                }
                else
                {
                  SetVisibility( elemTransform.gameObject, false );
                }
              }
            }
          }
				}
      }
      
			// show elements of the state
      foreach ( string strElemPath in m_stateElementPaths[nStateNum].elementPaths )
      {
        Transform elemTransform = transform.Find( strElemPath );
				if ( elemTransform != null )
				{
          GameObject go = elemTransform.gameObject;
          // The element is made visible here; with a fade, FadeIn then brings it in from transparent.
          SetVisibility( go, true );
          
          if ( fFadeTime > 0 )
          {
            FadeIn( go, fFadeTime );
          }
          else
          {
            // a fade-out still running from an earlier change would hide it
            StopFade( go );
          }
        }
      }

      // Re-applies a wrap mode set through SetWrapMode to the Animations recorded then.
      RestoreWrapMode();
    }

    /// <summary>
    /// Descends until a UMovieClip is found and hands it the rest of that branch through its
    /// recursive Play, so a nested clip with states forwards to its own state clips.
    /// </summary>
    private static void PlayRecursive( GameObject go )
    {
      foreach ( Transform subitem in go.transform ) {
        GameObject gameObject = subitem.gameObject;
        UMovieClip clip = gameObject.GetComponent<UMovieClip>();
        if ( clip != null ) {
          clip.Play( true );
        } else {
          PlayRecursive( gameObject );
        }
      }
    }
		
		private static void StopRecursive( GameObject go )
		{
      foreach ( Transform subitem in go.transform ) {
        GameObject gameObject = subitem.gameObject;
        UMovieClip clip = gameObject.GetComponent<UMovieClip>();
        if ( clip != null ) {
          clip.Stop( true );
        } else {
          StopRecursive( gameObject );
        }
      }
		}

		private static void RewindRecursive( GameObject go )
		{
      foreach ( Transform subitem in go.transform ) {
        GameObject gameObject = subitem.gameObject;
        UMovieClip clip = gameObject.GetComponent<UMovieClip>();
        if ( clip != null ) {
          clip.Rewind( true );
        } else {
          RewindRecursive( gameObject );
        }
      }
		}
    
    /// <summary>
    /// Same descent as PlayRecursive, passing the include-inactive choice down to each clip found.
    /// </summary>
    private static void SetWrapModeRecursive( GameObject go, WrapMode mode, bool bIncludeInactive )
    {
      foreach ( Transform subitem in go.transform ) {
        GameObject gameObject = subitem.gameObject;
        UMovieClip clip = gameObject.GetComponent<UMovieClip>();
        if ( clip != null ) {
          clip.SetWrapMode( mode, true, bIncludeInactive );
        } else {
          SetWrapModeRecursive( gameObject, mode, bIncludeInactive );
        }
			}
    }

		private static void SetTimeTargetRecursive( GameObject go, float fTime )
		{
      foreach ( Transform subitem in go.transform ) {
        GameObject gameObject = subitem.gameObject;
        UMovieClip clip = gameObject.GetComponent<UMovieClip>();
        if ( clip != null ) {
          clip.SetTimeTarget( fTime, true );
        } else {
          SetTimeTargetRecursive( gameObject, fTime );
        }
			}
		}
		
		private static void SetAnimationTimeRecursive( GameObject go, float fTime )
		{
      foreach ( Transform subitem in go.transform ) {
        GameObject gameObject = subitem.gameObject;
        UMovieClip clip = gameObject.GetComponent<UMovieClip>();
        if ( clip != null ) {
          clip.SetAnimationTime( fTime, true );
        } else {
          SetAnimationTimeRecursive( gameObject, fTime );
        }
			}
		}

		/// <summary>
		/// With OnlyOneResult the check runs before each child, so the walk ends as soon as
		/// anything is found; without it every match in the subtree is collected in depth-first
		/// order.
		/// </summary>
		private static void FindByName( GameObject obj, string strName, FindFlags nFlags, List<UMovieClipBase> mcList ) {
      UMovieClipBase mcRoot = obj.GetComponent<UMovieClipBase>();
      if ( mcRoot != null && mcRoot.name == strName && FilterFindFlags( mcRoot, nFlags ) ) {
        mcList.Add( mcRoot );
      }

      foreach ( Transform elem in obj.transform ) {
        if ( ( nFlags & FindFlags.OnlyOneResult ) != 0 && mcList.Count > 0 ) break;
        FindByName( elem.gameObject, strName, nFlags, mcList );
      }
		}
		
		/// <summary>
		/// Adds the element's child clip rather than the element; a match whose child is null or
		/// fails the filters is skipped, but the element's children are still searched.
		/// </summary>
		private static void FindByTag( GameObject obj, string strTag, FindFlags nFlags, List<UMovieClipBase> mcList )
		{
      UMovieClipElement mcElem = obj.GetComponent<UMovieClipElement>();
      if ( mcElem != null &&
           !string.IsNullOrEmpty( mcElem.tagInstance ) &&
           mcElem.tagInstance == strTag ) {
        UMovieClipBase mc = mcElem.GetChild();
        if ( FilterFindFlags( mc, nFlags ) ) {
          mcList.Add( mc );
        }
      }
      
      foreach ( Transform elem in obj.transform ) {
        if ( ( nFlags & FindFlags.OnlyOneResult ) != 0 && mcList.Count > 0 ) break;
        FindByTag( elem.gameObject, strTag, nFlags, mcList );
      }
		}

    private static void FindByTag( UMovieClip umc, string strTag, FindFlags nFlags, List<UMovieClipBase> mcList )
    {
      umc.Init();
      
      // if we have no cache for this movieclip
      if ( umc.m_tagPaths == null || umc.m_elemPaths == null ) {
        // do the standard search
        FindByTag( umc.gameObject, strTag, nFlags, mcList );
        return; 
      }
      
      // search in the cache
      string[] elemPaths;
      // Direct matches come from the cached paths of this clip's own elements.
      if ( umc.m_tagPaths.TryGetValue( strTag, out elemPaths ) ) {
        foreach ( string elemPath in elemPaths ) {
          if ( ( nFlags & FindFlags.OnlyOneResult ) != 0 && mcList.Count > 0 ) break;
          Transform elemTransform = umc.transform.Find( elemPath );
          if ( elemTransform != null ) {
            UMovieClipElement mcElem = elemTransform.GetComponent<UMovieClipElement>();
            if ( mcElem != null ) {
              UMovieClipBase mc = mcElem.GetChild();
              if ( FilterFindFlags( mc, nFlags ) ) {
                mcList.Add( mc );
              }
            }
          }
        }
      }
      
      // Will have to search in nested movieclip elements (not cached)
      foreach ( string elemPath in umc.m_elemPaths ) {
        if ( ( nFlags & FindFlags.OnlyOneResult ) != 0 && mcList.Count > 0 ) break;
        Transform elemTransform = umc.transform.Find( elemPath );
        if ( elemTransform != null ) {
          UMovieClipElement mcElem = elemTransform.GetComponent<UMovieClipElement>();
          if ( mcElem != null && mcElem.transform.childCount > 0 && FilterFindFlags( mcElem, nFlags ) ) {
            Transform childTransform = mcElem.transform.GetChild( 0 );
            UMovieClipBase mcChild = childTransform.GetComponent<UMovieClipBase>();
            UMovieClip umcChild = mcChild as UMovieClip;
            if ( FilterFindFlags( umcChild, nFlags ) ) {
              FindByTag( umcChild, strTag, nFlags, mcList );
            }
          }
        }
      }
    }

    /// <summary>
    /// Null never passes; each set flag adds one test.
    /// </summary>
    private static bool FilterFindFlags( UMovieClipBase mc, FindFlags nFlags )
    {
      return mc != null &&
            ( ( nFlags & FindFlags.OnlyVisible ) == 0 || mc.CheckVisibility() ) &&
            ( ( nFlags & FindFlags.OnlyActive ) == 0 || mc.gameObject.activeSelf );
    }
    
    /// <summary>
    /// Returns the first hit and empties the shared buffer.
    /// </summary>
    private static UMovieClipBase FoundOneResult( List<UMovieClipBase> mcList ) {
      if ( mcList.Count == 0 ) return null;
      UMovieClipBase mcResult = mcList[0];
      mcList.Clear();
      return mcResult;
    }

    private static UMovieClipBase[] FoundAllResults( List<UMovieClipBase> mcList ) {
      UMovieClipBase[] mcResults = mcList.ToArray();
      mcList.Clear();
      return mcResults;
    }
    
    /// <summary>
    /// Calls d for each UMovieClipElement found at the current state's paths; paths that no longer
    /// resolve are skipped.
    /// </summary>
    private void CallDelegateCurrentStateElements( MovieClipElementDelegate d ) {
      if ( m_stateElementPaths == null || m_stateElementPaths.Length == 0 ||
          m_nStateNum < 0 || m_nStateNum >= m_stateElementPaths.Length ) return;
      
      string[] strArr = m_stateElementPaths[m_nStateNum].elementPaths;
      Transform transform;
      UMovieClipElement mcElem;
      foreach ( string str in strArr )
      {
        if ( ( transform = gameObject.transform.Find( str ) ) != null ) {
          if ( ( mcElem = transform.gameObject.GetComponent<UMovieClipElement>() ) != null ) {
            d( mcElem );
          }
        }
      }
		}
    
    /// <summary>
    /// Works like CallDelegateCurrentStateElements but calls d on each element's child clip, and
    /// only when that child is a UMovieClip; with no state or an out-of-range index nothing is
    /// called.
    /// </summary>
    private void CallDelegateCurrentStateClips( MovieClipDelegate d ) {
      if ( m_stateElementPaths == null || m_stateElementPaths.Length == 0 ||
          m_nStateNum < 0 || m_nStateNum >= m_stateElementPaths.Length ) return;
      
      string[] strArr = m_stateElementPaths[m_nStateNum].elementPaths;
      Transform transform;
      UMovieClipElement mcElem;
      UMovieClipBase mcBase;
      UMovieClip mc;
      foreach ( string str in strArr )
      {
        if ( ( transform = gameObject.transform.Find( str ) ) != null ) {
          if ( ( mcElem = transform.gameObject.GetComponent<UMovieClipElement>() ) != null ) {
            mcBase = mcElem.GetChild();
            if ( mcBase != null && mcBase is UMovieClip ) {
              mc = (UMovieClip)mcBase;
              d( mc );
            }
          }
        }
      }
		}
  }
}
