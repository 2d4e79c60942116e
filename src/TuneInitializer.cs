/*
 * Starts the Tune SDK with automatic in-app purchase measurement, and records a session at startup
 * and again each time the app resumes.
 */
using TuneSDK;
using UnityEngine;

public class TuneInitializer : MonoBehaviour {
  private void Awake () {
    Tune.Init ("YOUR_ADVERTISER_ID", "YOUR_CONVERSION_KEY", "com.alvario.yummyisland", false);
    Tune.AutomateIapEventMeasurement (true);
    Tune.MeasureSession ();
  }
  private void OnApplicationPause (bool pauseStatus) {

    if (pauseStatus == false) {
      Tune.MeasureSession ();

    }
  }

}
