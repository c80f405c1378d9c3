using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class AchievementsScreenItem_WordCompletion : AchievementsScreenItem {

    const int NumValuesPerLine = 4;

    List<string> target_words;

    public override void Populate()
    {
        // We want a list of target words that we're going to show
        target_words = new List<string>();
        if (achievement_state.achievement_data.type == AchievementsManager.AchievementType.SecretCollection)
        {
            foreach (DictionaryManager.SingleWord next_word in achievement_state.dictionary_words)
                target_words.Add(next_word.letters);
        }
        else
        {
            foreach (DictionaryManager.SingleWord next_word in achievement_state.dictionary_entry.words)
            {
                target_words.Add(next_word.letters);
            }
        }

        // We need one row per N words

        // We're going to extend this achievement to include a row stating that the achievement is completed in total
        GameObject complete_line = transform.FindChild("Lines/Complete").gameObject;

        GameObject line_parent_object = transform.FindChild("Lines/ValueLine0").gameObject;

        int num_lines_to_add = (int)(Mathf.Ceil((float)(target_words.Count) / (float)(NumValuesPerLine)));

        List<GameObject> lines_list = new List<GameObject>(); 

        for (int i = 0; i < num_lines_to_add; i++)
        {
            GameObject next_line;
            if (i == 0)
            {
                next_line = line_parent_object;
            }
            else
            {
                // Duplicate line etc.
                next_line = Instantiate(line_parent_object);
            }
            lines_list.Add(next_line);
            next_line.transform.SetParent(transform.FindChild("Lines"));
        }

        // Add the complete stuff;
        complete_line.transform.SetSiblingIndex(num_lines_to_add);

        // Set the height of the component for all this stuff
        float preferred_height = 200 + ((num_lines_to_add-1) * 35);
        GetComponent<LayoutElement>().minHeight = preferred_height;
        GetComponent<LayoutElement>().preferredHeight = preferred_height;
    }

    public override void Refresh()
    {
        int targetCount = achievement_state.achievement_data.integer_data;

        // Set the common stuff
        SetAchievementTextCommon(targetCount.ToString(), achievement_state.achievement_data.string_data);

        // For completed achievements, lets change the colour of the background
        if (achievement_state.IsComplete())
        {
            Image complete_image = transform.FindChild("Lines").gameObject.GetComponent<Image>();
            complete_image.color = colour_bg_complete;

            // Show the complete bit
            GameObject complete_line = transform.FindChild("Lines/Complete").gameObject;
            complete_line.SetActive(true);
        }

        // Set the common stuff
        SetTierCommon();
        SetNewBadgeCommon();

        // Split the string so we can see what we have
        List<string> splitString = null;
        if (!achievement_state.IsComplete())
        {
            // Also pull out the letters completed - this is a comma seperated string
            splitString = new List<string>(achievement_state.CompletionString.Split(','));
        }

        int num_lines = (int)(Mathf.Ceil((float)(target_words.Count) / (float)(NumValuesPerLine)));
        // Go over the lines
        for (int i = 0; i < num_lines; i++)
        {
            GameObject next_line = transform.FindChild("Lines").GetChild(i).gameObject;
            int value_index = i * NumValuesPerLine;
            
            for (int j = 0; j < NumValuesPerLine; j++)
            {
                GameObject next_value = next_line.transform.FindChild("Value"+j).gameObject;
                int target_index = value_index + j;
                
                if (target_index < target_words.Count)
                {
                    next_value.SetActive(true);
                    
                    Text value_text = next_value.GetComponent<Text>();
                    string letters_string = target_words[target_index];
                    
                    if(achievement_state.achievement_data.id == AchievementsManager.EdgyAchievementID)
                    {
                        letters_string = "****";
                    }
                    
                    if (achievement_state.IsComplete())
                    {
                        // Colour in complete, and adjust the text
                        value_text.color = colour_complete;
                        value_text.text = letters_string;
                    }
                    else if (splitString.Contains(target_words[target_index]))
                    {
                        // We're completed
                        value_text.color = colour_collected;
                        value_text.text = letters_string;
                    }
                    else
                    {
                        // Still need to collect,  colour uncollected, and show as ???? for the uncompleted
                        value_text.color = colour_uncollected;
                        value_text.text = "????";
                    }
                    
                }
                else
                {
                    next_value.SetActive(false);
                }
            }
        }
    }
}
