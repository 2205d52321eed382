/*
 * Forwards OnPreRender, which Unity sends to scripts on a camera, to each UMovieClip in the Data
 * set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelviFen.Unity
{
	public class UMovieClipList : MonoBehaviour
	{
		protected HashSet<UMovieClip> m_list = new HashSet<UMovieClip>();
		
		public HashSet<UMovieClip> Data {
			get { return this.m_list; }
		}
		
		void OnPreRender()
		{
			foreach (UMovieClip umc in m_list) {
				umc.OnPreRender();
			}
		}
	}
}
