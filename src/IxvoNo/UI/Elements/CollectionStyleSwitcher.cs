/*
 * Cycles through the configured style sets on each click of one button, swapping its icon and
 * publishing the chosen CollectionStyle through SelectedValue. Awake selects the first set, so
 * styleSets must not be empty.
 */
using System;
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS.Enums;
using static IxvoNo.Interfaces.IWindowsOverlay;
using UnityEngine;
using UnityEngine.UI;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.UI.Elements;

public class CollectionStyleSwitcher : ElementBase, IEnumSwitcher<CollectionStyle>
{
	[SerializeField] private ButtonSimple button;
	[SerializeField] private StyleSet[] styleSets;
	[Serializable] private struct StyleSet
	{
		public CollectionStyle style;
		public Sprite buttonIconSprite;
	}
	
	[SerializeField] private Image buttonIcon;
	
	private readonly StatefulEventInt<CollectionStyle> selectedValue = StatefulEventInt.CreateEnum(CollectionStyle.ButtonsWithLabels);
	public IStatefulEvent<CollectionStyle> SelectedValue => selectedValue;

	protected override void Awake()
	{
		base.Awake();
		button.OnClick += OnButtonClick;
		SetStyle(0);
	}

	/// <summary>
	/// If no set has this style, the icon stays as it was but the value is still published. When
	/// styles repeat, the last match wins.
	/// </summary>
	public void SetValue(CollectionStyle collectionStyle)
	{
		for (var i = 0; i < styleSets.Length; i++)
		{
			if (styleSets[i].style == collectionStyle)
			{
				buttonIcon.overrideSprite = styleSets[i].buttonIconSprite;
			}
		}

		selectedValue.Set(collectionStyle);
	}

	private void OnButtonClick()
	{
		var index = -1;
		for (var i = 0; i < styleSets.Length; i++)
		{
			if (styleSets[i].style == selectedValue.Value)
			{
				index = i;
			}
		}

		// Wraps to the first set after the last: with three sets and the last selected, (2 + 1) %
		// 3 = 0. An unmatched value leaves index at -1, which also gives 0.
		SetStyle((index + 1) % styleSets.Length);
	}

	private void SetStyle(int index)
	{
		buttonIcon.overrideSprite = styleSets[index].buttonIconSprite;
		selectedValue.Set(styleSets[index].style);
	}
}
