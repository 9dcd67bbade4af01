/// <summary>
/// Five time slots, then COUNT, which equals five, the slot count.
/// </summary>
public enum DAY_TIME
{
	AM_6,
	AM_10,
	PM_2,
	PM_6,
	PM_10,

	COUNT,
}
