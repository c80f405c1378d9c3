/*
 * Builds the menu at Start by instantiating a canvas prefab, finding its child objects by absolute
 * hierarchy path, wiring the menu buttons to the show methods, and handing the canvas copy to the
 * rewards, terms and account page components. Pages are shown one at a time: each show method
 * opens its own page and calls onClickClosePanel on the others. The menu panel and its toggle
 * sub-panel start hidden; ShowMenuPanel reveals the menu, and onClickClosePanel hides it together
 * with every page. The show methods rely on the objects that Start finds, so they do nothing
 * useful until Start has run.
 */
using UnityEngine;


public class ZenmezaGui_UIMenuPanel : MonoBehaviour
{
 

	public GameObject menuPanelCanvasPrefab;

	public ZenmezaGui_UIRewardsPage uiRewardsPage;
	public ZenmezaGui_UITermsPage uiTermsPage;
	public ZenmezaGui_UIAccountPage uiAccountPage;

	private GameObject closePanelButtonObj = null;
	private UnityEngine.UI.Button closePanelButton = null;

	private GameObject menuPanelCanvasObj = null;

	private GameObject menuPanelObj = null;

	private GameObject toggleMenuPanelObj = null;

	private GameObject menuRewardButtonObj = null;
	private GameObject menuAchievementsButtonObj = null;
	private GameObject menuTermsButtonObj = null;
	private GameObject menuAccountButtonObj = null;

	private static int debugLevel = 1;
	
