using UnityEngine;

namespace MelviFen.Unity
{
	public enum UMovieClipCurveProperty
	{
		Visible,
		ColorR,
		ColorG,
		ColorB,
		ColorA,
		ColorOffsetR,
		ColorOffsetG,
		ColorOffsetB,
		ColorOffsetA,
	}
	
	/// <summary>
	/// Asset holding one animated channel: the curve drives the given property of the object found
	/// at path.
	/// </summary>
	public class UMovieClipCurveData : ScriptableObject
	{
		public string path;
		
		// channel to use
		public UMovieClipCurveProperty property;
		
		// animation curve to use for time action
		public AnimationCurve curve;
	}
}
