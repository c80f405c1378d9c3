/*
 * Drives a popup whose parts are wired in the inspector: each setter updates one part, and
 * LaunchPopup activates the whole GameObject. Title, bubble and subtext strings are set through
 * localisation keys with one format argument. The example word is written letter by letter into
 * two copies of the letter row.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MelriLorPointsPopup : MonoBehaviour
{
    public UILocalise title;
    public Image large_image;
    public GameObject pikpokpoints_image;
    public GameObject small_bubble;
    public GameObject large_bubble;
    public List<UILocalise> bubble_text;
    public List<UILocalise> word_subtext;
    public GameObject pikpokpoints_logo;

    public void SetLargeImage(Sprite image) {
        if(large_image != null) {
            large_image.sprite = image;
            // The image object is shown only while a sprite is assigned, and a non-null sprite
            // also hides the points image.
            large_image.gameObject.SetActive(image != null);
            
            // Deactivate the gimicky points image if we've got an image for this.
            if(image != null) {
                SetMelriLorPointsImageVisible(false);
            }
        }
    }
    
    public void SetMelriLorPointsImageVisible(bool visible) {
        if(pikpokpoints_image != null) {
            pikpokpoints_image.SetActive(visible);
        }
    }
    
    public void SetTitle(string title_key) {
        if(title != null)
            title.SetKey(title_key);
    }
    
    public void SetBubbleText(string text_key, string format_param, bool show_large_bubble) {
        if (bubble_text == null) {
            return;
        }
        
        // Every label in the list gets the same key and argument, so all bubble texts read the
        // same.
        foreach (UILocalise ui_text in bubble_text) {
            if (ui_text != null) {
                ui_text.SetKeyWithArgs(text_key, new object[]{ format_param });
            }
        }
        
        // Exactly one bubble ends up active, chosen by show_large_bubble.
        small_bubble.SetActive(!show_large_bubble);
        large_bubble.SetActive(show_large_bubble);
    }
    
    public void SetWordSubText(string text_key, string format_param) {
        if (word_subtext != null) {
            foreach (UILocalise ui_text in word_subtext) {
                if (ui_text != null) {
                    ui_text.SetKeyWithArgs(text_key, new object[]{format_param});
                }
            }
        }
    }

    /// <summary>
    /// Populate the example word that appears in the top right corners,
    /// with this set of letters.
    /// </summary>
    /// <param name="word">A string of four letters</param>
    public void SetExampleWord(string word) {
        List<List<Text>> letters = new List<List<Text>>();
        
        for(int i = 0; i < 4; i++) {
            List<Text> letters_list = new List<Text>();
            
            // Finds Letter01 to Letter04 by path in both the ClueHolder and ClueHolderLarge
            // hierarchies; "D2" pads the index to two digits, so i = 0 gives "01".
            letters_list.Add(gameObject.transform.FindChild(string.Format("ClueHolder/LetterHolder/Letter{0}/Text", (i + 1).ToString("D2"))).gameObject.GetComponent<Text>());
            letters_list.Add(gameObject.transform.FindChild(string.Format("ClueHolderLarge/LetterHolder/Letter{0}/Text", (i + 1).ToString("D2"))).gameObject.GetComponent<Text>());
            
            letters.Add(letters_list);
        }
        
        // Letter i of word goes into both copies of slot i, so word needs at least four characters
        // or word[i] throws.
        for(int i = 0; i < letters.Count; i++) {
            foreach(Text t in letters[i]) {
                if(t != null) {
                    t.text = "" + word[i];
                }
            }
        }
    }
    
    public void SetMelriLorPointsSmallLogoVisible(bool visible) {
        if(pikpokpoints_logo != null) {
            pikpokpoints_logo.SetActive(visible);
        }
    }
    
    public void LaunchPopup() {
        gameObject.SetActive(true);
    }
}
