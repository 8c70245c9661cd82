/*
 * Declares a delegate that takes a GameObject by reference, so the callee can replace it.
 */
using IxvoNo.DTS.Enums;
using BelnoMex.Common;
using BelnoMex.Products;
using UnityEngine;
using UnityExtensions.NodeSystem;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
	internal delegate void TranscodeDelegate(ref GameObject task);

}
