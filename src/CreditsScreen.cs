/*
 * Builds a scrolling credits list from a tab-separated text asset the first time the screen is
 * entered, then scrolls it endlessly at a fixed pixel speed. OnScreenEntry parses the asset into
 * entries, instantiates one prefab row per entry between a start row and an end row, and resets
 * the scroll to the top on every entry. Update scrolls only after OnScreenEntry has found the
 * scroll rect. A footer, when assigned, shows only for a profile with a positive user ID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

public class CreditsScreen : UISceneBase
{
    private GameObject m_creditsScrollObject;
    private Transform  m_creditsScrollTransform;

    [SerializeField]
    private float m_scrollSpeed = 100.0f;

    [SerializeField]
    private GameObject m_titleElement;

    [SerializeField]
    private GameObject m_entryElement;

    [SerializeField]
    private GameObject m_spaceElement;

    [SerializeField]
    private GameObject m_startElement;

    [SerializeField]
    private GameObject m_endElement;

    [SerializeField]
    private GameObject m_copyrightElement;

    /// <summary>
    /// Tab-separated rows: column 0 holds the text and column 1 the row type.
    /// </summary>
    [SerializeField]
    private TextAsset m_creditsAsset;
    private List<CreditsEntry> m_credits;

    [SerializeField]
    private Transform m_creditsEntryParent;

    /// <summary>
    /// Rows are instantiated only once, and later entries reuse them.
    /// </summary>
    private bool m_creditsCreated = false;


    [SerializeField]
    private GameObject m_fenbeLioFooter;
 
    private enum CreditsEntryType
    {
        Heading,
        Entry,
        Space,
        Copyright,
    };

    private struct CreditsEntry
    {
        public CreditsEntryType Type;
        public string Text;

        public CreditsEntry(string text, CreditsEntryType type)
        {
            Text = text;
            Type = type;
        }      
    }

    public void OnScreenEntry()
    {
        // Parsing runs only while m_credits is null, so with an assigned asset it happens once.
        if(m_credits == null)
        {
            InitialiseCreditsFromData();
        }

        if(m_creditsCreated == false)
        {
            m_creditsScrollTransform = this.transform.FindChild("ScrollRect");
            m_creditsScrollObject = m_creditsScrollTransform.gameObject;

            SpawnCreditsRows();

            m_creditsCreated = true;
        }

        // A normalized vertical position of 1 is the top of a ScrollRect, so each visit starts at
        // the first row.
        m_creditsScrollObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;

        if (m_fenbeLioFooter != null)
        {
            var userID = Singleton<ProfileManager>.Instance.GetUserID();
            var showFooter = userID > 0;
            m_fenbeLioFooter.SetActive(showFooter);

            var text = m_fenbeLioFooter.transform.FindChild ("Text").gameObject.GetComponent<UILocalise>();
            if (text != null)
            {
                // Re-applies the footer's existing key with the user ID as its argument and
                // localises it at once.
                text.SetKeyWithArgs(text.Key, userID);
                text.OnLocalize();
            }
        }
    }

    public override void Update()
    {
        if(m_creditsScrollObject != null)
        {
            ScrollRect scrollRect = m_creditsScrollObject.GetComponent<ScrollRect>();
            // Converts m_scrollSpeed from pixels per second to normalized units: with content 2000
            // pixels high and a speed of 100, the position drops 0.05 per second and wraps back to
            // the top after 20 seconds.
            float normalisedPixel = 1.0f / scrollRect.content.sizeDelta.y;

            m_creditsScrollObject.GetComponent<ScrollRect>().verticalNormalizedPosition -= Time.deltaTime * normalisedPixel * m_scrollSpeed;

            if(m_creditsScrollObject.GetComponent<ScrollRect>().verticalNormalizedPosition <= 0.0f)
            {
                m_creditsScrollObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
            }
        }
        
        base.Update();
    }

    private void InitialiseCreditsFromData()
    {
     
        if (m_creditsAsset != null)
        {
            m_credits = new List<CreditsEntry>();

			Data.TSVFileReader data = new Data.TSVFileReader (m_creditsAsset.text, true);
			for(int i = 0; i < data.NumRows; ++i)
			{
				string credit = data.GetString(i, 0);
				string type  = data.GetString(i, 1);

				CreditsEntryType cType = CreditsEntryType.Space;

				// "Header" maps to Heading; any other value, including an empty one, becomes a
				// Space row whose text is ignored.
				switch(type)
				{
				case "Entry": 
					cType = CreditsEntryType.Entry;
					break;
				case "Header":
					cType = CreditsEntryType.Heading;
					break;
				case "Copyright":
					cType = CreditsEntryType.Copyright;
					break;
				default:
					cType = CreditsEntryType.Space;
					break;
				}

				m_credits.Add(new CreditsEntry(credit, cType));
			}

            // Appends the app version, prefixed with "v", as the last entry whenever it is known.
            if (Parameters.AppVersion != Parameters.UnknownParamValue)
            {
                m_credits.Add(new CreditsEntry("v" + Parameters.AppVersion, CreditsEntryType.Entry));
            }
        }
    }

    /// <summary>
    /// Rows become children in creation order, so the start row, the entries in file order and then
    /// the end row appear in that order.
    /// </summary>
    private void SpawnCreditsRows()
    {
        GameObject start = GameObject.Instantiate(m_startElement);
        start.transform.SetParent(m_creditsEntryParent);
        // SetParent keeps world scale by default, so the local scale is reset to one to show the
        // prefab at its own size.
        start.transform.localScale = Vector3.one;      

        for(int i = 0; i < m_credits.Count; ++i)
        {
            GameObject prefabToCreate = null;
            switch(m_credits[i].Type)
            {
            case CreditsEntryType.Entry:
                prefabToCreate = m_entryElement;
                break;
            case CreditsEntryType.Heading:
                prefabToCreate = m_titleElement;
                break;
            case CreditsEntryType.Space:
                prefabToCreate = m_spaceElement;
                break;
            case CreditsEntryType.Copyright:
                prefabToCreate = m_copyrightElement;
                break;
            }
            if(prefabToCreate != null)
            {
                GameObject go = GameObject.Instantiate(prefabToCreate);
                go.transform.SetParent(m_creditsEntryParent);
                go.transform.localScale = Vector3.one;

                if(m_credits[i].Type != CreditsEntryType.Space)
                {
                    Text text = go.transform.FindChild("Text").GetComponent<Text>();
                    // Literal "\n" sequences in the file become line breaks.
                    text.text = m_credits[i].Text.Replace("\\n", "\n");
                }
                
            }
        }       

        GameObject end = GameObject.Instantiate(m_endElement);
        end.transform.SetParent(m_creditsEntryParent);
        end.transform.localScale = Vector3.one;
    }

 



}
