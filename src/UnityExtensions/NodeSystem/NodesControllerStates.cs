/*
 * States of a nodes controller; only Default exists.
 */
using IxvoNo.DTS;

namespace UnityExtensions.NodeSystem
{
	public enum NodesControllerStates
	{
		Default = 0
	}
}
