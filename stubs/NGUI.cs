// Stand-in for NGUI (the UI widget library): only the widget fields and the callback that the
// project calls; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public float alpha = 1f;
}

public class UISprite : UIWidget
{
	public float fillAmount = 1f;
	public string spriteName;
}

public class EventDelegate
{
	public delegate void Callback();

	readonly Callback callback;

	public EventDelegate(Callback call) { callback = call; }

	public void Execute() { if (callback != null) callback(); }
}
