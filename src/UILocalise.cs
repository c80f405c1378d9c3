/*
 * Sets the attached Text to the string-table translation of Key, optionally formatted with
 * arguments and upper-cased, on Start and on each later enable.
 */
using UnityEngine;
using UnityEngine.UI;
using Data;

[RequireComponent(typeof(Text))]
[ExecuteInEditMode]
public class UILocalise : MonoBehaviour {
	public string Key;
	public bool ForceUpperCase;

	object[] m_args = null;

	bool mStarted = false;

	void OnEnable ()
	{
		// Start runs after the first OnEnable, so this flag keeps the first enable from
		// translating before Start.
		if (mStarted)
		{
			OnLocalize();
		}
	}

	void Start () 
	{
		mStarted = true;
		
		OnLocalize();
	}

	public void SetKey(string key)
	{
		// Changing the key does not redraw; OnLocalize must be called to show the new text.
		Key = key;
		m_args = null;
	}

    public void SetKeyWithArgs(string key, params object[] args)
	{
		Key = key;
		m_args = args;
	}

	public string Value
	{
		set
		{
			// A null or empty translation leaves the label's existing text in place.
			if (!string.IsNullOrEmpty(value))
			{			
				Text label = GetComponent<Text>();

				if (label != null)
				{
					label.text = value;
				}
			}
		}
	}

	public void OnLocalize ()
	{
		// With no Key set, the label's current text becomes the key and is kept for later calls.
		if (string.IsNullOrEmpty(Key))
		{
			Text label = GetComponent<Text>();

			if (label != null) 
			{
				Key = label.text;
			}
		}

		StringTableData data = Database.Instance.GetData<StringTableData>();
		if (!string.IsNullOrEmpty(Key))
		{
			if (m_args == null)
			{
				string result = data.Translate(Key);

				if (ForceUpperCase)
				{
					result = result.ToUpper();
				}

				this.Value = result;
			}
			else
			{
				// Format the string with the arguments
				string result = data.TranslateWithParameter(Key, m_args);

				if (ForceUpperCase)
				{
					result = result.ToUpper();
				}
				this.Value = result;
			}
		}

	}
}
