/*
 * Declares an empty class in the Traceback namespace with no members.
 */
using UnityEngine;


namespace Soomla.Traceback
{
	public class SoomlaTracebackManifestTools
	{

	}
}
