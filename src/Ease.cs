public enum EaseType
{
	Linear,
	QuadIn,
	QuadOut,
	QuadInOut
}

/// <summary>
/// Easing curves: a value starts at b and changes by c over the duration d; t is the time.
/// </summary>
public static class Ease
{
	public static float ChangeFloat(EaseType type, float t, float b, float c, float d)
	{
		t /= d;
		switch(type)
		{
			case EaseType.QuadIn:
				return b + c * t * t;
			case EaseType.QuadOut:
				return b + c * t * (2 - t);
			case EaseType.QuadInOut:
				if(t < 0.5f)
					return b + c * 2 * t * t;
				return b + c * (1 - 2 * (1 - t) * (1 - t));
			default:
				return b + c * t;
		}
	}
}
