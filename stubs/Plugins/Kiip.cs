// Stands in for the Kiip rewards plug-in: SaveMoment answers with a poptart for the moment, and showing the poptart
// logs it and dismisses it at once.
using System;
using UnityEngine;

namespace MelriLor.Advertising.Kiip
{
	public class Kiip
	{
		static Kiip s_instance;

		public static Kiip Instance
		{
			get { return s_instance ?? (s_instance = new Kiip()); }
		}

		public event Action<Poptart> MomentSaveSuccess;
		public event Action<string> MomentSaveFailed;
		public event Action PoptartDismissed;
		public event Action ModalDismissed;
		public event Action NotificationDismissed;
		public event Action<string> PoptartShowError;

		public void SaveMoment(string momentId, double value)
		{
			if (string.IsNullOrEmpty(momentId))
			{
				if (MomentSaveFailed != null) MomentSaveFailed("No moment id");
			}
			else if (MomentSaveSuccess != null)
			{
				MomentSaveSuccess(new Poptart(momentId, value));
			}
		}

		internal void Dismiss()
		{
			if (PoptartDismissed != null) PoptartDismissed();
		}
	}

	public class Poptart
	{
		string m_moment;
		double m_value;

		internal Poptart(string moment, double value)
		{
			m_moment = moment;
			m_value = value;
		}

		public void Show()
		{
			Debug.Log("Kiip: poptart for moment \"" + m_moment + "\" (" + m_value + ") shown and dismissed");
			Kiip.Instance.Dismiss();
		}
	}
}
