/*
 * A horizontal layout group with left and right vertical layout groups, forming one row of a form.
 */
using UnityEngine.UI;

namespace IxvoNo.uGUIForms
{
	public struct Row
	{
		public HorizontalLayoutGroup horizontalPanel;
		public VerticalLayoutGroup leftPanel;
		public VerticalLayoutGroup rightPanel;
	}
}
