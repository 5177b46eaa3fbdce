/*
 * A contact list view contract: Init receives the names to show and a listener that is called with
 * a chosen index.
 */
using System;
using System.Collections.Generic;

namespace AldeLin.Card.Contact
{
	public interface IContactListView : IViewBase
	{
		void Init(IList<string> names, Action<int> listener);
	}
}
