/*
 * Fetches and caches profile pictures for the people on a leaderboard, keyed by their numeric user
 * id. RequestLeaderboardImages logs in to Facebook if needed and then requests the friend list.
 * The friend-list callback reads the leaderboard result named by current_request_leaderboard and
 * asks for an image for each score entry. Each id gets one ProfileImage record whose picture URL
 * comes from the current user's own data or from the service friend list matched against Facebook
 * friends; a coroutine then downloads it into a texture and sprite and raises
 * EventImageDownloaded. The dictionary is created in Start, so requests must come after Start has
 * run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

using MelriLor.Core;
using MelriLor.Social;

//managers profile images of leaderboard friends
public class ProfileImageManager : Singleton<ProfileImageManager>
{
    /// <summary>
    /// Read by the friends callback rather than passed to it, so the callback uses whichever
    /// leaderboard was requested most recently.
    /// </summary>
    GameDefines.ELeaderboard current_request_leaderboard;

    /// <summary>
    /// Per-user download state: downloading prevents a second download from starting, downloaded is
    /// set only after the sprite exists, and sprite is what callers display.
    /// </summary>
    public class ProfileImage
    {
        public double user_id;
        public string facebook_id;
        public string image_url;
        public bool downloading;
        public bool downloaded;
        public Texture2D texture_image;
        public Sprite sprite;
    }

    public delegate void ImageDownloadedEvent(ProfileImage profile_image);
    public event ImageDownloadedEvent EventImageDownloaded;

    Dictionary<double, ProfileImage> profile_images;

    // Use this for initialization
    void Start()
    {
        profile_images = new Dictionary<double, ProfileImage>();
    }


    // Update is called once per frame
    void Update()
    {

    }


    //request the images of friends in the leaderboard
    //(does nothing if already downloaded or downloading)
    public void RequestLeaderboardImages(GameDefines.ELeaderboard leaderboard)
    {
        Log.Debug("RequestLeaderboardImages LoggedIn {0}", FacebookManager.Instance.IsLoggedIn);
        current_request_leaderboard = leaderboard;

        if (FacebookManager.Instance.IsLoggedIn == false)
        {
            // DoRequestFriends ignores its argument, so the login callback and the direct call
            // with null behave the same.
            FacebookManager.Instance.Login(DoRequestFriends);
        }
        else
        {
            DoRequestFriends(null);
        }
    }

    void DoRequestFriends(FacebookRequest request_data)
    {
        bool result = FacebookManager.Instance.RequestFriends(OnFriendRequestReturn);
        Log.Debug("RequestLeaderboardImages {0}", result);
    }


    void OnFriendRequestReturn(FacebookRequest request_data)
    {
        Log.Debug("OnFriendRequestReturn");

        LeaderboardReadResult result = LeaderboardManager.Instance.GetLeaderboardResult(current_request_leaderboard);

        // Each leaderboard entry gets one image request, and repeated ids are ignored by the
        // checks in RequestFacebookProfileImage.
        foreach (LeaderboardScore score in result.Scores)
        {
            RequestFacebookProfileImage(score.UserID);
        }
    }


    void RequestFacebookProfileImage(double fenbelio_id)
    {
        if (profile_images.ContainsKey(fenbelio_id))
        {
            ProfileImage existing_image = profile_images[fenbelio_id];

            // A failed download resets downloading to false, so a later request for the same id
            // retries it.
            if (existing_image.downloading || existing_image.downloaded)
                return; //ignore - either already downloading or downloaded. Refresh not supported

            if (string.IsNullOrEmpty(existing_image.image_url))
                return; //no image to download for this user

            existing_image.downloading = true;
            StartCoroutine(DownloadProfileImage(existing_image));
        }
        else
        {
            ProfileImage profile_image = new ProfileImage();
            // The record is stored before the URL lookup, so an id whose URL cannot be found stays
            // cached with no URL, and later requests stop at the empty-URL check.
            profile_images[fenbelio_id] = profile_image;

            profile_image.user_id = fenbelio_id;

            Log.Debug("Trying to find friend with id {0}", fenbelio_id);

            //locate the facebook id of this user
            if (fenbelio_id == ProfileManager.Instance.GetUserID())
            {
                //its me
                profile_image.facebook_id = FacebookManager.Instance.UserFBID;
                profile_image.image_url = FacebookManager.Instance.UserPicture;
            }
            else
            {
                UserService user_service = CoreObjectManager.ServiceManager.GetService<UserService>();
                List<User> friends = new List<User>(user_service.CurrentUserFriends);

                User facebook_friend_details = friends.Find(x => x.FenbeLioID == fenbelio_id);

                if (facebook_friend_details != null)
                {
                    // The friend's primary auth-service ID is used as their Facebook id and
                    // matched against FacebookManager's friend list to get the picture URL; if
                    // either lookup fails, the URL stays null and nothing is downloaded.
                    profile_image.facebook_id = facebook_friend_details.PrimaryAuthService.ID;

                    Log.Debug("Found friend, facebook id {0}", profile_image.facebook_id);

                    //get the facebook url for the image
                    List<FacebookFriend> facebook_friends = FacebookManager.Instance.Friends;
                    FacebookFriend facebook_friend_details_url = facebook_friends.Find(x => x.ID == profile_image.facebook_id);

                    if (facebook_friend_details_url != null)
                    {
                        Log.Debug("Found friend, URL {0}", facebook_friend_details_url.PictureURL);
                        profile_image.image_url = facebook_friend_details_url.PictureURL;
                    }
                }
            }

            if (profile_image.image_url != null && profile_image.image_url != string.Empty)
            {
                //request the image
                profile_image.downloading = true;
                StartCoroutine(DownloadProfileImage(profile_image));
            }
        }
    }


    //a facebook image might not be available for some leaderboard friends. This allows us to check if we have a facebook image to show for this particular leaderboard member
    public bool IsFacebookProfileImageAvailable(double fenbelio_id)
    {
        // True only once a download has finished; unknown ids, pending or failed downloads and
        // users without a URL all give false.
        if (profile_images.ContainsKey(fenbelio_id))
        {
            ProfileImage profile_image = profile_images[fenbelio_id];

            if (profile_image.downloaded)
                return true;
        }

        return false;
    }


    public Sprite GetFacebookProfileImage(double fenbelio_id)
    {
        // Returns the sprite only for completed downloads and null otherwise, matching
        // IsFacebookProfileImageAvailable.
        if (profile_images.ContainsKey(fenbelio_id))
        {
            ProfileImage profile_image = profile_images[fenbelio_id];

            if (profile_image.downloaded)
                return profile_images[fenbelio_id].sprite;

            return null;
        }

        return null;
    }


    IEnumerator DownloadProfileImage(ProfileImage profile_image)
    {
        // The starting size is provisional, because LoadImageIntoTexture replaces the texture's
        // size and contents with those of the downloaded image.
        profile_image.texture_image = new Texture2D(50, 50, TextureFormat.ARGB32, false);

        //download the image
        Log.Debug("Downloading image - " + profile_image.image_url);

        WWW www = new WWW(profile_image.image_url);
        yield return www;

        Log.Debug("Downloaded image - " + profile_image.image_url);

        // On a download error the record is left not downloaded and no event is raised.
        if (!string.IsNullOrEmpty(www.error))
        {
            www.Dispose();
            profile_image.downloading = false;
            yield break;
        }

        // The sprite created below covers the whole loaded texture and has a centred pivot.
        www.LoadImageIntoTexture(profile_image.texture_image);
        www.Dispose();

        Log.Debug(String.Format("Downloaded image2 - w {0} h {1}", profile_image.texture_image.width, profile_image.texture_image.height));

        //create the sprite
        profile_image.sprite = Sprite.Create(profile_image.texture_image, new Rect(0, 0, profile_image.texture_image.width, profile_image.texture_image.height), new Vector2(0.5f, 0.5f));

        Log.Debug(String.Format("Downloaded image3 - w {0}", profile_image.sprite.rect));

        // Set before the event so that handlers can already fetch the sprite through
        // GetFacebookProfileImage.
        profile_image.downloaded = true;

        if (EventImageDownloaded != null)
        {
            EventImageDownloaded(profile_image);
        }
    }

}
