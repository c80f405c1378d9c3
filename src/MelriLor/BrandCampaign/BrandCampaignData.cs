/*
 * A ScriptableObject asset that holds one brand campaign's settings and has no behaviour of its
 * own. It stores analytics identifiers, zenmeza point options, audio clips, results banner imagery
 * and links, upsell popup content and pacing, and the list of campaign words.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MelriLor.BrandCampaign
{
    public class BrandCampaignData : ScriptableObject
    {
        public string analytics_brand_name;
        public string analytics_campaign_id;
        public bool disabled_by_no_ads;

        public bool requires_zenmeza;
        /// <summary>
        /// New assets start at one point per word.
        /// </summary>
        public int num_zenmeza_points_per_word = 1;
        public bool only_show_campaign_upsell_once;

        public GameObject brand_campaign_string_tables;

        public AudioClip campaign_word_spelled_audio_clip;
        public AudioClip campaign_results_music_clip;
        public Sprite results_banner_image;
        /// <summary>
        /// Starts at the default colour defined by ResultsBannerManager.
        /// </summary>
        public Color results_banner_background_colour = ResultsBannerManager.DEFAULT_RESULTS_BANNER_BACKGROUND_COLOUR;
        public bool override_zenmeza_achievement_banner;

        /// <summary>
        /// These fields and the ones below hold keys rather than display text.
        /// </summary>
        public string bonus_zenmeza_points_string_key;
        public string results_banner_branded_title_string_key;
        public string results_banner_branded_subtext_string_key;

        public string results_banner_url_display_string;
        public string results_banner_url;

        public string results_banner_branded_link_info_string_key;

        public Sprite campaign_upsell_popup_image;
        public string upsell_popup_title_string_key;
        /// <summary>
        /// Each upsell text key has a paired non_zenmeza key.
        /// </summary>
        public string upsell_popup_title_non_zenmeza_string_key;
        public string upsell_popup_bubble_string_key;
        public string upsell_popup_bubble_non_zenmeza_string_key;
        public string upsell_popup_word_subtext_string_key;
        public string upsell_popup_word_subtext_non_zenmeza_string_key;
        public string upsell_popup_url;
        /// <summary>
        /// New assets start with -1 games between upsells, a multiplier of 1.0 and a maximum of 10.
        /// </summary>
        public int num_games_between_campaign_upsell = -1;
        public float num_games_between_campaign_upsell_multiplier = 1.0f;
        public int num_games_between_campaign_upsell_max = 10;
        public List<string> campaign_words;
    }
}
