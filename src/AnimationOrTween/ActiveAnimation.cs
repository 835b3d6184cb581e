namespace AnimationOrTween
{
	/// <summary>
	/// Enum used to determine the playback direction of an animation.
	/// </summary>

	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// When a panel alpha reaches 0, there is no need to waste CPU cycles drawing widgets that aren't visible. It's
	/// different from simply disabling the panel as this is an automatic process that doesn't affect the enabled state.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Uses the same -1, 0 and 1 values as Direction for reverse, none and forward.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}

	/// <summary>
	/// Condition used to determine whether to enable or disable a target game object when Activate is invoked.
	/// </summary>

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
		IgnoreDisabledState = 2,
	}

	/// <summary>
	/// Method by which the animation will be triggered.
	/// </summary>

	public enum Trigger
	{
		/// <summary>
		/// Values run from 0 in declaration order; Unity saves enum fields by number, so inserting
		/// or reordering changes saved settings.
		/// </summary>
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}
}
