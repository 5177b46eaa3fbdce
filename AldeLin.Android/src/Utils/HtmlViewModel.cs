/*
 * Holds HTML text for HtmlView. On Destroy it raises OnDestroy once, then clears every handler, so
 * later calls raise nothing.
 */
using AldeLin.Common.ViewModelController;
using System;

namespace AldeLin.Utils
{
	public class HtmlViewModel : MNViewModelBase, IHtmlView
	{
		public string Html { get; private set; }

		public event Action OnDestroy;

		public void Init(string html)
		{
			Html = html;
		}

		public override void Destroy()
		{
			base.Destroy();

			if (OnDestroy != null)
			{
				OnDestroy();
			}

			OnDestroy = null;
		}
	}
}
