/*
 * Window for a selected creature enclosure. On open it waits for the enclosure's creatures to
 * settle, then moves their pins into this window. On close it returns the pins and turns pin
 * updates back on. The close and portal handlers also deactivate the enclosure, the latter handing
 * over to its portal.
 */
using UnityEngine;

public class GUIFellieEnclosure : GUIBaseWindow
{
	public FellieInfoButton infoButton;
	/// <summary>
	/// When true, the pins are still moved but ShowFelliePins is skipped.
	/// </summary>
	public bool NoMoreSounds;
	
	public override void Open ()
	{
		base.Open ();
		StartPinMoveCoroutine();
	}
	
	public void StartPinMoveCoroutine()
	{
		gameObject.SetActive(true);
		StartCoroutine(MoveFelliePinsIntoThisWindow());
	}
	
	private System.Collections.IEnumerator MoveFelliePinsIntoThisWindow()
	{
		// An empty enclosure leaves the pins alone and skips the info refresh.
		if (FellieManager.Instance.SelectedEnclosure.ActiveFellies.Count == 0)
        {
            yield break;
        }

        // The timer is shared across all creatures, so the wait lasts at least one second in
        // total, and then until each creature, checked in order, is idle in its root state.
        float timer = 0;

        for (int i = 0; i < FellieManager.Instance.SelectedEnclosure.ActiveFellies.Count; i++)
        {
            while (timer < 1 || FellieManager.Instance.SelectedEnclosure.ActiveFellies[i].CurrentMovementState != Fellie.FelliMovementState.IdleInRoot)
            {
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }

        foreach (Fellie f in FellieManager.Instance.SelectedEnclosure.ActiveFellies)
        {
            // Pin updates stay off while the pins live under this window;
            // MoveFelliePinsBackToPinContainer turns them back on.
            PinManager.DisablePinUpdate();
            f.Pin.transform.parent = transform;
        }
		
		if(!NoMoreSounds)	PinManager.ShowFelliePins(FellieManager.Instance.SelectedEnclosure);
		infoButton.RefreshInfos(true);
    }

	private void MoveFelliePinsBackToPinContainer()
	{
		foreach (Fellie f in FellieManager.Instance.SelectedEnclosure.ActiveFellies)
        {
			if(f.Pin != null)
			{
				PinManager.EnablePinUpdate();
				f.Pin.transform.parent = PinManager.PinParentTransform;
			}
        }
	}
	
	public override void Close ()
	{
		// Stopping coroutines first keeps a pending move from reparenting pins after they have
		// been returned.
		StopAllCoroutines();
		FellieManager.DestroyAllParticles ();
		MoveFelliePinsBackToPinContainer();
		FellieManager.Summoning = false;
        base.Close();
        SoundManager.PlayBGM(2);
	}
	
	public override void OnClickClose ()
	{
		// Ignored while two or more fingers touch the screen.
		if (UnityEngine.Input.touchCount >= 2) return;
		
		base.OnClickClose();
		UIMainTop.Show();
		// With the portal window open the enclosure is deactivated with false, otherwise with
		// true.
		if (WindowManager.IsWindowOpen<GUIFelliePortal>())
		{
			FellieManager.Instance.SelectedEnclosure.DeactivateEnclosure(false);
		}
		else
		{
			FellieManager.Instance.SelectedEnclosure.DeactivateEnclosure(true);
		}
		SoundManager.StopAllUISounds();
	}
	
	public void OnClickPortal()
	{
		// Uses the base close handler, so the top bar is not shown and UI sounds are not stopped
		// before the portal is activated.
		if (Input.touchCount >= 2 && WindowManager.Instance.ActiveWindows.Count > 0) return;
		
		base.OnClickClose();
        FellieManager.Instance.SelectedEnclosure.DeactivateEnclosure(false);
        FellieManager.Instance.SelectedEnclosure.Portal.ActivatePortal(false);
	}
}
