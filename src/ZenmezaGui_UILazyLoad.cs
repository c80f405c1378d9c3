/*
 * Watches one entry of a scrolling rewards list and asks Zenmeza to refresh that entry's reward
 * data when the entry comes into the scroll viewport. Start finds the RectTransforms of the scroll
 * view, its content and this object's parent, then schedules positionCheck once per second. Each
 * check maps the parent's top and bottom edges into the content's coordinates and tests them
 * against a window from the content's anchored y to that plus the viewport height. The visible,
 * reachedTop and reachedBottom flags latch so that data requests and logs fire once per
 * transition, not on every check.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZenmezaGui_UILazyLoad : MonoBehaviour
{
  public GameObject scrollView;
  public GameObject contentObj;
  public GameObject parentGameObj;

  /// <summary>
  /// Passed to Zenmeza.updateRewardData and used to tag every log line.
  /// </summary>
  public int rewardIndex;

  private RectTransform currentRectTrans;
  private RectTransform scrollViewTrans;
  private RectTransform contentRectTrans;

  private Rect currentRect;
  private Rect scrollViewRect;

  private ScrollRect scrollRect;

  private string gameObjectPathStr;

  /// <summary>
  /// Private and not serialized, so it stays 0 unless changed here; every log call in this class
  /// needs it above 0.
  /// </summary>
  private int debugLevel = 0;
  /// <summary>
  /// Set when the entry enters the window and cleared when it leaves, so updateRewardData runs
  /// again only after the entry has left and come back.
  /// </summary>
  private bool visible;
  private bool valid;
  private bool reachedTop;
  private bool reachedBottom;

	// Use this for initialization
	void Start ()
  {
    gameObjectPathStr = GetGameObjectPath(base.gameObject);
    valid = true;
    if (scrollView != null)
    {
      scrollViewTrans = scrollView.GetComponent<RectTransform>();
      if (debugLevel > 0)
      {
        Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: scrollViewTrans.Rect.height: " + scrollViewTrans.rect.height);
      }
      if (debugLevel > 0)
      {
        Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: scrollViewTrans.anchorMin.y: " + scrollViewTrans.anchorMin.y);
      }

      scrollRect = scrollView.GetComponent<ScrollRect>();
      if (scrollRect != null)
      {
        if (scrollRect.content == null)
        {
          Debug.LogWarning("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: scrollRect.content is null!");
        }
      }
      else
      {
        Debug.LogWarning("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: scrollRect is null!");
      }
    }
    if (contentObj != null)
    {
      contentRectTrans = contentObj.GetComponent<RectTransform>();
      if (debugLevel > 0)
      {
        Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: contentObj.rect.anchoredPosition.y: " + contentRectTrans.anchoredPosition.y);
      }
      if (debugLevel > 0)
      {
        Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: contentObj.rect.sizeDelta.y: " + contentRectTrans.sizeDelta.y);
      }
    }

    // This object must have a parent; GetGameObjectParent dereferences transform.parent without a
    // check.
    parentGameObj = GetGameObjectParent(base.gameObject);
    currentRectTrans = parentGameObj.GetComponent<RectTransform>(); 
    
    if (currentRectTrans != null)
    {   
      float windowMinimumY;
      float windowMaximumY;
      // Top and bottom edges of the parent: anchored y plus and minus half its height, e.g. y -150
      // and height 100 give -100 and -200. These locals only feed the logs below.
      windowMinimumY = currentRectTrans.anchoredPosition.y + (currentRectTrans.sizeDelta.y  / 2.0f);
      windowMaximumY = currentRectTrans.anchoredPosition.y - (currentRectTrans.sizeDelta.y / 2.0f);
      if (debugLevel > 0)
      {
        Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: currentRect: miny: " + windowMinimumY);
      }
      if (debugLevel > 0)
      {
        Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: currentRect: maxy: " + windowMaximumY);
      }
    }

    // The first call runs at once and then every 1.0 s; the method is found by name, so renaming
    // positionCheck breaks the schedule without any compile error.
    InvokeRepeating("positionCheck", 0.0f, 1.0f);
  }

  private void positionCheck ()
  {
    // Missing references turn every check into a no-op; contentRectTrans is assumed non-null
    // whenever contentObj is set.
    if (scrollViewTrans != null && currentRectTrans != null && valid)
    {
      if (contentObj != null)
      {
        float roundedContentPosition;
        float contentMin;
        float contentMax;
        float contentBottomPosition;
        float contentTopPosition;
        // Example: content height 1000 and anchored y 200 with a 400-high viewport give contentMin
        // 200, contentMax 600, bottom 500 and top -500.
        roundedContentPosition = Mathf.Round(contentRectTrans.anchoredPosition.y);
        contentMin = Mathf.Round(contentRectTrans.anchoredPosition.y);
        contentMax = Mathf.Round(contentRectTrans.anchoredPosition.y + scrollViewTrans.rect.height);
        contentBottomPosition = Mathf.Round(contentRectTrans.sizeDelta.y / 2.0f);
        contentTopPosition = Mathf.Round(contentRectTrans.sizeDelta.y / 2.0f) * -1.0f;
        
        float windowMinimumY;
        float windowMaximumY;
        // Same edge formula as in Start; both values are then negated and shifted by
        // contentTopPosition into the content's coordinates.
        windowMinimumY = currentRectTrans.anchoredPosition.y + (currentRectTrans.sizeDelta.y  / 2.0f);
        windowMaximumY = currentRectTrans.anchoredPosition.y - (currentRectTrans.sizeDelta.y / 2.0f);
        //convert the local values to the content's coordinate system

        windowMinimumY = (windowMinimumY * (-1.0f)) + contentTopPosition;
        windowMaximumY = (windowMaximumY * (-1.0f)) + contentTopPosition;

        // Continuing the example, a parent at y -750 with height 100 has edges -700 and -800,
        // which map to 200 and 300; both lie in 200..600, so it counts as visible. At least one
        // edge must fall inside the window to count.
        if ((contentMin <= windowMinimumY && windowMinimumY <= contentMax) || (contentMin <= windowMaximumY && windowMaximumY <= contentMax))
        {
          if (!visible)
          {
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: scrollRect visible[" + rewardIndex + "]:");
            }
            visible = true;
            // Runs only on a change from not visible to visible.
            Zenmeza.updateRewardData(rewardIndex);
          }
          
        }
        else
        {
          if (visible)
          {
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: scrollRect invisible[" + rewardIndex + "]:");
            }
            visible = false;
          }
        }

        // Rounded values are compared exactly. With content height 1000, a rounded anchored y of
        // 500 marks the bottom, and this branch only logs and sets the latch.
        if(roundedContentPosition == contentBottomPosition) //this is how the scroll view knows if you've reached the end of a list
        {
          if (!reachedBottom)
          {
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: reached bottom!");
            }
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: roundedPosition: " + roundedContentPosition);
            }
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: topPosition: " + contentTopPosition);
            }
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: bottomPosition: " + contentBottomPosition);
            }
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: currentRect: miny: " + windowMinimumY);
            }
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: currentRect: maxy: " + windowMaximumY);
            }
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: scrollViewTrans.Rect.height: " + scrollViewTrans.rect.height);
            }
            reachedBottom = true;
          }
        }
        else
        {
          // Clearing the latch lets the bottom be reported again after scrolling away and back.
          reachedBottom = false;
        }

        // The top is the negated half height, -500 in the example above.
        if( roundedContentPosition == contentTopPosition) //this is how the scroll view knows if you've reached the end of a list
        {
          if (!reachedTop)
          {
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: reached top!");
            }
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: roundedPosition: " + roundedContentPosition);
            }
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: topPosition: " + contentTopPosition);
            }
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: bottomPosition: " + contentBottomPosition);
            }
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: currentRect: miny: " + windowMinimumY);
            }
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: currentRect: maxy: " + windowMaximumY);
            }
            if (debugLevel > 0)
            {
              Debug.Log("ZenmezaGui_UILazyLoad[" + rewardIndex + "]: scrollViewTrans.Rect.height: " + scrollViewTrans.rect.height);
            }
            
            reachedTop = true;
          }
        }
        else
        {
          reachedTop = false;
        }      
      }
    }
    
  }

  // Update is called once per frame
	void Update ()
  {
  }

  /// <summary>
  /// Returns the direct parent's GameObject; a root object has no parent here.
  /// </summary>
  public static GameObject GetGameObjectParent(GameObject obj)
  {
    return obj.transform.parent.gameObject;
  }

  public static string GetGameObjectPath(GameObject obj)
  {
    // Builds the path from the root down, e.g. an object Item under List under Canvas yields
    // "/Canvas/List/Item".
    string path = "/" + obj.name;
    while (obj.transform.parent != null)
    {
      obj = obj.transform.parent.gameObject;
      path = "/" + obj.name + path;
    }
    return path;
  }
}
