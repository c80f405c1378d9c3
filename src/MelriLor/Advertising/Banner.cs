/*
 * Describes a banner ad with a screen corner position, a size option, a lifecycle state and a
 * height. Listeners are notified through HeightChanged when the height changes. The base Show,
 * Hide, Refresh and Destroy do nothing, so any behaviour comes from overriding them. Clicked is
 * set by OnClicked and nothing here clears it.
 */
using System;

namespace MelriLor.Advertising
{
    public class Banner
    {
        public enum AdPosition
        {
            TopLeft,
            TopCenter,
            TopRight,
            BottomLeft,
            BottomCenter,
            BottomRight
        }
        public enum AdSize
        {
            Size_320x50,
            Size_300x250,
            Size_728x90,
            Size_160x600
        }
        public enum AdState
        {
            Invalid,
            Loading,
            Ready,
            Showing,
            Hidden
        }
        /// <summary>
        /// Height is assigned through its property, but the field already starts at 0, so
        /// HeightChanged does not fire here.
        /// </summary>
        public Banner(Banner.AdPosition position, bool testAds)
        {
            TestAd = testAds;
            Height = 0.0f;
            Position = position;

            State = AdState.Invalid;
        }
        virtual public void Show() {}
        virtual public void Hide() {}
        virtual public void Refresh() {}

        public event System.Action<Banner> HeightChanged;

        public string Provider { get; protected set; }
        public string Error { get; protected set; }
        public bool Clicked { get; protected set; }

        public bool TestAd { get; protected set; }
        
        /// <summary>
        /// Unlike the other properties, State has a public setter, so outside code can move the
        /// banner between states.
        /// </summary>
        public Banner.AdState State { get; set; }
        public Banner.AdPosition Position { get; protected set; }

        private float m_height;

        public float Height
        {
            get { return m_height; }
            set
            {
                // Exact float comparison: only a real change of value raises HeightChanged, and
                // assigning the same height again is silent.
                if (m_height != value)
                {
                    m_height = value;
                    if (HeightChanged != null)
                        HeightChanged(this);
                }
            }
        }

        virtual public void OnClicked()
        {
            Clicked = true;
        }

        virtual public void Destroy()
        {
        }
    }
}
