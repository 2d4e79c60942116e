// Stand-in for the coupon SDK that CouponManager derives from (Redeemer): a small working
// replacement. Its input window asks the coupon server (https://coupon-service.example/redeem, mapped
// to this machine by GAME_HOSTS; the replacement server is stubs/Services) and hands a valid code's
// package to RedeemCouponPackage. An unknown code, or no server, grants nothing.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Redeemer : MonoBehaviour
{
    public const string ServerUrl = "https://coupon-service.example/redeem";

    public CouponModule CouponModule { get; private set; }

    public void Initialize(int gameId, string playerId, string appId, bool useTestServer, string serverId, string country, string platform)
    {
        CouponModule = new CouponModule(this, gameId, playerId, appId);
    }

    public virtual void RedeemCouponPackage(Dictionary<string, double> package)
    {
    }
}

public class CouponModule
{
    private readonly Redeemer owner;
    private readonly int gameId;
    private readonly string playerId;
    private readonly string appId;
    private GameObject window;
    private TMP_InputField codeField;
    private TextMeshProUGUI message;

    public CouponModule(Redeemer owner, int gameId, string playerId, string appId)
    {
        this.owner = owner;
        this.gameId = gameId;
        this.playerId = playerId;
        this.appId = appId;
    }

    public void OpenCouponInputWindow()
    {
        if (window) return;
        GameObject parent = GameObject.Find("UI Windows") ?? GameObject.Find("UI Root");
        window = new GameObject("CouponWindow", typeof(RectTransform), typeof(Image));
        var rect = (RectTransform)window.transform;
        rect.SetParent(parent == null ? null : parent.transform, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        codeField = Child<TMP_InputField>("CouponCode", 0);
        message = Child<TextMeshProUGUI>("CouponMessage", 1);
        message.text = "Enter your coupon code";
        Child<Button>("RedeemCoupon", 2).onClick.AddListener(() => owner.StartCoroutine(Redeem(codeField.text)));
        Child<Button>("CloseCoupon", 3).onClick.AddListener(() => Object.Destroy(window));
    }

    private T Child<T>(string name, int row) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        rect.SetParent(window.transform, false);
        rect.sizeDelta = new Vector2(400f, 60f);
        rect.anchoredPosition = new Vector2(0f, 100f - row * 80f);
        return go.AddComponent<T>();
    }

    private IEnumerator Redeem(string code)
    {
        var form = new WWWForm();
        form.AddField("game", gameId);
        form.AddField("user", playerId);
        form.AddField("app", appId);
        form.AddField("code", code ?? "");
        UnityWebRequest request = UnityWebRequest.Post(Redeemer.ServerUrl, form);
        yield return request.Send();
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log("Coupon not redeemed: " + (request.isNetworkError ? request.error : request.downloadHandler.text));
            if (message) message.text = "This code is not valid";
            yield break;
        }
        var package = JsonConvert.DeserializeObject<Dictionary<string, double>>(request.downloadHandler.text);
        Debug.Log("Coupon redeemed: " + code);
        owner.RedeemCouponPackage(package);
        if (window) Object.Destroy(window);
    }
}