	// Use this for initialization
	void Start ()
	{
		// Each Start creates a new copy of the canvas, and every lookup below is searched under
		// this copy's root path.
		menuPanelCanvasObj = Object.Instantiate(menuPanelCanvasPrefab);

		// For a copy without a parent, the path is "/" plus its name, which Instantiate suffixes
		// with "(Clone)".
		var pageParentPath = GetGameObjectPath(menuPanelCanvasObj) ;

		// GameObject.Find returns only active objects, so all lookups must happen before
		// menuPanelObj and toggleMenuPanelObj are deactivated further down.
		menuPanelObj = GameObject.Find(pageParentPath + "/ZenmezaMenuPanel");

		toggleMenuPanelObj = GameObject.Find (pageParentPath + "/ZenmezaMenuPanel/ToggleMenuButton/Panel");

		menuRewardButtonObj = GameObject.Find (pageParentPath + "/ZenmezaMenuPanel/ToggleMenuButton/Panel/Button1");

		menuAchievementsButtonObj = GameObject.Find (pageParentPath + "/ZenmezaMenuPanel/ToggleMenuButton/Panel/Button2");

		menuTermsButtonObj = GameObject.Find (pageParentPath + "/ZenmezaMenuPanel/ToggleMenuButton/Panel/Button3");

        menuAccountButtonObj = GameObject.Find(pageParentPath + "/ZenmezaMenuPanel/ToggleMenuButton/Panel/Button4");

		closePanelButtonObj = GameObject.Find (pageParentPath + "/ZenmezaMenuPanel/ClosePanelButton");
				
		if (menuPanelCanvasObj != null) 
		{
			menuPanelCanvasObj.SetActive(true);
		}	


		if (uiRewardsPage != null) 
		{
			// All three pages receive the same canvas copy that was created above.
			uiRewardsPage.setMenuPanelCanvasObj(menuPanelCanvasObj);
		} 
		else
		{
			Debug.LogWarning("ZenmezaGui_UIMenuPanel: Start: warning uiRewardsPage is null!");
		}

		if (uiTermsPage != null) 
		{
			uiTermsPage.setMenuPanelCanvasObj(menuPanelCanvasObj);
		} 
		else
		{
			Debug.LogWarning("ZenmezaGui_UIMenuPanel: Start: warning uiTermsPage is null!");
		}

		
		if (uiAccountPage != null) 
		{
			uiAccountPage.setMenuPanelCanvasObj(menuPanelCanvasObj);
		} 
		else
		{
			Debug.LogWarning("ZenmezaGui_UIMenuPanel: Start: warning uiAccountPage is null!");
		}

		
		if (closePanelButtonObj != null) 
		{
			closePanelButton = closePanelButtonObj.GetComponent<UnityEngine.UI.Button>();
			// RemoveAllListeners clears only listeners added from script; listeners set in the
			// inspector still fire.
			closePanelButton.onClick.RemoveAllListeners();
			closePanelButton.onClick.AddListener(() => { if(debugLevel > 0) Debug.Log ("Button " + closePanelButton.name + " has been clicked!"); onClickClosePanel ();});
		}
		else
		{
			Debug.LogWarning("ZenmezaGui_UIMenuPanel closePanelButtonObj is missing!");
		}

		if (toggleMenuPanelObj != null) 
		{
			// The toggle sub-panel starts hidden, and nothing in this class activates it again.
			toggleMenuPanelObj.SetActive (false);
		} 
		else
		{
			Debug.LogWarning("ZenmezaGui_UIMenuPanel toggleMenuPanelObj is missing!");
		}

		if (menuRewardButtonObj != null) 
		{
			UnityEngine.UI.Button button = menuRewardButtonObj.GetComponent<UnityEngine.UI.Button>();
			button.onClick.RemoveAllListeners();
			// Each block declares its own local button, so each lambda logs the name of the button
			// that was actually clicked.
			button.onClick.AddListener(() => { if(debugLevel > 0) Debug.Log ("Button " + button.name + " has been clicked!"); ShowMenuRewardsPage ();});
		}
		else
		{
			Debug.LogWarning("ZenmezaGui_UIMenuPanel menuRewardButtonObj is missing!");
		}

		if (menuAchievementsButtonObj != null) 
		{
			UnityEngine.UI.Button button = menuAchievementsButtonObj.GetComponent<UnityEngine.UI.Button>();
			button.onClick.RemoveAllListeners();
			// This button only closes the three pages, because no achievements page is referenced
			// by this class.
			button.onClick.AddListener(() => { if(debugLevel > 0) Debug.Log ("Button " + button.name + " has been clicked!"); ShowMenuAchievementsPage ();});
		}
		else
		{
			Debug.LogWarning("ZenmezaGui_UIMenuPanel menuAchievementsButtonObj is missing!");
		}

		if (menuTermsButtonObj != null) 
		{
			UnityEngine.UI.Button button = menuTermsButtonObj.GetComponent<UnityEngine.UI.Button>();
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => { if(debugLevel > 0) Debug.Log ("Button " + button.name + " has been clicked!"); ShowTermsPage ();});
		}
		else
		{
			Debug.LogWarning("ZenmezaGui_UIMenuPanel menuTermsButtonObj is missing!");
		}

