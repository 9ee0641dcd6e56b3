/*
 * Direction and DisableCondition share one signed scheme: -1 for reverse, 0 neutral, 1 forward.
 */
namespace AnimationOrTween {

	public enum Direction {
		Reverse = -1,
		Toggle = 0,
		Forward = 1
	}

	public enum DisableCondition {
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1
	}

	public enum EnableCondition {
		DoNothing = 0,
		EnableThenPlay = 1
	}
}
