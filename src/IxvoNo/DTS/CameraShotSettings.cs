using System;
using System.Collections.Generic;

using IxvoNo.Common;

namespace IxvoNo.DTS
{	
	/// <summary>
	/// Options for one rendered shot. Padding values are fractions of the output image height: 0.0f
	/// adds nothing, 1.0f fills the whole image with padding.
	/// </summary>
	public struct CameraShotSettings
	{
		public Enums.CameraShotType projectionType; // define which camera will be used for make shot
		public float paddingTopNormalized; //define the offset from top of resulted/output image
			// where 0.0f means no offset; 1.0f means that result image will contains only heading padding
		public float paddingBottomNormalized; //see above
		public IEnumerable<Products.ArtboardElement> overlay; //data for overlay
		public Guid teamLogoId; //define which team logo will be added in shot
		public Configuration.Watermark watermark;

		/// <summary>
		/// Only projectionType is set. overlay is null rather than empty, so readers must check it
		/// before enumerating.
		/// </summary>
		public static CameraShotSettings Empty (Enums.CameraShotType projectionType)
		{
			CameraShotSettings res = new CameraShotSettings ();
			res.projectionType = projectionType;
			res.paddingTopNormalized = 0.0f;
			res.paddingBottomNormalized = 0.0f;
			res.overlay = null;
			res.teamLogoId = Guid.Empty;
			res.watermark = default (Configuration.Watermark);

			return res;
		}
	}
}
