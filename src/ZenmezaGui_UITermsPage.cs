/*
 * Shows and hides a terms panel found under a given UI canvas. setMenuPanelCanvasObj must run
 * first: it finds the panel while it is still active, because GameObject.Find skips inactive
 * objects, and then hides it. ShowTermsPage shows the panel and the menu panel, and
 * onClickClosePanel hides the terms panel again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZenmezaGui_UITermsPage : ZenmezaGui_BaseTermsPage {
    
    public ZenmezaGui_UIMenuPanel uiMenuPanel;
    
    private GameObject menuPanelCanvasObj = null;
    
    private GameObject termsPanelObj = null;
    
    private string zenmezaCanvasPath = string.Empty;
    
    // Use this for initialization
    void Start () {
        
    }
    
    // Update is called once per frame
    void Update () {
        
    }
    
    
    
    public void onClickClosePanel() {
        if (termsPanelObj != null) {
            termsPanelObj.SetActive(false); 
        }
    }
    
    /// <summary>
    /// If setMenuPanelCanvasObj has not run or the panel was not found, only the menu panel is
    /// shown.
    /// </summary>
    public override void ShowTermsPage() {
        if (debugLevel > 0) {
            Debug.Log ("ZenmezaGui_UITermsPage: ShowTermsPage: ");   
        }
        
        if (termsPanelObj != null) {
            termsPanelObj.SetActive (true);
        }
        if (uiMenuPanel != null) {
            uiMenuPanel.ShowMenuPanel();
        }

    }
    
    public void setMenuPanelCanvasObj(GameObject inputMenuPanelCanvasObj) {
        menuPanelCanvasObj = inputMenuPanelCanvasObj;
        zenmezaCanvasPath = GetGameObjectPath(menuPanelCanvasObj);
        termsPanelObj = GameObject.Find (zenmezaCanvasPath + "/ZenmezaMenuPanel/TermsPanel");
        
        if (termsPanelObj != null) {
            termsPanelObj.SetActive(false);
        } else {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: rewardsPanelObj is null!");
        }
    }
    
    /// <summary>
    /// Same absolute path builder as the rewards page: a panel "TermsPanel" under "Canvas" gives
    /// "/Canvas/TermsPanel".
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
