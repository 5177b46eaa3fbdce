/*
 * Backs an editor for one string value with an optional group choice. Init fills the captions and
 * the value, and sets up the group picker only when a group list is passed. Clicks on the picker
 * are forwarded with the clicked rect to the caller's handler. SetGroupIndex changes the index and
 * raises change notices for both Group and GroupIndex.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using AldeLin.Common.ViewModelController;
using AldeLin.ViewModelController;
using Xamarin.Forms;

namespace AldeLin.Utils.StringListEditor
{
	public class StringListItemEditorViewModel : MNViewModelBase, IStringListItemEditorView
	{
		public string Description { get; private set; }
		public string ValueCaption { get; private set; }
		public event Action OnDestroy;

		public string Group
		{
			get
			{
				// Group is looked up from GroupIndex, so the index must lie within Groups; with no
				// groups it is null.
				return Groups != null ? Groups[GroupIndex] : null;
			}
		}

		public string GroupCaption { get; private set; }
		public bool IsGroupVisible { get; private set; }
		public string Value { get; set; }
		public IList<string> Groups { get; private set; }
		public int GroupIndex { get; set; }

		public RelayCommand<MNRect> GroupCommand { get; set; }
		private Action<MNRect> _GroupClicked;

		public void Init(string description, string valueCaption, string groupCaption, string value, int groupIndex,
			IList<string> groups, Action<MNRect> groupClicked)
		{
			Description = description;
			ValueCaption = valueCaption;

			Value = value;

			// Without groups, the group fields, including GroupCommand, keep their defaults, and
			// IsGroupVisible stays false.
			if (groups != null)
			{
				GroupCaption = groupCaption;
				IsGroupVisible = true;
				GroupIndex = groupIndex;
				Groups = groups;
				_GroupClicked = groupClicked;
				GroupCommand = new RelayCommand<MNRect>(OnGroupClicked);
			}
		}

		public void OnGroupClicked(MNRect rect)
		{
			_GroupClicked(rect);
		}

		public void SetGroupIndex(int groupIndex)
		{
			GroupIndex = groupIndex;
			RaisePropertyChanged(() => Group);
			RaisePropertyChanged(() => GroupIndex);
		}

		/// <summary>
		/// OnDestroy subscribers run once and are then removed, and the group click handler is
		/// dropped.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();

			if (OnDestroy != null)
				OnDestroy();

			OnDestroy = null;
			_GroupClicked = null;
		}
	}
}
