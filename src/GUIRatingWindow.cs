using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text;
using System.Security.Cryptography;

// this is specific to the structure of each support ticket.
// this class gathers information from PlayerManager and exports it to an URI
// the scenario is that user gets asked if they wish to rate the application.
public class GUIRatingWindow : GUIBaseWindow
{
	/// <summary>
	/// star objec1t prefab
	/// </summary>
	[SerializeField]
	private GameObject starPrefab;

	/// <summary>
	/// reference to header text
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI headerText;

	/// <summary>
	/// reference to sub header text
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI subHeaderText;

	/// <summary>
	/// reference to description text
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI descriptionText;

	/// <summary>
	/// reference to another notice text
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI anotherNoticeText;

	/// <summary>
	/// refernece to button text 
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI buttonText;

	/// <summary>
	/// reference of the toggle if player doesnt want to be notified on other occasions
	/// </summary>
	[SerializeField]
	private Toggle notificationToggle;

	/// <summary>
	/// reference to send button, button that prompt star ratin
	/// </summary>
	[SerializeField]
	private Button sendButton;

	/// <summary>
	/// reference to star parent
	/// </summary>
	[SerializeField]
	private RectTransform starParent;

	/// <summary>
	/// array of all the start object for the game
	/// </summary>
	private GameObject[] stars = new GameObject[5];

	/// <summary>
	/// the id of the game used for support ticket.
	/// </summary>
	[SerializeField]
	private int paymentID;

	#region ticketInformation
	/// <summary>
	///  information regarding languages.
	///  these are used for the support ticket depending on the game. 
	///  they are put into output url as is.
	/// 
	/// language of user
	/// </summary>
	private string languageInfo;

	/// <summary>
	/// game id of current game, used to figure out which game is being played
	/// </summary>
	private string gameID;

	/// <summary>
	/// the server, this is always 1.
	/// </summary>
	private string server;

	/// <summary>
	/// user id of player
	/// </summary>
	private string userID;

	/// <summary>
	/// secret used when hashing the ticket parameters
	/// </summary>
	private string hashSecret;

	/// <summary>
	/// portal,
	/// not used in this build
	/// </summary>
	private string portalID;

	/// <summary>
	/// user string given on account creation
	/// </summary>
	private string userName;

	/// <summary>
	/// is its a mobile device?
	/// </summary>
	private string isApp;

	/// <summary>
	/// device type, from SystemInfo.deviceType.ToString()
	/// </summary>
	private string deviceType;

	/// <summary>
	/// gets the OS description string from SystemInfo.operatingSystem
	/// </summary>
	private string osVersion;

	/// <summary>
	/// the version of the application, from Application.version
	/// </summary>
	private string appVersion;

	/// <summary>
	/// user level
	/// </summary>
	private string userLevel;

	/// <summary>
	/// MD5 used to hash the ticket parameters
	/// </summary>
	private MD5 hash;
	#endregion

	public override void Open()
	{
		base.Open();
		SetWindow();
		// The MD5 instance is created after SetWindow, and GetMd5Hash needs it before the support
		// ticket is opened.
		hash = MD5.Create();
		SoundManager.PlayUISound("popup_open", 1f);
	}

	public override void OnClickClose()
	{
		base.OnClickClose();
		SoundManager.PlayUISound("popup_close", 0.8f);
	}

	/// <summary>
	/// Sets the window textes.
	/// </summary>
	private void SetWindow()
	{
		headerText.text = TranslationManager.GetTranslation("rating_header");
		subHeaderText.text = TranslationManager.GetTranslation("rating_subheader");
		descriptionText.text = TranslationManager.GetTranslation("rating_description");
		anotherNoticeText.text = TranslationManager.GetTranslation("rating_notice");
		buttonText.text = TranslationManager.GetTranslation("send");
		// adds option if player doesnt want to see this again.
		notificationToggle.onValueChanged.AddListener(DisableFurtherNotices);

		// Each Open creates five more stars, and stars is overwritten with the newest set.
		for (int i = 0; i < 5; i++)
		{
			GameObject star = Instantiate(starPrefab);
			stars[i] = star.transform.GetChild(0).gameObject;
			star.transform.SetParent(starParent);
			star.transform.localScale = Vector3.one;
			// Each star is moved to the front, so the star made last, index 4, comes first in the
			// layout.
			star.transform.SetAsFirstSibling();
			int tempIndex = i;
			star.GetComponent<Button>().onClick.AddListener(() => SetStars(tempIndex));
		}

		SetStars(0);
	}

