/*
 * Models a full-screen ad whose State assignments all run through OnStateChanged, so setting State
 * to Finished raises the Finished event. The base Show returns false to report that nothing was
 * shown.
 */
using System;

namespace MelriLor.Advertising
{
    public class Interstitial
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
        
        public Interstitial()
        {
            State = AdState.Invalid;
        }

        public event System.Action<Interstitial> Finished;

        public string Provider { get; protected set; }
        public string Error { get; protected set; }
        public bool Clicked { get; protected set; }

        public bool TestAd { get; protected set; }
        
        private AdState m_state;

        public AdState State
        {
            get { return m_state; }
            // Every assignment notifies, even one that repeats the current value, so setting
            // Finished twice raises Finished twice.
            set { m_state = value; OnStateChanged(); }
        }

        virtual public bool Show()
        {
            return false;
        }

        virtual public void OnClicked()
        {
            Clicked = true;
        }

        virtual public void Destroy()
        {
        }

        /// <summary>
        /// Only the Finished state has an effect; any other state is stored without raising an
        /// event.
        /// </summary>
        private void OnStateChanged()
        {
            switch (State)
            {
                case AdState.Finished:
                    if (Finished != null)
                        Finished(this);
                    break;
            }
        }
    }
}
