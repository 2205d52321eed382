/*
 * Asset type storing a string array in its content field.
 */
using UnityEngine;

namespace MelviFen.Unity
{
	public class StringHolder : ScriptableObject
	{
		public string[] content;
	}
}
