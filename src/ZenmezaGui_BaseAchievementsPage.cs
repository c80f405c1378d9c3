/*
 * Base MonoBehaviour for the achievements screen. It keeps the lists, point totals and title in
 * static fields that all instances share, filled through the virtual setters. Showing the page
 * requests the user's achievements through Zenmeza_Sequences_InitSequence.GetUserAchievements; the
 * base hide method only logs.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZenmezaGui_BaseAchievementsPage : MonoBehaviour
{
		public static List<ZenmezaDataManager.Achievement> appAchievements = new List<ZenmezaDataManager.Achievement> ();
		public static List<ZenmezaDataManager.Achievement> userAchievements = new List<ZenmezaDataManager.Achievement> ();
		protected static long appAchievableLP = 0;
		protected static long appLPEarned = 0;
		/// <summary>
		/// Public status flags for other code to set; nothing in this class reads or clears them.
		/// </summary>
		public static bool daily_max_reached = false;
		public static bool global_daily_max_reached = false;
		public static bool unknown_error = false;
		protected static int debugLevel = 0;
		protected static string appTitle = "App Title";

		// Use this for initialization
		void Start ()
		{
		}
	
		// Update is called once per frame
		void Update ()
		{
		}

		public virtual void ShowAchievementsPage ()
		{
				if (debugLevel > 0) {
						Debug.Log ("ZenmezaGui_AchievementsPage: ShowAchievementsPage: ");
				}

				// initialize the page with the list of user achievements from server
				Zenmeza_Sequences_InitSequence.GetUserAchievements ();
		}

		public virtual void HideAchievementsPage ()
		{
				if (debugLevel > 0) {
						Debug.Log ("ZenmezaGui_AchievementsPage: HideAchievementsPage: ");
				}
				
		}

		public virtual void setAppAchievements (List<ZenmezaDataManager.Achievement> inputAppAchievements)
		{
				// Stores the reference passed in; if that is the list from
				// ZenmezaDataManager.getAppAchievements, later parses change it in place.
				appAchievements = inputAppAchievements;
		}

		public virtual void setUserAchievements (List<ZenmezaDataManager.Achievement> inputUserAchievements)
		{
				userAchievements = inputUserAchievements;
		}

		public virtual void setAppAchievableLP (long inputLP)
		{
				appAchievableLP = inputLP;
		}

		public virtual void setAppLPEarned (long inputLP)
		{
				appLPEarned = inputLP;
		}

		public virtual void setAppTitle (string inputTitle)
		{
				appTitle = inputTitle;
		}


}
