/*
 * Looks up an achievement's lp value by id in the shared appAchievements list, returning 0 when no
 * achievement matches.
 */
using UnityEngine;
using UnityEngine.Sprites;
using Data;

public class ZenmezaAchievementsData : ZenmezaGui_BaseAchievementsPage {

	
	// Use this for initialization
	void Start () {
		
	}

	public static int getAchievementValue(string id) {
		foreach (ZenmezaDataManager.Achievement achievement in appAchievements) {

			if (achievement.id == id) {

                return achievement.lp;
            }
        }
		return 0;
	}
}
