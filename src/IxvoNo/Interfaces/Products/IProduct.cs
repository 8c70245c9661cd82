/*
 * A placed product with id and material. Move takes and returns a conditions_bool_op, and the
 * product also offers optional rotation and height attributes and highlighting.
 */
using System;
using IxvoNo.Common;
using UnityEngine;

namespace IxvoNo.Interfaces.Products {

	public interface IProduct {

		Guid ProductId { get; }
		Material Material { get; }

		conditions_bool_op Move (Vector3 position, Quaternion rotation, conditions_bool_op controlOp);
		bool TryGetAttributes (out RotationAttribute rotationAttribute, out HeightAttribute heightAttribute);

		void SetHighlight (bool highlight);

	}

}
