using UnityEngine;
using System.Collections;

/// <summary>
/// Runs the player's input and physics through its update delegates, and holds the play timer and
/// the UI.
/// </summary>
public class GameManager : MonoBehaviour {
	
	public static GameManager Instance;
	
	public delegate void VoidDelegate();
	public VoidDelegate GlobalUpdate;
	public VoidDelegate GlobalVoidFixedUpdate;
	
	[HideInInspector]
	public bool isPlayerDead = false;
	
	public float playTime; // Seconds played, until the timer stops
	bool isTimerStop = false;
	
	// UI
	public UISprite blackback;
	public UIWidget parentPlayerInfo;
	public UISprite playerBlood;
	public UISprite ultTime;
	public UIWidget playerHpWarning;
	public GameObject parentPlayerDie;
	public UISprite attackTypeSprite;
	
	public Transform playerStart;
	
	void Awake () {
		Instance = this;
	}
	
	void Start () {
		GlobalUpdate += InputDetect;
		IsPlayerControlled(true);
		Player.Instance.UpdateAttackType();
	}
	
	void Update () {
		if(!isTimerStop)
			playTime += Time.deltaTime;
		if(GlobalUpdate != null)
			GlobalUpdate();
	}
	
	void FixedUpdate () {
		if(GlobalVoidFixedUpdate != null)
			GlobalVoidFixedUpdate();
	}
	
	public void InputDetect(){
		if(Input.GetKeyDown(KeyCode.Escape))
			Screen.lockCursor = false;
		else if(Input.GetMouseButtonDown(0))
			Screen.lockCursor = true;
	}
	
	public void SetTimerStop(){
		isTimerStop = true;
	}
	
	public void ChangeAttackTypeSprite(string spriteName){
		attackTypeSprite.spriteName = spriteName;
	}
	
	// Removing first keeps each handler in its delegate once.
	public void IsPlayerControlled(bool controlled){
		GlobalUpdate -= Player.Instance.InputDetect;
		GlobalVoidFixedUpdate -= Player.Instance.PhysicalLogic;
		if(controlled){
			GlobalUpdate += Player.Instance.InputDetect;
			GlobalVoidFixedUpdate += Player.Instance.PhysicalLogic;
		}
	}
	
	public void ActiveBlackback(float duration, EventDelegate onFinished){
		blackback.gameObject.SetActive(true);
		StartCoroutine(FadeBlackback(0f, 1f, duration, onFinished));
	}
	
	public void DeactiveBlackback(float duration, EventDelegate onFinished){
		StartCoroutine(FadeBlackback(1f, 0f, duration, onFinished));
	}
	
	// Fades the blackback's alpha from one value to another, then runs onFinished if any.
	IEnumerator FadeBlackback(float from, float to, float duration, EventDelegate onFinished){
		for(float time = 0; time < duration; time += Time.deltaTime){
			blackback.alpha = Mathf.Lerp(from, to, time / duration);
			yield return null;
		}
		blackback.alpha = to;
		if(onFinished != null)
			onFinished.Execute();
	}
}
