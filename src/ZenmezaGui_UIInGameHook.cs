using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ZenmezaGui_UIInGameHook : ZenmezaGui_BaseInGameHook
{
  public GameObject notificationCanvasPrefab;
  private GameObject notificationCanvasObj;

  private GameObject notificationObj;
  private GameObject notificationObjLabel1;
  private GameObject notificationObjLabel2;
  private GameObject notificationObjLabel3;

  private GameObject button1Obj;
  
  private Image notificationBackgroundImage;

  private Vector3 positionOriginal = Vector3.zero;
  private Vector3 positionTarget = Vector3.zero;
   
  private int popupTopOffset;

  //animation control params
  private float popupAppearDuration = 1.0f;
  private float popupRestDuration = 5.0f;
  private float popupDisappearDuration = 1.0f;
  private float minimum;
  private float maximum;
  private float startTime;
  private float endTime;
  private Button uiButton1;
  
  public PopupAnimationState popupState;
  
  private bool popupChangeStatus = false;

  private ScreenOrientation orientationOriginal;
  private ScreenOrientation orientationCurrent;

  private float screenHeightOriginal;
  private float screenWidthOriginal;

  private float offsetCurrent;

  private static bool showPopUp = false;

  //called when the rewards theme color changes
  public override void setBackgroundColor(Color inputBgColor)
  {
    base.setBackgroundColor(inputBgColor);
    if(notificationBackgroundImage != null)
    {
      notificationBackgroundImage.color = backgroundColor;
    }
  }

  //called when the rewards theme text color changes
  public override void setTextColor(Color inputTextColor)
  {
    base.setTextColor(inputTextColor);
    resetTextColor();
  }

  private void resetTextColor()
  {
    if(notificationObjLabel1 != null)
    {
      Text[] mytextCompts = notificationObjLabel1.GetComponents<Text>();
      Text mytextCompt = mytextCompts[0];
      mytextCompt.color = textColor;
    }
    if(notificationObjLabel2 != null)
    {
      Text[] mytextCompts = notificationObjLabel2.GetComponents<Text>();
      Text mytextCompt = mytextCompts[0];
      mytextCompt.color = textColor;
    }
    if(notificationObjLabel3 != null)
    {
      Text[] mytextCompts = notificationObjLabel3.GetComponents<Text>();
      Text mytextCompt = mytextCompts[0];
      mytextCompt.color = textColor;
    }
  }

  public enum PopupAnimationState 
  {
    Appear = 0,
    Rest = 1,
    Disappear = 2,
    Testmode = 3
  }

	// Use this for initialization
	public override void Start ()
  {
    if (debugLevel > 0)
    {
      Debug.Log("ZenmezaGui_UIInGameHook: start");
    }

    if(notificationObj != null)
    {
      if (debugLevel > 0)
      {
        Debug.Log("ZenmezaGui_UIInGameHook: screen width: " + Screen.width);
      } 
      if (debugLevel > 0)
      {
        Debug.Log("ZenmezaGui_UIInGameHook: screen height: " + Screen.height);
      }
    }

    orientationOriginal = Screen.orientation;
    orientationCurrent = Screen.orientation;
    screenWidthOriginal = Screen.width;
    screenHeightOriginal = Screen.height;

    if (debugLevel > 0)
    {
      Debug.Log("ZenmezaGui_UIInGameHook: Start: orientationOriginal: " + orientationOriginal);
    }

    StartCoroutine(CheckForChange());
  }

  IEnumerator CheckForChange()
  {
    while (true)
    {
      switch (Input.deviceOrientation)
      {
        case DeviceOrientation.FaceUp:
        case DeviceOrientation.FaceDown:
        case DeviceOrientation.Unknown:
          yield return null;
          break;
        default:
          yield return (int)orientationCurrent != (int)Input.deviceOrientation ? StartCoroutine(Coroutine_OrientationChanged()) : null;
          break;
      }
    }
  }

  IEnumerator Coroutine_OrientationChanged()
  {
    if (!showPopUp)
    {
      if ((int)orientationCurrent != (int)Input.deviceOrientation)
      {
        if (debugLevel > 0)
        {
          Debug.Log("ZenmezaGui_NGUIInGameHook: Coroutine_OrientationChanged: " + Input.deviceOrientation);
        }
        orientationCurrent = (ScreenOrientation)Input.deviceOrientation;
      }
    }
    else
    {
      this.cancelPopup();
    }
    yield return null;
  }

  public override void Update ()
  {
    //popoup animation
    if (showPopUp)
    {
      //update top offset
      if (popupState == PopupAnimationState.Appear)
      {
        if (popupTopOffset < (int)maximum) //move from top down
        {
          float fraction = (Time.time - startTime) / popupAppearDuration;
          popupTopOffset = (int)Mathf.Lerp(minimum, maximum, fraction);
          notificationObj.transform.localPosition = Vector3.Lerp(positionOriginal, positionTarget, fraction);
        }
        else
        {
          popupState = PopupAnimationState.Rest;
          startTime = Time.time;
          endTime = startTime + popupRestDuration;
          if (debugLevel > 0)
          {
            Debug.Log("PopupState: " + popupState + " position: " + notificationObj.transform.localPosition.y);
          }
          if (debugLevel > 0)
          {
            Zenmeza.messageLog = Zenmeza.messageLog + "ZenmezaGui_UIInGameHook: PopupState: " + popupState + "\n";
          }
        }
      }

      if (popupState == PopupAnimationState.Rest)
      {
        if (Time.time >= endTime)
        {
          popupState = PopupAnimationState.Disappear;
          startTime = Time.time;
          if (debugLevel > 0)
          {
            Debug.Log("PopupState: " + popupState + " position: " + notificationObj.transform.localPosition.y);
          }
          if (debugLevel > 0)
          {
            Zenmeza.messageLog = Zenmeza.messageLog + "ZenmezaGui_UIInGameHook: PopupState: " + popupState + "\n";
          }
        }
      }

      if (popupState == PopupAnimationState.Disappear)
      {
        if (popupTopOffset > (int)minimum) //move from bottom
        {
          float fraction = (Time.time - startTime) / popupDisappearDuration;
          popupTopOffset = (int)Mathf.Lerp(maximum, minimum, fraction);
          notificationObj.transform.localPosition = Vector3.Lerp(positionTarget, positionOriginal, fraction) ;
        }
        else
        {
          popupState = PopupAnimationState.Appear;
          if (debugLevel > 0)
          {
            Debug.Log("PopupState: " + popupState + " position: " + notificationObj.transform.localPosition.y);
          }
          if (debugLevel > 0)
          {
            Zenmeza.messageLog = Zenmeza.messageLog + "ZenmezaGui_UIInGameHook: PopupState: " + popupState + "\n";
          }

          showPopUp = false;

#if !ZENMEZA_SINGLEPOPUP
          if (notificationObj != null && popupChangeStatus)
          {
            notificationObj.SetActive(false);
          }
          if (notificationCanvasObj != null)
          {
            GameObject.Destroy(notificationCanvasObj.gameObject);
            notificationCanvasObj = null;
            notificationObj = null;
            notificationObjLabel1 = null;
            notificationObjLabel2 = null;
            notificationObjLabel3 = null;
            button1Obj = null;
            notificationBackgroundImage = null;
          }
#endif
        }
      }
    }
  }

  public override void startPopup (ZenmezaDataManager.Achievement ach)
  {
    if (debugLevel > 0)
    {
      Debug.Log("ZenmezaGui_NGUIInGameHook: startPopup");
    }
    if (debugLevel > 0)
    {
      Zenmeza.messageLog += "ZenmezaGui_NGUIInGameHook: startPopup\n";
    }

    if(showPopUp)
    {
      if (debugLevel > 0)
      {
        Debug.LogWarning("ZenmezaGui_NGUIInGameHook: startPopup already showing IAN");
      }
      return;
    }

    popupAchievement = ach;

    notificationCanvasObj = GameObject.Instantiate(notificationCanvasPrefab);
    notificationCanvasObj.SetActive(true);
    string canvasPath = GetGameObjectPath(notificationCanvasObj);
    notificationObj = GameObject.Find(canvasPath + "/IANPanel");
    notificationObjLabel1 = GameObject.Find(canvasPath + "/IANPanel/IANSubPanel/Text1");
    notificationObjLabel2 = GameObject.Find(canvasPath + "/IANPanel/IANSubPanel/Text2");
    notificationObjLabel3 = GameObject.Find(canvasPath + "/IANPanel/IANSubPanel/Text3");
    button1Obj = GameObject.Find(canvasPath + "/IANPanel");

    GameObject backgroundObj = GameObject.Find(canvasPath + "/IANPanel/IANSubPanel");

    if(backgroundObj != null)
    {
      notificationBackgroundImage = backgroundObj.GetComponent<Image>();
      if(notificationBackgroundImage != null)
      {
        notificationBackgroundImage.color = backgroundColor;
      }
    }
    if(notificationObjLabel2 != null)
    {
      Text mytext = notificationObjLabel2.GetComponent<Text>();
      mytext.text = "You've earned " + popupAchievement.lp + " Zenmeza Points.";
    }
    else
    {
      Debug.LogWarning("ZenmezaGui_NGUIInGameHook: notificationObjLabel2 is missing!");
    }
    if(notificationObjLabel3 != null)
    {
      Text mytext = notificationObjLabel3.GetComponent<Text>();
      mytext.text = popupAchievement.description;
    }
    else
    {
      Debug.LogWarning("ZenmezaGui_NGUIInGameHook: notificationObjLabel3 is missing!");
    }
    this.resetTextColor();
    if(button1Obj != null)
    {
      uiButton1 = button1Obj.GetComponent<Button>();
      uiButton1.onClick.RemoveAllListeners();        
      uiButton1.onClick.AddListener(() =>
      {
        if (debugLevel > 0)
        {
          Debug.Log("Button " + uiButton1.name + " has been clicked!");
        }
        onClickAchievement();
      });
    }
    else
    {
      Debug.LogWarning("ZenmezaGui_NGUIInGameHook button1Obj is missing!" );
    }

    {    
      positionOriginal.x = notificationObj.transform.localPosition.x;
      positionOriginal.y = notificationObj.transform.localPosition.y;
      positionOriginal.z = notificationObj.transform.localPosition.z;
    }

    float maxy = 0;
    float miny = 0;
    RectTransform rectTransformAccess;
    Rect notificationRect;
    rectTransformAccess = notificationObj.GetComponent<RectTransform>();
    notificationRect = rectTransformAccess.rect;
    if (debugLevel > 0)
    {
      Debug.Log("ZenmezaGui_UIInGameHook: notificationObj.rect: " + notificationRect);
    }
    

    maxy = notificationRect.height;
    miny = 2.0f;
    positionTarget.x = positionOriginal.x;
    positionTarget.y = positionOriginal.y;
    positionTarget.z = positionOriginal.z;
    positionTarget.y = positionTarget.y - (maxy + miny);
    minimum = 0 - (maxy + miny);
    if (debugLevel > 0)
    {
      Debug.Log("ZenmezaGui_UIInGameHook: positionOriginal.y: " + positionOriginal.y);
    }
    if (debugLevel > 0)
    {
      Debug.Log("ZenmezaGui_UIInGameHook: positionTarget.y: " + positionTarget.y);
    }
    //initiate animation here

    showPopUp = true;
    startTime = Time.time;
    endTime = startTime + popupAppearDuration;
    popupTopOffset = (int)minimum;
    popupState = PopupAnimationState.Appear;
    if (debugLevel > 1)
    {
      Debug.Log("ZenmezaGui_InGameHook: startTime: " + startTime + " endTime: " + endTime);
    }
    if (debugLevel > 1)
    {
      Debug.Log("ZenmezaGui_InGameHook: popupTopOffset: " + popupTopOffset);
    }

    if (notificationObj != null && popupChangeStatus)
    {
      notificationObj.SetActive(true);
    }


    if (debugLevel > 0)
    {
      Zenmeza.messageLog = Zenmeza.messageLog + "ZenmezaGui_NGUIInGameHook: screen height: " + Screen.height + "\n";
    }
    if (debugLevel > 0)
    {
      Zenmeza.messageLog = Zenmeza.messageLog + "ZenmezaGui_NGUIInGameHook: screen width: " + Screen.width + "\n";
    }
    if (debugLevel > 0)
    {
      Zenmeza.messageLog = Zenmeza.messageLog + "ZenmezaGui_NGUIInGameHook: positionOriginal.y: " + positionOriginal.y + "\n";
    }
    if (debugLevel > 0)
    {
      Zenmeza.messageLog = Zenmeza.messageLog + "ZenmezaGui_NGUIInGameHook: positionTarget.y: " + positionTarget.y + "\n";
    }
    
    if (debugLevel > 0)
    {
      Debug.Log("ZenmezaGui_UIInGameHook: screen height: " + Screen.height);
    }
    if (debugLevel > 0)
    {
      Debug.Log("ZenmezaGui_UIInGameHook: screen width: " + Screen.width);
    }
    if (debugLevel > 0)
    {
      Debug.Log("ZenmezaGui_UIInGameHook: positionOriginal.y: " + positionOriginal.y);
    }
    if (debugLevel > 0)
    {
      Debug.Log("ZenmezaGui_UIInGameHook: positionTarget.y: " + positionTarget.y);
    }
    if (debugLevel > 0)
    {
      Debug.Log("PopupState: " + popupState + " position: " + notificationObj.transform.localPosition.y);
    }
  }

  private void cancelPopup ()
  {
    if (debugLevel > 0)
    {
      Debug.Log("ZenmezaGui_NGUIInGameHook: cancelPopup");
    }
    if (debugLevel > 0)
    {
      Zenmeza.messageLog += "ZenmezaGui_NGUIInGameHook: cancelPopup \n";
    }
#if !ZENMEZA_SINGLEPOPUP
    if(notificationObj != null && popupChangeStatus)
    {
      notificationObj.SetActive(false);
    }
#endif
    if (notificationObj != null)
    {
      showPopUp = false;
      notificationObj.transform.localPosition = positionOriginal;
      popupState = PopupAnimationState.Appear;
    }
    if (notificationCanvasObj != null)
    {
      GameObject.Destroy(notificationCanvasObj.gameObject);
      notificationCanvasObj = null;
      notificationObj = null;
      notificationObjLabel1 = null;
      notificationObjLabel2 = null;
      notificationObjLabel3 = null;
      button1Obj = null;
      notificationBackgroundImage = null;
    }
  }

  public void onClickAchievement()
  {
    if (debugLevel > 0)
    {
      Debug.Log("ZenmezaGui_NGUIInGameHook: onClickAchievement");
    }
    if (debugLevel > 0)
    {
      Zenmeza.messageLog += "ZenmezaGui_NGUIInGameHook: onClickAchievement \n";
    }
    Zenmeza.ShowRewardsPage();
    cancelPopup();
  }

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
