/*
 * Video ad counterpart of the interstitial, without click tracking. Assigning State runs
 * OnStateChanged, which raises Finished on each assignment of AdState.Finished, repeats included.
 * The base Show returns false.
 */
using System;

namespace MelriLor.Advertising
{
	public class Video
	{
		public enum AdState
		{
			Invalid,
			Loading,
			Ready,
			Showing,
			Shown,
			Finished
		}
		
		public Video()
		{
			State = AdState.Invalid;
		}

		public event Action<Video> Finished;

		public string Provider { get; protected set; }
		public string Error { get; protected set; }

		public bool TestAd { get; protected set; }
		
		private AdState m_state;

		public AdState State
		{
			get { return m_state; }
			set { m_state = value; OnStateChanged( ); }
		}

		virtual public bool Show()
		{
			return false;
		}

		virtual public void Destroy()
		{
		}

		private void OnStateChanged()
		{
			switch ( State )
			{
				case AdState.Finished:
					if ( Finished != null ) Finished( this );
					break;
			}
		}
	}
}
