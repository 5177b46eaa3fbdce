/*
 * Kinds of change-log event that scripts can see: record edits, button presses and page open or
 * close.
 */
using AldeLin.Model;
using AldeLin.Util;

namespace AldeLin.Offline
{
	public enum JSChangeLogItemTypeEnum
	{
		Update,
		Delete,
		Insert,
		ButtonPressed,
		OnOpen,
		OnClose,
	}
}
