/*
 * Downloads a list of games to promote from a JSON URL, caches the list and each game's image and
 * video in a folder under persistent data, and shows one promo at a time in a sliding panel that
 * opens the game's store page. CrossPromo_JSON holds the fields as they are serialized, and
 * CrossPromo_Data adds a package name and a parsed border color. CrossPromo is a singleton kept
 * across scenes that forwards ShowPromo to the CrossPromo_Controller under its canvas. The
 * controller's Start coroutine loads the list, keeps the games not installed on the device, then
 * runs LoadAllVideos and PreparePromo side by side. The string promoStatus is shared by these
 * coroutines and the video callbacks, and ShowPromo acts only while it is "ready"; ClosePromo
 * moves index on and prepares the next promo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

/// <summary>
/// One promo entry in the shape stored in the JSON list; borderColor_ is a hex color with no
/// leading "#".
/// </summary>
[System.Serializable]
public class CrossPromo_JSON
{
    public string gameName;
    
    [Space]
    [TextArea]
    public string gameURL;
    public string promotionType; //"Image" or "Video"
    
    [TextArea]
    public string imageURL;
    public string imageVersion;
    
    [TextArea]
    public string videoURL;
    public string videoVersion;

    /// <summary>
    /// Seconds the close button stays disabled while a video plays, counted down by Timer.
    /// </summary>
    public int skipDelay;
	[HideInInspector]
	public string borderColor_;
	/// <summary>
	/// Turns on the "New" badge of the panel.
	/// </summary>
	public bool isNew;

	/// <summary>
	/// PreparePromo compares this with "Portrait" and "Landscape" and also looks up a child of that
	/// name, so it must match one of them.
	/// </summary>
	[Tooltip("Orientation of the ad: Portrait/Landscape")]
	public string orientation;
}

[System.Serializable]
public class CrossPromo_Data: CrossPromo_JSON
{
	[HideInInspector]
	public string pckgName;
    /// <summary>
    /// Parsed from borderColor_ by Init and turned back into hex by ToJsonFormat.
    /// </summary>
    public Color borderColor;

    /// <summary>
    /// Copies every serialized field, then derives pckgName and borderColor through Init.
    /// </summary>
    public CrossPromo_Data(CrossPromo_JSON data)
    {
        gameName = data.gameName;
        gameURL = data.gameURL;
        promotionType = data.promotionType;

        imageURL = data.imageURL;
		imageVersion = data.imageVersion;

        videoURL = data.videoURL;
        videoVersion = data.videoVersion;

        skipDelay = data.skipDelay;
		borderColor_ = data.borderColor_;
		isNew = data.isNew;
		orientation = data.orientation;
        Init();
    }

    //use after getting Data from JSON
    public void Init()
    {
		pckgName = gameURL.Substring(gameURL.LastIndexOf("?id=") + 4);
        // The "#" is prepended because the stored value has none, e.g. "FF0000FF" parses to opaque
        // red.
        ColorUtility.TryParseHtmlString("#" + borderColor_, out borderColor);
    }
    
    //use when need to convert from this class to JSON
    public CrossPromo_JSON ToJsonFormat()
    {
        CrossPromo_JSON jsonData = new CrossPromo_JSON();
        jsonData.gameName = gameName;
        jsonData.gameURL = gameURL;
        jsonData.promotionType = promotionType;

        jsonData.imageURL = imageURL;
        jsonData.imageVersion = imageVersion;

        jsonData.videoURL = videoURL;
        jsonData.videoVersion = videoVersion;

        jsonData.skipDelay = skipDelay;
		jsonData.isNew = isNew;
		jsonData.orientation = orientation;
        // Also overwrites this object's borderColor_ with the eight-digit RGBA hex of borderColor,
        // the form Init reads back.
        borderColor_ = ColorUtility.ToHtmlStringRGBA(borderColor);
        jsonData.borderColor_ = borderColor_;
        return jsonData;
    }
}

public class CrossPromo : MonoBehaviour
{
    public static CrossPromo instance;
    CrossPromo_Controller controller;

    void Awake()
    {
        // The first instance is kept; any later one destroys its own game object.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);

        // The controller must sit at this path under this object.
        controller = transform.Find ("CrossPromo_Canvas/Content").GetComponent<CrossPromo_Controller> ();
    }

    public void ShowPromo()
    {
        if (controller.IsReady ())
        {
            controller.ShowPromo ();
        }
    }
}

public class CrossPromo_Controller : MonoBehaviour
{
	[TextArea]
    public string jsonURL;

    /// <summary>
    /// Shared by Start and PreparePromo; LoadVideo uses its own local request.
    /// </summary>
    WWW www;
    VideoPlayer videoPlayer;

    /// <summary>
    /// data, data_local and loadingVideo are parallel lists with one entry per uninstalled game at
    /// the same position: data has the downloaded values, data_local the versions of the files in
    /// the cache.
    /// </summary>
    List<CrossPromo_Data> data = new List<CrossPromo_Data>();
    List<CrossPromo_Data> data_local = new List<CrossPromo_Data>();
    /// <summary>
    /// Position in data of the promo being prepared or shown.
    /// </summary>
    int index;
    Text timer;
    Transform content;
    Sprite promoSprite;

	string promoStatus = "initializing";
	string folder = string.Empty;

    List<string> loadingVideo = new List<string>();
    /// <summary>
    /// Mute state each other audio source had before a video started, restored afterwards.
    /// </summary>
    Dictionary<AudioSource, bool> audioMuteStates = new Dictionary<AudioSource, bool>();
    
	IEnumerator Start()
    {
        videoPlayer = transform.Find("CrossPromo_VideoPlayer").GetComponent<VideoPlayer>();
        videoPlayer.prepareCompleted += videoPlayer_prepareCompleted;
        videoPlayer.errorReceived += videoPlayer_errorReceived;
        videoPlayer.started += videoPlayer_started;
        
		// On Android the folder name gets a leading dot; the trailing slash lets GetDirectoryName
		// return the folder itself and lets file names be appended with plain concatenation.
		folder = System.IO.Path.Combine(Application.persistentDataPath, ((Application.platform == RuntimePlatform.Android ? "." : string.Empty) + "CrossPromo/"));
		System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(folder));

        DataWrapper dw = new DataWrapper();
        DataWrapper dw_local = new DataWrapper ();
        CrossPromo_JSON[] saved = new CrossPromo_JSON[0];

		// With a saved list, one download is tried and the saved list is the fallback when it
		// fails.
		if (System.IO.File.Exists(folder + "ec98409s8d4r09013s2r48089zes20"))
        {
			dw_local = JsonUtility.FromJson<DataWrapper>(System.IO.File.ReadAllText(folder + "ec98409s8d4r09013s2r48089zes20"));
			saved = dw_local.data;
            www = new WWW(jsonURL);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                dw = JsonUtility.FromJson<DataWrapper>(www.text);
				System.IO.File.WriteAllText(folder + "ec98409s8d4r09013s2r48089zes20", www.text);

                // The local list is kept, so its versions can be compared with the new ones,
                // unless the entry counts differ, in which case it is replaced by the downloaded
                // list.
                if (dw.count != dw_local.count)
                    dw_local = dw;
            }
            else
            {
                dw = dw_local;
            }
        }
        else
        {
            www = new WWW(jsonURL);
            yield return www;

            // With no saved list there is nothing to show, so the download is retried every ten
            // seconds until it succeeds.
            while(!string.IsNullOrEmpty(www.error))
            {
                yield return new WaitForSeconds(10f);
                www = new WWW(jsonURL);
                yield return www;
            }

			System.IO.File.WriteAllText(folder + "ec98409s8d4r09013s2r48089zes20", www.text);
            dw_local = dw = JsonUtility.FromJson<DataWrapper>(www.text);
        }

        //fill in the data and check if the game is already in the device or not
        for (int i = 0; i < dw.data.Length; i++)
        {
            CrossPromo_Data d = new CrossPromo_Data(dw.data[i]);
            // The local entry at the same position is paired with the downloaded one.
            CrossPromo_Data d_local = new CrossPromo_Data(dw_local.data[i]);
            // The saved list is replaced by the downloaded one above, so a cached file whose version
            // differs from the saved entry of the same store link is outdated and deleted here.
            CrossPromo_JSON savedEntry = System.Array.Find(saved, s => s.gameURL == d.gameURL);
            string imgFile = CacheFile(d.pckgName + ".png"), videoFile = CacheFile(d.pckgName + ".mp4");
            if (imgFile != null && (savedEntry == null || savedEntry.imageVersion != d.imageVersion))
                System.IO.File.Delete(imgFile);
            if (videoFile != null && (savedEntry == null || savedEntry.videoVersion != d.videoVersion))
                System.IO.File.Delete(videoFile);
            // Installed games are dropped here, and an entry is added to all three parallel lists
            // at once so their positions stay in step.
            if (!IsAppInstalled (d.pckgName))
            {
                data.Add(d);
                data_local.Add(d_local);
                loadingVideo.Add(string.Empty);
            }
        }

        StartCoroutine(LoadAllVideos());
        StartCoroutine(PreparePromo());
    }
    
    IEnumerator PreparePromo()
    {
        // With no uninstalled games the status stays as it was and nothing is prepared.
        if (data.Count == 0)
        {
            yield break;
        }

        CrossPromo_Data d = data[index];
        CrossPromo_Data d_local = data_local[index];
        // A game may have been installed since Start. This skips ahead until an uninstalled one is
        // found. If every game is installed, there is no promo to prepare.
        int skipped = 0;
        while (IsAppInstalled(d.pckgName))
        {
            if (++skipped == data.Count)
            {
                promoStatus = "no promo";
                yield break;
            }
            index = (index + 1) % data.Count;
            d = data[index];
            d_local = data_local[index];
        }

        // A one-second pause before the panel is set up.
        yield return new WaitForSeconds(1f);

		promoStatus = "preparing";

		// Hides the panel of the previous promo, which may be a different orientation child.
		if (content) {
			content.gameObject.SetActive(false);
		}

		// Either landscape side, or either portrait side with a portrait promo, uses the promo's own
		// layout; a landscape promo on a portrait screen uses LandscapeForPortrait.
		bool portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
		if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight ||
			(portrait
				&& d.orientation == "Portrait"))
		{
			content = transform.Find (d.orientation);
		}
		else if (portrait
			&& d.orientation == "Landscape")
		{
			content = transform.Find ("LandscapeForPortrait");
		}

		// The close label shows "X" when closing is allowed and the remaining seconds during a
		// video countdown.
		timer = content.Find ("Close/Text").GetComponent<Text> ();
		// Old listeners are removed first so a click opens only the current game's page.
		content.Find ("Image").GetComponent<Button> ().onClick.RemoveAllListeners ();
		content.Find ("Video").GetComponent<Button> ().onClick.RemoveAllListeners ();
		content.Find ("Image").GetComponent<Button> ().onClick.AddListener (() => GoToPromoURL (d.pckgName));
		content.Find ("Video").GetComponent<Button> ().onClick.AddListener (() => GoToPromoURL (d.pckgName));

		content.Find ("Image").gameObject.SetActive (false);
		content.Find ("Video").gameObject.SetActive (false);

		Image[] imgs = content.Find ("Borders").GetComponentsInChildren<Image>();
		foreach (Image img in imgs) {
			img.color = d.borderColor;
		}

		content.Find ("Close").GetComponent<Image> ().color = d.borderColor;
		content.Find ("New").GetComponent<Image> ().color = d.borderColor;
		content.Find ("New").gameObject.SetActive (d.isNew);
		timer.text = "X";
		content.Find ("Close").GetComponent<Button> ().enabled = true;

        // A 2x2 placeholder that LoadImage resizes when the image comes from the cache.
        Texture2D tex = new Texture2D(2, 2);
        string imgFile = CacheFile(d.pckgName + ".png");
		if (imgFile == null)
		{
			promoStatus = "no promo";
			yield break;
		}
		// Downloads the image when it is not cached or when the cached version recorded in
		// data_local differs from the downloaded list.
		if (!System.IO.File.Exists (imgFile) // image doesnt exist -> download
			|| d_local.imageVersion != d.imageVersion) // image is outdated -> download
        {
			www = new WWW (d.imageURL);
			yield return www;

			if (!string.IsNullOrEmpty (www.error)) {
				promoStatus = "no promo";
				yield break;
			}

			System.IO.File.WriteAllBytes(imgFile, www.bytes);
			d_local.imageVersion = d.imageVersion;

			// The placeholder is dropped in favour of the downloaded texture.
			Destroy(tex);
			tex = www.texture;
		} else {
			tex.LoadImage(System.IO.File.ReadAllBytes(imgFile));
		}

		// The sprite and texture of the promo prepared before are no longer shown.
		if (promoSprite)
		{
			Destroy(promoSprite.texture);
			Destroy(promoSprite);
		}
		// The sprite covers the whole texture with its pivot at the center.
		content.Find("Image").GetComponent<Image>().sprite = promoSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

        if (d.promotionType == "Image")
        {
            promoStatus = "ready";
        }
        else
        {
            // A null path means the name leads outside the cache folder, so the promo falls back
            // to its image.
            string videoFile = CacheFile(d.pckgName + ".mp4");
			if (videoFile == null)
			{
				data[index].promotionType = "Image";
				promoStatus = "ready";
			}
			else if (!System.IO.File.Exists (videoFile)
					|| d_local.videoVersion != d.videoVersion) 
            {
                // While the video downloads the promo is shown as an image; LoadVideo sets the
                // type back to "Video" on success.
                StartCoroutine(LoadVideo(index));
                data[index].promotionType = "Image";
                promoStatus = "ready";
            }

            // With the video cached and current, the status stays "preparing" until
            // videoPlayer_prepareCompleted sets it to "ready", and the close button waits for the
            // countdown.
            if (data[index].promotionType == "Video")
            {
                videoPlayer.url = videoFile;
                videoPlayer.Prepare();
                timer.text = data[index].skipDelay + string.Empty;
                content.Find ("Close").GetComponent<Button>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Downloads one video at a time, in list order.
    /// </summary>
    IEnumerator LoadAllVideos()
    {
        for (int i = 0; i < data.Count; i++)
        {
            if (data [i].promotionType == "Video") {
                yield return LoadVideo (i);
            }
        }
    }

    IEnumerator LoadVideo(int i)
    {
		string videoFile = CacheFile(data[i].pckgName + ".mp4");
		if (videoFile == null)
		{
			data[i].promotionType = "Image";
			yield break;
		}
		// Returns early when a download for this entry has already been started or the cached file
		// is current.
		if (loadingVideo[i] != string.Empty || 
			(System.IO.File.Exists (videoFile) && data_local[i].videoVersion == data[i].videoVersion))
        {
            yield break;
        }

        loadingVideo[i] = "loading";
        print("Loading Video: " + data[i].pckgName + ".mp4");
        WWW www = new WWW(data[i].videoURL);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            data[i].promotionType = "Image";
            // Clearing the marker lets a later call try the download again.
            loadingVideo[i] = string.Empty;
        }
        else
        {
			if (System.IO.File.Exists(videoFile)) // result->replace
            {
				System.IO.File.Delete(videoFile);
            }

			System.IO.File.WriteAllBytes(videoFile, www.bytes);
            data_local[i].videoVersion = data[i].videoVersion;
            data[i].promotionType = "Video";
			// Starts playback preparation only if this video belongs to the promo currently being
			// prepared, once PreparePromo has chosen its content.
			if (index == i && promoStatus != "no promo" && content)
            {
                videoPlayer.url = videoFile;
                videoPlayer.Prepare();
				timer.text = data[index].skipDelay + string.Empty;
				content.Find ("Close").GetComponent<Button>().enabled = false;
            }
        }
    }

	/// <summary>
	/// Shape of the whole JSON list: an entry count and the entries.
	/// </summary>
	[System.Serializable]
	public struct DataWrapper {
		public int count;
		public CrossPromo_JSON[] data;
	}

    // returns the full path of a file in the cache folder, or null if the name leads outside of it
    string CacheFile(string fileName)
    {
        // Example: with folder ".../CrossPromo/", "a.png" resolves inside and is returned, while
        // "../a.png" resolves outside and gives null; the length check also rejects a name that
        // resolves to the folder itself.
        string root = System.IO.Path.GetFullPath(folder);
        string path = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, fileName));
        if (path.Length > root.Length && path.StartsWith(root, System.StringComparison.Ordinal))
        {
            return path;
        }
        return null;
    }

    public void ShowPromo()
    {
        if (!IsReady())
        {
            return;
        }

        string promo = data[index].promotionType;
		content.Find("Image").gameObject.SetActive(promo == "Image");
		content.Find("Video").gameObject.SetActive(promo == "Video");
		content.gameObject.SetActive(true);

        // The panel slides in; a video promo starts playing and its skip countdown runs.
        GetComponent<Animator>().Play("SlideIn");
        if (promo == "Video")
        {
            videoPlayer.Play();
            StartCoroutine(Timer());
        }
		// Marks the shown promo as used, so IsReady is false and PrepareOrShow prepares the next
		// one.
		promoStatus = "no promo";
    }
    
    void videoPlayer_errorReceived(VideoPlayer source, string message)
    {
        // A video error leaves nothing to show until the next prepare.
        promoStatus = "no promo";
    }

    void videoPlayer_prepareCompleted(VideoPlayer source)
    {
		// The video is drawn through the RawImage on the Video child.
		content.Find("Video").GetComponent<RawImage>().texture = source.texture;
        promoStatus = "ready";
    }

    void videoPlayer_started(VideoPlayer source)
    {
        StartCoroutine(VideoIsPlaying());
    }

    IEnumerator VideoIsPlaying()
    {
        //mute all audiosource, play sfx for this content's audios
        audioMuteStates.Clear();
        // Every audio source other than the promo's video player is muted, with its earlier state
        // recorded.
        AudioSource[] sfx = GameObject.FindObjectsOfType<AudioSource>();
        foreach (AudioSource a in sfx)
        {
            if (a.transform.name != "CrossPromo_VideoPlayer")
            {
                audioMuteStates.Add(a, a.mute);
                a.mute = true;
            }
        }

        while (videoPlayer.isPlaying)
        {
            yield return new WaitForEndOfFrame();
        }

		// ClosePromo has already restored the audio and reset the panel.
		if (promoStatus == "closed")
        {
            yield break;
        }

        //turn on the audio, stop this content's sfx
        foreach (KeyValuePair<AudioSource, bool> a in audioMuteStates)
        {
            if (a.Key)
            {
                a.Key.mute = a.Value;
            }
        }

        // When the video ends on its own, the image is shown in its place and the panel shakes.
        videoPlayer.Stop();

		content.Find("Image").gameObject.SetActive(true);
		content.Find("Video").gameObject.SetActive(false);

        GetComponent<Animator>().Play("Shake");
    }

    IEnumerator Timer()
    {
        // With skipDelay 5 the label shows 5, 4, 3, 2, 1 a second apart, then "X" and the close
        // button works; with 0 or less it goes straight to "X".
        for (int i = data[index].skipDelay; i > 0; i--)
        {
            timer.text = i + string.Empty;
            yield return new WaitForSeconds(1f);
        }
        timer.text = "X";
		content.Find("Close").GetComponent<Button>().enabled = true;
    }

    public void ClosePromo()
    {
		// Makes VideoIsPlaying return without touching audio or the panel when the stopped video
		// ends its loop.
		promoStatus = "closed";

		content.Find("Image").gameObject.SetActive(true);
		content.Find("Video").gameObject.SetActive(false);
        GetComponent<Animator>().Play("SlideOut");
        videoPlayer.Stop();
        foreach (KeyValuePair<AudioSource, bool> a in audioMuteStates)
        {
            if (a.Key)
            {
                a.Key.mute = a.Value;
            }
        }

        // Wraps around, e.g. with three games index 2 goes back to 0.
        index = (index + 1) % data.Count;
        StartCoroutine(PreparePromo());
    }

    public void GoToPromoURL(string pckgName)
    {
        // The store app's scheme is used when its package is installed, otherwise the web page.
        if (IsAppInstalled("com.android.vending"))
        {
            Application.OpenURL("market://details?id=" + pckgName);
        }
        else
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=" + pckgName);
        }
        // Closing also moves on to preparing the next promo.
        ClosePromo();
    }
    
    bool IsAppInstalled(string pckg)
    {
        // Off Android this always returns false, so no game counts as installed.
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject pManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
            try
            {
                // getPackageInfo throws when the package is not installed, which the catch turns
                // into false.
                pManager.Call<AndroidJavaObject>("getPackageInfo", pckg, 0);
                return true;
            }
            catch (System.Exception e)
            {
                Debug.Log("exception" + e.Message);
                return false;
            }
        }

        return false;
    }

    public void PrepareOrShow()
    {
		// A promo that has been shown or failed is replaced by preparing one; a ready one is
		// shown; other states do nothing.
		if (promoStatus == "no promo")
        {
            StartCoroutine(PreparePromo());
        }
		else if (promoStatus == "ready") 
		{
			ShowPromo();
		}
    }

    public bool IsReady()
    {
		return promoStatus == "ready";
    }
}
