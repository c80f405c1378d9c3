/*
 * Builds and runs a scrollable rewards list in a Unity UI canvas, with the list of rewards sorted
 * by LP cost, highest first. setMenuPanelCanvasObj must be called first: it finds the panel, the
 * three template panels and the scroll view by absolute hierarchy path, then hides the panel.
 * ShowRewardsPage opens the panel and calls Update_RewardsPageData, which destroys earlier clones,
 * clones the summary, details and redeem templates once per reward and fills them through
 * updateRewardPanelData. The three clone lists are parallel by reward index, which
 * updateRewardData and updateReward rely on later; closing the panel destroys the clones and sets
 * the lists to null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Relies on userRewards, userLPBalance and debugLevel from the base page; debugLevel above 0 adds
/// progress logs and above 1 adds one log per destroyed clone.
/// </summary>
public class ZenmezaGui_UIRewardsPage : ZenmezaGui_BaseRewardsPage {
    
    /// <summary>
    /// Canvas root passed in from outside; every lookup path in this class starts from its absolute
    /// path.
    /// </summary>
    private GameObject menuPanelCanvasObj = null;
    public ZenmezaGui_UIMenuPanel uiMenuPanel;
    
    private GameObject rewardsPanelObj = null;
    private GameObject closePanelButtonObj = null;
    private GameObject messagePanelObj = null;
    
    /// <summary>
    /// Template summary row: it is cloned once per reward and its RectTransform sets the position,
    /// height and size of every clone, including the details and redeem clones.
    /// </summary>
    private GameObject rewardEntryObj = null;
    /// <summary>
    /// Container that all clones are parented to, so they scroll with the list.
    /// </summary>
    private GameObject subpanelObj = null;
    private GameObject labelPointsObj = null;
    
    /// <summary>
    /// Templates for the details and redeem panels; each reward gets its own copy, and the row's
    /// buttons show or hide that copy.
    /// </summary>
    private GameObject rewardEntryDetailsObj = null;
    private GameObject rewardEntryRedeemObj = null;
    
    private GameObject scrollViewObj = null;
    private ScrollRect scrollRect = null;
    
    private Button closePanelButton = null;
    
    /// <summary>
    /// Parallel lists of clones: index i of each list belongs to userRewards[i]; null means no list
    /// is built, which updateRewardData treats as nothing to update.
    /// </summary>
    private List<GameObject> rewardGameObjlist = null;
    private List<GameObject> rewardDetailsGameObjlist = null;
    private List<GameObject> rewardRedeemGameObjlist = null;
    
    /// <summary>
    /// Absolute path of the canvas, such as "/MyCanvas", with child names appended to it to build
    /// the GameObject.Find paths below.
    /// </summary>
    private string zenmezaCanvasPath = string.Empty;
    
    // Use this for initialization
    void Start () {
    }

    /// <summary>
    /// Must run before ShowRewardsPage, since every other method works on the objects found here;
    /// each missing object is logged and left null.
    /// </summary>
    public void setMenuPanelCanvasObj(GameObject inputMenuPanelCanvasObj) {
        menuPanelCanvasObj = inputMenuPanelCanvasObj;
        zenmezaCanvasPath = GetGameObjectPath(menuPanelCanvasObj);
        // GameObject.Find only returns active objects, so these lookups have to happen before the
        // panels are hidden at the end of this method.
        rewardsPanelObj = GameObject.Find (zenmezaCanvasPath + "/ZenmezaMenuPanel/RewardsPanel");
        messagePanelObj = GameObject.Find (zenmezaCanvasPath + "/ZenmezaMenuPanel/RewardsPanel/MessagePanel");
        rewardEntryObj = GameObject.Find (zenmezaCanvasPath + "/ZenmezaMenuPanel/RewardsPanel/ScrollView/MultiRewardPanel/RewardPanel");
        subpanelObj = GameObject.Find (zenmezaCanvasPath + "/ZenmezaMenuPanel/RewardsPanel/ScrollView/MultiRewardPanel");
        labelPointsObj = GameObject.Find (zenmezaCanvasPath + "/ZenmezaMenuPanel/RewardsPanel/PointsText");
        
        rewardEntryDetailsObj = GameObject.Find (zenmezaCanvasPath + "/ZenmezaMenuPanel/RewardsPanel/ScrollView/MultiRewardPanel/RewardPanelDetails");
        rewardEntryRedeemObj = GameObject.Find (zenmezaCanvasPath + "/ZenmezaMenuPanel/RewardsPanel/ScrollView/MultiRewardPanel/RewardPanelRedeem");
        
        if (rewardsPanelObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: rewardsPanelObj is null!");
        }
        if (messagePanelObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: messagePanelObj is null!");
        }
        if (rewardEntryObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: rewardEntryObj is null!");
        }
        if (subpanelObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: subpanelObj is null!");
        }
        if (labelPointsObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: labelPointsObj is null!");
        }
        if (rewardEntryDetailsObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: rewardEntryDetailsObj is null!");
        }
        if (rewardEntryRedeemObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: rewardEntryRedeemObj is null!");
        }
        
        scrollViewObj = GameObject.Find (zenmezaCanvasPath + "/ZenmezaMenuPanel/RewardsPanel/ScrollView");
        if (scrollViewObj != null) {
            scrollRect = scrollViewObj.GetComponent<ScrollRect>();
        } else {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: scrollViewObj is null!");
        }  
        
        // Both panels start hidden; ShowRewardsPage later sets rewardsPanelObj active, and that
        // check for an already active panel depends on this.
        if (messagePanelObj != null) {
            messagePanelObj.SetActive(false);
        } else {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: messagePanelObj is null!");
        }
        if (rewardsPanelObj != null) {
            rewardsPanelObj.SetActive(false);
        } else {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: rewardsPanelObj is null!");
        }
    }
    
    // Update is called once per frame
    void Update () {

    }
    
    /// <summary>
    /// After the base update, sorts userRewards in place by lp, highest first; for example, lp
    /// values 100, 500 and 250 come out as 500, 250, 100, and these positions become the row
    /// indexes.
    /// </summary>
    public override void updateUserRewards(List<ZenmezaDataManager.Reward> inputUserRewards) {
        base.updateUserRewards(inputUserRewards);
        
        userRewards.Sort(delegate(ZenmezaDataManager.Reward x, ZenmezaDataManager.Reward y)
        {
            return y.lp.CompareTo(x.lp);
        });
    }
    
    /// <summary>
    /// Opens the page and rebuilds every row each time it is opened; a second call while the panel
    /// is already open returns early without rebuilding.
    /// </summary>
    public override void ShowRewardsPage() {
        if (debugLevel > 0) {
            Debug.Log ("ZenmezaGui_UIRewardsPage: ShowRewardsPage: ");   
        }
        
        if (rewardsPanelObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: rewardsPanelObj is null!");
            return;
        }
        
        if (rewardsPanelObj.activeSelf) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: rewardsPanelObj is already active!");
            return;
        }
        
        // The panel must be active before Update_RewardsPageData, because the child lookups there
        // use GameObject.Find, which skips inactive objects.
        if (rewardsPanelObj != null) {
            rewardsPanelObj.SetActive (true);
        }
        if (uiMenuPanel != null) {
            uiMenuPanel.ShowMenuPanel();
        }
        
        Update_RewardsPageData();
        
        if (scrollRect != null) {
            // In a ScrollRect a vertical normalized position of 1 is the top, so the list opens at
            // its first, most expensive reward.
            scrollRect.normalizedPosition = Vector2.one;
        } else {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage scrollRect is missing!");            
        }
    }
    
    /// <summary>
    /// Hides the page and destroys all clones; after this, updateRewardData warns and returns
    /// because the lists are null.
    /// </summary>
    public void onClickClosePanel() {
        if (rewardsPanelObj != null) {
            rewardsPanelObj.SetActive(false); 
        }
        removeObjects();
    }
    
    /// <summary>
    /// Creates only the lists that are null, so in the normal rebuild, right after removeObjects,
    /// all three start empty.
    /// </summary>
    private void initializeObjectLists() {
        if (rewardGameObjlist == null) {
            rewardGameObjlist = new List<GameObject>();
        }
        if (rewardDetailsGameObjlist == null) {
            rewardDetailsGameObjlist = new List<GameObject>();
        }
        if (rewardRedeemGameObjlist == null) {
            rewardRedeemGameObjlist = new List<GameObject>();
        }
    }
    
    /// <summary>
    /// Destroys the clones in each list and sets the list to null; Unity's Object.Destroy takes
    /// effect at the end of the current frame, not at once.
    /// </summary>
    private void removeObjects() {
        if (rewardGameObjlist != null) {
            if (debugLevel > 0) {
                Debug.Log("destroying rewardGameObjectList entries: " + rewardGameObjlist.Count);
            }
            
            foreach (GameObject rewardGameObj in rewardGameObjlist) {
                if (debugLevel > 1) {
                    Debug.Log("destroying rewardGameObject: " + rewardGameObj.name);
                }
                UnityEngine.Object.Destroy(rewardGameObj);
            }
            rewardGameObjlist.Clear();
            rewardGameObjlist = null;
        }
        
        if (rewardDetailsGameObjlist != null) {
            if (debugLevel > 0) {
              Debug.Log("destroying rewardDetailsGameObjlist entries: " + rewardDetailsGameObjlist.Count);
            }
            foreach (GameObject rewardDetailsGameObj in rewardDetailsGameObjlist) {
                if (debugLevel > 1) {
                  Debug.Log("destroying rewardDetailsGameObj: " + rewardDetailsGameObj.name);
                }
                UnityEngine.Object.Destroy(rewardDetailsGameObj);
            }
            rewardDetailsGameObjlist.Clear();
            rewardDetailsGameObjlist = null;
        }
        
        if (rewardRedeemGameObjlist != null) {
            if (debugLevel > 0) {
                Debug.Log("destroying rewardRedeemGameObjlist entries: " + rewardRedeemGameObjlist.Count);
            }
            foreach (GameObject rewardRedeemGameObj in rewardRedeemGameObjlist) {
                if (debugLevel > 1) {
                  Debug.Log("destroying rewardRedeemGameObj: " + rewardRedeemGameObj.name);
                }
                UnityEngine.Object.Destroy(rewardRedeemGameObj);
            }
            rewardRedeemGameObjlist.Clear();
            rewardRedeemGameObjlist = null;
        }
    }
    
    /// <summary>
    /// Refreshes the image of an already built row, for example once a reward's texture has
    /// arrived. userRewards[rewardIndex] is read before any range check, so rewardIndex must be a
    /// valid index into userRewards.
    /// </summary>
    public override void updateRewardData(int rewardIndex) {
        if (debugLevel > 0) {
            Debug.Log ("ZenmezaGui_RewardsPage: updateRewardData: " + rewardIndex);        
        }

        ZenmezaDataManager.Reward reward = userRewards[rewardIndex];
        
        GameObject rewardGameObj = null;
        GameObject rewardTextureObj = null;
        if (rewardGameObjlist != null) {
            // Returns with a warning if the rows are not built or the index is past the last row.
            if (rewardIndex < rewardGameObjlist.Count) {
                rewardGameObj = rewardGameObjlist[rewardIndex];
            } else {
                Debug.LogWarning("ZenmezaGui_RewardsPage: updateRewardData: " + rewardIndex + " out of range " + rewardGameObjlist.Count);                    
                return;
            }
        } else {
            Debug.LogWarning("ZenmezaGui_RewardsPage: updateRewardData: rewardGameObjlist is null!");                
            return;
        }
        
        // Each clone has a unique name such as "rewardEntry2", so its absolute path resolves to
        // that clone and not to the template or another row.
        string rewardGameObjPath = GetGameObjectPath(rewardGameObj);
        
        rewardTextureObj = GameObject.Find(rewardGameObjPath + "/RawImage");
        if (rewardTextureObj != null) {
            RawImage rewardRawImage = rewardTextureObj.GetComponent<RawImage>();
            if (reward.tex != null) {
                // The texture is set only when the RawImage exists and is enabled; otherwise the
                // row keeps its current image.
                if (rewardRawImage != null && rewardRawImage.enabled) {
                    rewardRawImage.texture = reward.tex;
                } else {
                    Debug.Log ("UITexture texture1 is invalid!");
                }
            } else {
                Debug.Log("userRewards texture is null!");                
            }
        } else {
            Debug.LogWarning("ZenmezaGui_RewardsPage: updateRewardData: " + rewardIndex + " texture1Obj not found!");                    
        }  
    }
    
    /// <summary>
    /// Rebuild order matters: show the balance, destroy the old clones, make new lists, activate
    /// the templates so clones start active and their children can be found, clone and fill each
    /// reward, then hide the templates so only clones show.
    /// </summary>
    private void Update_RewardsPageData() {    
        if (rewardEntryObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: RewardPanel not found!");
        }
        
        if (labelPointsObj != null) {
            Text textComp = labelPointsObj.GetComponent<Text>();
            // Shows the balance with an " LP" suffix, for example 1200 becomes "1200 LP".
            textComp.text = userLPBalance.ToString() + " LP";

            if (debugLevel > 0) {
                Debug.Log("ZenmezaGui_UIRewardsPage: userLPBalance: " + userLPBalance);            
            }
        } else {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: RewardsPanel/PointsText not found!");
        }
        
        removeObjects();
        
        initializeObjectLists();
        
        // With no rewards nothing is cloned and the lists stay empty, so updateRewardData warns
        // that any index is out of range.
        if (userRewards != null && userRewards.Count > 0) {
            
            rewardEntryObj.SetActive(true);
            rewardEntryDetailsObj.SetActive(true);
            rewardEntryRedeemObj.SetActive(true);

            for (int i = 0; i < userRewards.Count; i++) {
                ZenmezaDataManager.Reward rewardObj = userRewards[i];
                if (debugLevel > 0) {
                    Debug.Log("Reward[" + i + "] name: " + rewardObj.name);
                }
                
                    GameObject rewardDuplicate = GameObject.Instantiate (rewardEntryObj);
                    // The index in the name keeps each clone's hierarchy path unique, which the
                    // Find calls in updateRewardPanelData and updateRewardData rely on.
                    rewardDuplicate.name = "rewardEntry" + i;
                    placeRewardDuplicate(rewardDuplicate, i);
                
                
                GameObject rewardEntryDetailsDuplicate = GameObject.Instantiate(rewardEntryDetailsObj);
                rewardEntryDetailsDuplicate.name = "rewardEntryDetailsDuplicate" + i;
                placeRewardDuplicate(rewardEntryDetailsDuplicate, i);
                
                GameObject rewardEntryRedeemDuplicate = GameObject.Instantiate(rewardEntryRedeemObj);
                rewardEntryRedeemDuplicate.name = "rewardEntryRedeemDuplicate" + i;
                placeRewardDuplicate(rewardEntryRedeemDuplicate, i);
                
                // Fills the clones while they are still active, then stores them under index i in
                // the three lists so later calls can find them by reward index.
                updateRewardPanelData(rewardObj, i, rewardDuplicate, rewardEntryDetailsDuplicate, rewardEntryRedeemDuplicate);
                
                rewardGameObjlist.Add (rewardDuplicate);
                rewardDetailsGameObjlist.Add(rewardEntryDetailsDuplicate);
                rewardRedeemGameObjlist.Add(rewardEntryRedeemDuplicate);
            }

            
            
            // Templates are hidden only after cloning, so each clone is copied while it is active.
            rewardEntryObj.SetActive(false);
            rewardEntryDetailsObj.SetActive(false);
            rewardEntryRedeemObj.SetActive(false);
            
            // Details and redeem clones start hidden; the row's Details and Redeem buttons toggle
            // them.
            if (rewardDetailsGameObjlist != null) {
                foreach (GameObject rewardDetailsGameObj in rewardDetailsGameObjlist) {
                    if (debugLevel > 0) {
                      Debug.Log("hiding rewardDetailsGameObj: " + rewardDetailsGameObj.name);
                    }
                    rewardDetailsGameObj.SetActive(false);
                }
            }
            
            if (rewardRedeemGameObjlist != null) {
                foreach (GameObject rewardRedeemGameObj in rewardRedeemGameObjlist) {
                    if (debugLevel > 0) {
                      Debug.Log("hiding rewardRedeemGameObj: " + rewardRedeemGameObj.name);
                    }
                    rewardRedeemGameObj.SetActive(false);
                }
            }

        } else {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage: no rewards to display!");
        }
    }
    
    /// <summary>
    /// Parents a clone to the list container and stacks it below the template by whole row heights.
    /// All three clones for a reward use the template summary row's rect, so they share the same
    /// slot.
    /// </summary>
    private void placeRewardDuplicate(GameObject rewardDuplicate, int i) {
        RectTransform rewardRectTransform = rewardEntryObj.GetComponent<RectTransform>();
        RectTransform rewardDuplicateRectTransform = rewardDuplicate.GetComponent<RectTransform>();
        
        // SetParent keeps world placement by default, which is why the local position, scale and
        // size are reset from the template afterwards.
        rewardDuplicate.transform.SetParent (subpanelObj.transform);
        float rewardHeight = rewardRectTransform.rect.height;
        rewardDuplicate.transform.localPosition = new Vector3(rewardEntryObj.transform.localPosition.x, rewardEntryObj.transform.localPosition.y, rewardEntryObj.transform.localPosition.z);
            
        // Row i sits i row heights below the template: with a height of 120 and a template
        // anchored y of -60, row 2 lands at -60 - 240 = -300.
        rewardDuplicateRectTransform.anchoredPosition = new Vector2(rewardRectTransform.anchoredPosition.x, rewardRectTransform.anchoredPosition.y - (rewardHeight * i));
        rewardDuplicate.transform.localScale = new Vector3(1f, 1f, 1f);
        rewardDuplicateRectTransform.sizeDelta = new Vector2(rewardRectTransform.sizeDelta.x, rewardRectTransform.sizeDelta.y);
    }
    
    /// <summary>
    /// Looks up the named children of one reward's three clones, fills their text and image, and
    /// connects their buttons. The details and redeem clones are briefly activated so
    /// GameObject.Find can reach their children, then hidden again at the end.
    /// </summary>
    public void updateRewardPanelData(ZenmezaDataManager.Reward reward, int rewardIndex, GameObject rewardDuplicate, GameObject rewardPanelDetailsObj, GameObject rewardPanelRedeemObj) {
        GameObject titleTextObj = null;
        GameObject descriptionTextObj = null;
        GameObject redeemButtonObj = null;
        GameObject emailLabelObj = null;
        GameObject textureObj = null;
        GameObject pointsTextObj = null;
        GameObject detailsButtonObj = null;
        GameObject redeemButton2Obj = null;
        
        string rewardDuplicateStr = GetGameObjectPath(rewardDuplicate);

        if (debugLevel > 0) {
            Debug.Log("ZenmezaGui_UIRewardsPage: updateRewardPanelData[" + rewardIndex + "]: " + rewardDuplicateStr);    
        }
        
        // These lookups find children by name under the clone's unique path; a missing child is
        // logged below, but the text assignments that follow read the found objects directly.
        titleTextObj = GameObject.Find(rewardDuplicateStr + "/RewardTitleText");
        textureObj = GameObject.Find(rewardDuplicateStr + "/RawImage");
        pointsTextObj = GameObject.Find(rewardDuplicateStr + "/RewardPointsText");
        detailsButtonObj = GameObject.Find(rewardDuplicateStr + "/ButtonDetails");
        redeemButton2Obj = GameObject.Find(rewardDuplicateStr + "/ButtonRedeem");
        
        rewardPanelDetailsObj.SetActive(true);
        string rewardDetailsStr = GetGameObjectPath(rewardPanelDetailsObj);
        descriptionTextObj = GameObject.Find(rewardDetailsStr + "/RewardDescriptionText");
        
        rewardPanelRedeemObj.SetActive(true);
        string rewardRedeemStr = GetGameObjectPath(rewardPanelRedeemObj);
        redeemButtonObj = GameObject.Find(rewardRedeemStr + "/SendRewardButton");
        emailLabelObj = GameObject.Find(rewardRedeemStr + "/EmailInputField/Text");
        
        if (titleTextObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage[" + rewardIndex + "]: RewardTitleText not found!");                    
        }
        if (descriptionTextObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage[" + rewardIndex + "]: RewardDescriptionText not found!");                    
        }
        if (textureObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage[" + rewardIndex + "]: RawImage not found!");                    
        }
        if (redeemButtonObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage[" + rewardIndex + "]: SendRewardButton not found!");                    
        }
        if (emailLabelObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage[" + rewardIndex + "]: EmailInputField/Text not found!");                    
        }
        if (pointsTextObj == null) {
            Debug.LogWarning("ZenmezaGui_UIRewardsPage[" + rewardIndex + "]: RewardPointsText not found!");                    
        }
        
        Text titleText = titleTextObj.GetComponent<Text>();
        titleText.text = reward.name;
        
        Text descriptionText = descriptionTextObj.GetComponent<Text>();
        descriptionText.text = reward.description;
        
        Text pointsText = pointsTextObj.GetComponent<Text>();
        // The cost is shown with an " LP" suffix, for example lp 500 becomes "500 LP".
        pointsText.text = reward.lp.ToString() + " LP";

        // Gives the lazy loader on this row's image the same row index that updateRewardData
        // takes.
        ZenmezaGui_UILazyLoad zenmezaGuiUILazyLoad = textureObj.GetComponent<ZenmezaGui_UILazyLoad>();
        if (zenmezaGuiUILazyLoad != null) {
            zenmezaGuiUILazyLoad.rewardIndex = rewardIndex;
        }
        
        RawImage rewardRawImage = textureObj.GetComponent<RawImage>();
        if (reward.tex != null) {
            if (rewardRawImage != null && rewardRawImage.enabled) {
                rewardRawImage.texture = reward.tex;
            } else {
                Debug.Log ("UITexture texture1 is invalid!");
            }
        } else if (debugLevel > 0) {
            Debug.Log("userRewards[" + rewardIndex + "] texture is null!");
        }
            
        // The redeem component on the send button gets the reward id, the row index and the Text
        // of the email field, and the click handler calls its OnClick.
        if (redeemButtonObj != null) { 
            ZenmezaGui_UIRewardsButton rewardsButton = redeemButtonObj.GetComponent<ZenmezaGui_UIRewardsButton>();
            rewardsButton.rewardIdStr = reward.id;
            rewardsButton.rewardRedeemIndex = rewardIndex;
            Text emailText = emailLabelObj.GetComponent<Text>();
            rewardsButton.emailUILabel = emailText;
            if (debugLevel > 0) {
                Debug.Log ("ZenmezaGui_NGUIInGameHook: emailLabel: " + emailText.text);
            }
            Button uiButton1 = redeemButtonObj.GetComponent<Button>();
            // Clears any listeners added from code before adding this row's handler, so one click
            // runs one handler.
            uiButton1.onClick.RemoveAllListeners();
            uiButton1.onClick.AddListener(() => 
            {
                Debug.Log("Button " + uiButton1.name + " has been clicked!");
                rewardsButton.OnClick();
            });
        } else {
            Debug.LogWarning("ZenmezaGui_NGUIInGameHook button1Obj is missing!");
        }
        
        
        // Each lambda captures this call's own details or redeem clone, so the buttons on row i
        // toggle only row i's panels.
        if (detailsButtonObj != null) {
            Button uiButton1 = detailsButtonObj.GetComponent<Button>();
            uiButton1.onClick.RemoveAllListeners();
            uiButton1.onClick.AddListener(() => 
            {
                if (debugLevel > 0) {
                    Debug.Log("Button " + uiButton1.name + " has been clicked!");
                }
                if (rewardPanelDetailsObj != null) {
                    if (!rewardPanelDetailsObj.activeSelf) {
                        rewardPanelDetailsObj.SetActive(true);
                    } else {
                        rewardPanelDetailsObj.SetActive(false);
                    }
                } else {
                    Debug.LogWarning ("ZenmezaGui_NGUIInGameHook rewardPanelDetailsObj is missing!");
                }
            });
        }
        
        if  (redeemButton2Obj != null) {
            Button uiButton1 = redeemButton2Obj.GetComponent<Button>();
            uiButton1.onClick.RemoveAllListeners();
            uiButton1.onClick.AddListener(() => 
            {
                if (debugLevel > 0) {
                    Debug.Log("Button " + uiButton1.name + " has been clicked!");
                }
                if (rewardPanelRedeemObj != null) {
                    if (!rewardPanelRedeemObj.activeSelf) {
                        rewardPanelRedeemObj.SetActive(true);
                    } else {
                        rewardPanelRedeemObj.SetActive(false);
                    }
                } else {
                    Debug.LogWarning ("ZenmezaGui_NGUIInGameHook rewardPanelRedeemObj is missing!");
                }
            });
            
        }
                  
        // Both sub-panels end hidden, whatever state the lookups above needed.
        rewardPanelDetailsObj.SetActive(false);
        rewardPanelRedeemObj.SetActive(false);
    }
    
    /// <summary>
    /// Shows the message panel with userRewards[rewardIndex].message and sets its close button to
    /// hide the panel again. The message objects are found by path under the rewards panel, so the
    /// rewards panel must be active.
    /// </summary>
    public override void updateReward(int rewardIndex) {
        if (debugLevel > 0) {
            Debug.Log ("ZenmezaGui_RewardsPage: updateReward: " + rewardIndex);    
        }
        
        if (messagePanelObj != null) {
            messagePanelObj.SetActive(true);
        }
        
        GameObject closeMessageButtonObj = GameObject.Find(zenmezaCanvasPath + "/ZenmezaMenuPanel/RewardsPanel/MessagePanel/CloseMessageButton");
        if (closeMessageButtonObj != null) {
            Button uiButton1 = closeMessageButtonObj.GetComponent<Button>();
            uiButton1.onClick.RemoveAllListeners();
            uiButton1.onClick.AddListener(() => 
            {
                if (debugLevel > 0) {
                  Debug.Log("Button " + uiButton1.name + " has been clicked!");
                }
                messagePanelObj.SetActive(false);
            });
        }
        
        GameObject messageTextObj = GameObject.Find(zenmezaCanvasPath + "/ZenmezaMenuPanel/RewardsPanel/MessagePanel/MessageText");
        Text messageText = messageTextObj.GetComponent<Text>();
        messageText.text = userRewards[rewardIndex].message;

    }
    
    /// <summary>
    /// Builds an absolute hierarchy path by walking up the parents: an object "RawImage" under
    /// "rewardEntry0" under "Canvas" gives "/Canvas/rewardEntry0/RawImage". GameObject.Find takes
    /// that form, with a leading slash, as a path from the scene root.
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
