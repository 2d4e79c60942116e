/*
 * Credits a coupon package's soft currency, hard currency and experience to PlayerManager, and
 * initializes the base redeemer once, on the first premium change after Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class CouponManager : Redeemer {
    public static CouponManager Instance;
    public override void RedeemCouponPackage(Dictionary<string, double> package) {
        // Values are cast from double to int, truncating toward zero (2.9 becomes 2); a missing
        // key throws.
        PlayerManager.AddMoney((int) package["SoftCurrency"]);
        PlayerManager.AddPremium((int) package["HardCurrency"]);
        PlayerManager.AddExperience((int) package["Experience"]);

    }

    void Awake() {
        Instance = this;

        PlayerManager.OnPlayerPremiumChanged -= SetModule;
        PlayerManager.OnPlayerPremiumChanged += SetModule;
    }

    void SetModule() {
        Initialize(122, PlayerManager.PlayerID.ToString(), "YOUR_APP_ID", false, "1", "UNDEFINED", "0");
        PlayerManager.OnPlayerPremiumChanged -= SetModule;
    }
}
