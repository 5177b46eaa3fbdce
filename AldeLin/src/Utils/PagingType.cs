/*
 * Names five paging modes: MultiOneVisible, MultiMoreVisible, Single, Flat and Floor.
 */
using System;

namespace AldeLin.Utils
{
	public enum PagingType
	{
        MultiOneVisible,
        MultiMoreVisible,
        Single,
        Flat,
        Floor
	}
}