	private void SetStars(int starIndex)
	{
		for (int i = 0; i < 5; i++)
		{
			// Stars at starIndex and above are shown. Index 0 shows all five, and index 4 shows
			// only the last one.
			if (starIndex <= i)
			{
				stars[i].SetActive(true);
			}
			else
			{
				stars[i].SetActive(false);
			}
		}

		//bad rating = support ticket
		sendButton.onClick.RemoveAllListeners();
		// Indices 2 to 4 show three or fewer stars and lead to the support ticket. Indices 0 and 1
		// lead to the store page.
		if (starIndex > 1)
		{
			sendButton.onClick.AddListener(OpenSupportTicket);
		}
		//good rating = market rating
		else
		{
			sendButton.onClick.AddListener(delegate
				{
					Application.OpenURL("market://details?id=com.example.yummyisland");
				});
		}
	}

	/// <summary>
	/// switches off the notification permission
	/// </summary>
	public void DisableFurtherNotices(bool noMore)
	{
		PlayerManager.GotRated = noMore;
	}

	/// <summary>
	/// creates the md5 hex string of the input
	/// </summary>
	private string GetMd5Hash(string input)
	{
		byte[] data = hash.ComputeHash(Encoding.UTF8.GetBytes(input));

		StringBuilder sBuilder = new StringBuilder();

		// Each byte becomes two lowercase hex digits, giving a 32-character string for the 16-byte
		// MD5 result.
		for (int i = 0; i < data.Length; i++)
		{
			sBuilder.Append(data[i].ToString("x2"));
		}
		return sBuilder.ToString();
	}

	/// <summary>
	/// Called on a low rating, opens the support ticket.
	/// </summary>
	public void OpenSupportTicket()
	{
		CollectInfo();
		OpenTicket();
	}

	/// <summary>
	/// Sets up all the datas regarding the ticket system. 
	/// </summary>
	private void CollectInfo()
	{
		hashSecret = "YOUR_HASH_SECRET";

		languageInfo = Alvario.Languages.LanguageHelper.GetLanguageCode(Application.systemLanguage);

		userID = PlayerManager.PlayerID.ToString();
		gameID = paymentID.ToString();
		server = "1";
		userName = PlayerManager.Name;
		// isApp is set only on mobile and never cleared. Off mobile it keeps whatever value it
		// had, which is null at first.
		if (Application.isMobilePlatform)
		{
			isApp = "1";
		}
		deviceType = SystemInfo.deviceType.ToString();
		osVersion = SystemInfo.operatingSystem.ToString();
		appVersion = Application.version.ToString();
		userLevel = PlayerManager.Level.ToString();
	}

	/// <summary>
	/// OpenSupports the ticket.
	/// </summary>
	private void OpenTicket()
	{
		string ticketBase = "https://support.example/index.php?";

		// The hash covers the secret plus lang, user, game and server, concatenated in that order.
		// Changing any of these or their order changes the hash the ticket carries.
		string hashInfo = GetMd5Hash(hashSecret + languageInfo + userID + gameID + server);

		ticketBase += "lang=" + languageInfo;
		ticketBase += "&game=" + gameID;
		ticketBase += "&server=" + server;
		ticketBase += "&user=" + userID;
		ticketBase += "&hash=" + hashInfo;

		// string checks for extra information if something went wrong. 
		// usually these wont be filled at all
		if (Application.isMobilePlatform && !String.IsNullOrEmpty(isApp))
		{
			ticketBase += "&isApp=" + isApp;
		}
		if (!String.IsNullOrEmpty(deviceType))
		{
			ticketBase += "&devicetype=" + deviceType;
		}
		if (!String.IsNullOrEmpty(osVersion))
		{
			ticketBase += "&osversion=" + osVersion;
		}
		if (!String.IsNullOrEmpty(appVersion))
		{
			ticketBase += "&clientversion=" + appVersion;
		}
		if (!String.IsNullOrEmpty(userLevel))
		{
			ticketBase += "&userlevel=" + userLevel;
		}

		Application.OpenURL(ticketBase);
	}
}
