/*
 * Layer clip whose Awake and Update only call the base versions.
 */
using UnityEngine;

namespace MelviFen.Unity
{
	public class UMovieClipLayer : UMovieClipBase
	{
		private void Awake()
		{
			base.Awake();
		}

		private void Update()
		{
			base.Update();
		}
	}
}
