using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Timers;
using UnityEngine;

namespace IxvoNo.CameraController
{
	/// <summary>The reflection probes under this object, rendered again before a camera shot so that reflections match the scene.</summary>
	public class ReflectionProbeManager : MonoBehaviour
	{
		public IPromise WaitForProbes()
		{
			var renders = new List<(ReflectionProbe probe, int renderId)>();
			foreach (var probe in GetComponentsInChildren<ReflectionProbe>())
				renders.Add((probe, probe.RenderProbe()));
			// A destroyed probe counts as finished, and with no probes the wait ends at once.
			return Timers.WaitForTrue(() => renders.TrueForAll(r => !r.probe || r.probe.IsFinishedRendering(r.renderId)));
		}
	}
}