		if (menuAccountButtonObj != null) 
		{
			UnityEngine.UI.Button button = menuAccountButtonObj.GetComponent<UnityEngine.UI.Button>();
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => { if(debugLevel > 0) Debug.Log ("Button " + button.name + " has been clicked!"); ShowAccountPage ();});
		}
		else
		{
			Debug.LogWarning("ZenmezaGui_UIMenuPanel menuAccountButtonObj is missing!");
		}

		if (menuPanelObj != null) 
		{
			// Hiding the menu panel comes last, after every Find call below it has already run.
			menuPanelObj.SetActive (false);
		} 
		else
		{
			Debug.LogWarning("ZenmezaGui_UIMenuPanel: menuPanelObj is null!");		
		}

	}
	
	// Update is called once per frame
	void Update ()
	{

	}
	
	/// <summary>
	/// Start overwrites this value with its own canvas copy, so a value set before Start does not
	/// last.
	/// </summary>
	public void setMenuPanelCanvasObj(GameObject inputMenuPanelCanvasObj)
	{
		menuPanelCanvasObj = inputMenuPanelCanvasObj;
	}
	
	public void ShowMenuPanel()
	{
		if(debugLevel > 0) Debug.Log("ZenmezaGui_UIMenuPanel: ShowMenuPanel: ");
		if (menuPanelObj != null) 
		{	
			menuPanelObj.SetActive(true);

		} 
		else
		{
			Debug.LogWarning("ZenmezaGui_UIMenuPanel: ShowMenuPanel: menuPanelObj is null!");
		}
	}
	
	public void ShowMenuRewardsPage()
	{
		if(debugLevel > 0) Debug.Log("ZenmezaGui_UIMenuPanel: ShowMenuRewardsPage: ");
		if (uiRewardsPage != null) 
		{
			// The rewards page opens first, and the terms and account pages close after it.
			uiRewardsPage.ShowRewardsPage();
		}
		
		if (uiTermsPage != null) 
		{
			uiTermsPage.onClickClosePanel();
		}
		
		if (uiAccountPage != null) 
		{
			uiAccountPage.onClickClosePanel();
		}

	}
	
	public void ShowMenuAchievementsPage()
	{
		if(debugLevel > 0) Debug.Log("ZenmezaGui_UIMenuPanel: ShowMenuAchievementsPage: ");
		
		if (uiRewardsPage != null) 
		{
			uiRewardsPage.onClickClosePanel();
		}
		
		if (uiTermsPage != null) 
		{
			uiTermsPage.onClickClosePanel();
		}

		if (uiAccountPage != null) 
		{
			uiAccountPage.onClickClosePanel();
		}
	}

	public void ShowTermsPage()
	{
		if(debugLevel > 0) Debug.Log("ZenmezaGui_UIMenuPanel: ShowTermsPage: ");
		if (uiRewardsPage != null) 
		{
			uiRewardsPage.onClickClosePanel();
		}
		
		if (uiTermsPage != null) 
		{
			uiTermsPage.ShowTermsPage();
		}
		
		if (uiAccountPage != null) 
		{
			uiAccountPage.onClickClosePanel();
		}
	}
	
	public void ShowAccountPage()
	{
		if(debugLevel > 0) Debug.Log("ZenmezaGui_UIMenuPanel: ShowAccountPage: ");

		if (uiRewardsPage != null)
		{
			uiRewardsPage.onClickClosePanel();
		}
		else
		{
			// Only ShowAccountPage warns about missing pages; the other show methods skip them
			// silently.
			Debug.LogWarning("ZenmezaGui_UIMenuPanel: ShowAccountPage: uiRewardsPage is missing!");
		}
		
		if (uiTermsPage != null) 
		{
			uiTermsPage.onClickClosePanel();
		}
		else
		{
			Debug.LogWarning("ZenmezaGui_UIMenuPanel: ShowAccountPage: uiTermsPage is missing!");
		}
		
		if (uiAccountPage != null) 
		{
			uiAccountPage.ShowAccountPage();
		}
		else
		{
			Debug.LogWarning("ZenmezaGui_UIMenuPanel: ShowAccountPage: uiAccountPage is missing!");
		}

	}

	public void onClickClosePanel()
	{
		if(debugLevel > 0) Debug.Log("ZenmezaGui_UIMenuPanel: onClickClosePanel: ");
		if (menuPanelObj != null) 
		{	
			menuPanelObj.SetActive(false);
		} 
		
		if (uiRewardsPage != null)
		{
			uiRewardsPage.onClickClosePanel();	
			// Only the rewards page is also hidden through the static Zenmeza call when the whole
			// panel closes.
			Zenmeza.hideRewardsPage();
		}
		
		if (uiTermsPage != null) 
		{
			uiTermsPage.onClickClosePanel();
		}
		
		if (uiAccountPage != null) 
		{
			uiAccountPage.onClickClosePanel();
		}
	}

	/// <summary>
	/// Walks up to the root, putting "/name" in front at each level; for C under B under A, the
	/// path goes from "/C" to "/B/C" to "/A/B/C".
	/// </summary>
	public static string GetGameObjectPath(GameObject obj)
	{
		string path = "/" + obj.name;
		while (obj.transform.parent != null)
		{
			obj = obj.transform.parent.gameObject;
			path = "/" + obj.name + path;
		}
		return path;
	}
	
}
