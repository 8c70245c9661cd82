/*
 * Default document settings embedded in ClientConfig: a 5×3×5 size vector, measurement unit and
 * floor material id.
 */
using System;
using IxvoNo.Common;
using UnityEngine;

namespace IxvoNo.Configuration
{
	[Serializable]
	public class DocumentConfig
	{
		public Vector3 documentDimensions = new Vector3(5, 3, 5);//x_width, y_height, z_length
		public MeasurementUnitType measurementUnit;
		public string defaultFloorMaterialId;
	}
}
