/*
 * Declares the IOSTools class in the ZenmeNix namespace with no members.
 */
using UnityEngine;

namespace ZenmeNix
{
	public class IOSTools
	{
	}
}
