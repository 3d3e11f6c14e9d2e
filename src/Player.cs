/*
 * Drives the player character: it turns stick and button input into movement, jumps, dodges and
 * three switchable attack sets (fire, earth, wind), each a chain of Animator triggers. It also
 * reacts to animation events by spawning effects, applying hits and toggling state. State hashes
 * filled in Start are compared with the inherited currentState to decide which actions are allowed
 * and which combo step comes next. Hp is restored from PlayerPrefs in Start, then changed through
 * ChangeHpValue, regenerates over time and can be saved back with the attack type. lAttack and
 * rAttack are delegates that ChangeAttackType swaps, so the same two buttons call a different
 * element's combo methods. Dodge and dissolve timing comes from coroutines that briefly hook
 * per-step methods into GameManager.GlobalVoidFixedUpdate.
 */
using UnityEngine;
using XInputDotNetPure;
using System.Collections;
using System.Collections.Generic;

public class Player : Character {
	
	/// <summary>
	/// Parameterless callback type for the swappable lAttack and rAttack handlers.
	/// </summary>
	delegate void Action();
	
	/// <summary>
	/// Cached result of the scene search in Instance; null until the first access.
	/// </summary>
	static Player instance = null;
	/// <summary>
	/// Finds the scene's Player with FindObjectOfType on first access and caches it; if none exists
	/// it logs an error, returns null and searches again on the next access.
	/// </summary>
	public static Player Instance {
 		get {
 			if(instance == null){
 				instance = FindObjectOfType(typeof(Player)) as Player;
 				if(instance == null){
 					Debug.LogError("Can't find the type 'Player'.");
 				}
 			}
 		return instance;
 		}
	}
	
	/// <summary>
	/// Every material of the body and hair renderer and of each fireBug renderer, gathered in
	/// Start; Dissolve and SetRenderQueue write to all of them together.
	/// </summary>
	[HideInInspector]
	public List<Material> targetMat = new List<Material>();
	
	/// <summary>
	/// When true, Start deletes the saved hp and attack type, so the inspector values are used
	/// instead of a previous save.
	/// </summary>
	public bool isFirstLoad = true;
	
	public float moveSpeed; // Forward speed of the Character.
	public float jumpHeight; // Apex height of the Character's jump.

	Vector3 moveDirection = Vector3.zero; // Used to set and get Character's position.
	
	Transform attackTarget; // Store the transform which is hit by Character.
	bool movable = true; // Determine whether Character can move
	bool dodgable = true; // Ditermine whether Character can dodge ( Cool down )
	bool ultAvailable = true; // Ditermine whether Character can use ultimate skill ( Cool down )
	/// <summary>
	/// AnimationInit copies it into anim.speed; FireUltLaunch raises it to 1.5 for the ultimate's
	/// 15 seconds, and ChangeAttackType resets it to 1.
	/// </summary>
	float speedUp = 1.0f; // Used to control attack speed when ultimate skill is activated
	
	public GameObject fireBug_L;
	public GameObject fireBug_R;
	
	/// <summary>
	/// Layers for the dodge obstacle check, for PhysicAttack's hit search, and for the ground and
	/// obstacle checks of the earth attacks, in that order.
	/// </summary>
	public LayerMask dodgeLayer;
	public LayerMask attackLayer;
	public LayerMask otherLayer;
	
	public Transform leftHand;
	public Transform rightHand;
	
	public GameObject EarthBug_L;
	public GameObject EarthBug_LL;
	public GameObject EarthBug_LLL;
	public GameObject EarthBug_R;
	public GameObject EarthBug_RR;
	public GameObject EarthBug_RRR;
	public GameObject EarthBug_RRRR;
	
	Transform direction; // Used to change moveDirection accroding to main camera's forward
	
	/// <summary>
	/// center is the controller's center scaled by 0.01 and added to the position as the origin of
	/// casts; dodgeTargetPos is the destination chosen by OnDodgeMoveStart and approached by
	/// DodgeDisplacement.
	/// </summary>
	Vector3 center = Vector3.zero;
	Vector3 dodgeTargetPos = Vector3.zero;
	
	/// <summary>
	/// Animator normalized time recorded by AnimationInit when an attack state begins; the combo
	/// methods allow the next step while the current normalizedTime is at most 1 beyond it.
	/// </summary>
	float animStartTime;
	/// <summary>
	/// Attack set index: 0 is fire, 1 earth and 2 wind, as mapped in ChangeAttackType and in the
	/// ultimate switch in InputDetect.
	/// </summary>
	int typeCnt;
	
	#region Animation hash
	/// <summary>
	/// Full-path state hashes shared by all instances and filled in Start. They are compared with
	/// currentState.nameHash, so renaming an Animator state means updating its string in Start.
	/// </summary>
	static int Dodge;
	static int Jump;
	static int Die;
	static int Falling;
	static int Hurt;
	static int Hurt_Strike;
	static int Fall;
	static int Fire_L;
	static int Fire_2L;
	static int Fire_3L;
	static int Fire_4L;
	static int Fire_5L;
	static int Fire_6L;
	static int Fire_R;
	static int Fire_Ult;
	static int Earth_L;
	static int Earth_2L;
	static int Earth_3L;
	static int Earth_R;
	static int Earth_2R;
	static int Earth_3R;
	static int Earth_4R;
	static int Earth_Ult;
	static int Wind_L;
	static int Wind_R;
	static int Wind_RR;
	static int Wind_RRR;
	static int Wind_RRRL;
	static int Wind_RRRLL;
	static int Wind_RRL;
	#endregion
	
	// Getter
	public int playerDodgeState { get { return Dodge; } }
	/// <summary>
	/// Expose the hashes of the dodge state and of the last step of three combos, so other code can
	/// compare them with the player's current state.
	/// </summary>
	public int playerFire_6LState { get { return Fire_6L; } }
	public int playerWind_RRRLLState { get { return Wind_RRRLL; } }
	public int playerEarth_4RState { get { return Earth_4R; } }
	
	// Getter
	public int AttackType() { return typeCnt; }

	// Getter & Setter
	public AnimatorStateInfo GetPlayerAnimatorStateInfo() { return currentState; }
	public Animator GetPlayerAnimator() { return anim; }
	/// <summary>
	/// Moves through the CharacterController, so collisions apply, unlike SetPlayerPosition, which
	/// writes the transform directly.
	/// </summary>
	public void SetPlayerMove(Vector3 motion) { controller.Move(motion); }
	public CharacterController GetPlayerController() { return controller; }
	public void SetPlayerAnimate(string trigger) { anim.SetTrigger(trigger); }
	public void SetPlayerAnimate(string name, float value) { anim.SetFloat(name, value); }
	public void SetPlayerPosition(Vector3 pos) { myTransform.position = pos; }
	public void SetPlayerRotation(Quaternion rot) { myTransform.rotation = rot; }
	public Transform GetPlayerTransform() { return myTransform; }
	public void SetPlayerAttackTarget(Transform target) { attackTarget = target; }
	public Transform GetPlayerAttackTarget() { return attackTarget; }
	
	public Animator windBug;
	
	public GameObject fire_LPar;
	public GameObject fire_2LPar;
	public GameObject fire_3LPar;
	public GameObject fire_4LPar;
	public GameObject fire_5LPar;
	public GameObject fire_6LPar;
	public GameObject fire_RPar;
	
	public GameObject tutorialFire_LPar;
	public GameObject tutorialFire_2LPar;
	public GameObject tutorialFire_3LPar;
	public GameObject tutorialFire_RPar;
	
	public GameObject dodgeStart;
	public GameObject dodgeEnd;
	public GameObject dodgeTrail;
	public GameObject fireUltEnd;
	public GameObject fireUltTrail_Left;
	public GameObject fireUltTrail_Right;
	
	public GameObject fireBodyChangeParticle;
	public GameObject fireHandChangeParticle;
	public GameObject windBodyChangeParticle;
	public GameObject earthBodyChangeParticle;
	public GameObject earthRockChangeParticle;
	
	/// <summary>
	/// The current element's tap and thump handlers. They stay null until ChangeAttackType first
	/// runs, which is why InputDetect checks them before calling.
	/// </summary>
	Action lAttack;
	Action rAttack;
	
	/// <summary>
	/// The controller's radius scaled by 0.01, used as the dodge SphereCast radius, for the last
	/// earth step's obstacle check and as the back-off unit in PhysicAttack.
	/// </summary>
	float radius;

	public Transform fireParticleTrans;
	public Transform changeParticleTrans;
	public Transform windParticleTrans;
	
	public GameObject fireChangeParticle;
	public GameObject earthChangeParticle;
	public GameObject windChangeParticle;
	
	public GameObject hurtParticle;
	public GameObject windUlt;
	
	/// <summary>
	/// Overwritten by SetAttackDamage for each enemy hit; its count sets how many TriggerEvent
	/// messages are sent and its shakeDegree sets how hard the camera shakes.
	/// </summary>
	public AttackInfo fireAttackInfo;
	
	// Renderers
	public SkinnedMeshRenderer bodyAndHairRender;
	public SkinnedMeshRenderer[] fireBugRender;
	
	// SFX
	public RandomSFXPlayer soundStep_Right;
	public RandomSFXPlayer soundStep_Left;
	public RandomSFXPlayer soundVoice;
	
	public SFXPlayer soundWind_1;
	public SFXPlayer soundWind_2;
	
	public AudioListener listener;
	
	// Button Lock, locked is true, false is unlocked
	public bool lockButtonTap;
	/// <summary>
	/// While a lock is true, InputDetect skips that button's branch; lockButtonMove is read in
	/// PhysicalLogic instead.
	/// </summary>
	public bool lockButtonThump;
	public bool lockButtonChangeAtkType;
	public bool lockButtonUlt;
	public bool lockButtonDodge;
	public bool lockButtonJump;
	public bool lockButtonMove;
	
	[HideInInspector]
	public int playerHurtCnt; // used in TrainingCenter.cs
	
	/// <summary>
	/// Vibration strength, set to 1 on a hurt or on death and cleared to 0 after a delay; this
	/// class only writes it.
	/// </summary>
	[HideInInspector]
	public float fVibration;
	
	/// <summary>
	/// Time.time when a dodge dissolve phase began; DissolveChangeIn and DissolveChangeOut measure
	/// elapsed time from it.
	/// </summary>
	float dissolveRecord;
	/// <summary>
	/// Half of maxHp by integer division; once hp falls below it, the low-hp warning overlay fades
	/// in.
	/// </summary>
	int maxWarningHp;
	
	// Use this for initialization
	void Start () {
		
		#region Initialize parameters
		
		// The 0.01 factor is applied to both controller values before they are used as world
		// offsets and radii in casts.
		center = controller.center * 0.01f;
		radius = controller.radius * 0.01f;
		
		// For example, maxHp 100 gives 50 and maxHp 15 gives 7.
		maxWarningHp = maxHp / 2;
		
		#region Animaior Hashing 
		// Each hash uses the Base layer path, matching the full-path nameHash that currentState
		// reports for base-layer states.
		Dodge = Animator.StringToHash("Base.Dodge");
		Jump = Animator.StringToHash("Base.Jump");
		Die = Animator.StringToHash("Base.Die");
		Fall = Animator.StringToHash("Base.Fall");
		Hurt = Animator.StringToHash("Base.Hurt");
		Hurt_Strike = Animator.StringToHash("Base.Hurt_Strike");
		
		Fire_L = Animator.StringToHash("Base.Fire_L");
		Fire_2L = Animator.StringToHash("Base.Fire_2L");
		Fire_3L = Animator.StringToHash("Base.Fire_3L");
		Fire_4L = Animator.StringToHash("Base.Fire_4L");
		Fire_5L = Animator.StringToHash("Base.Fire_5L");
		Fire_6L = Animator.StringToHash("Base.Fire_6L");
		Fire_R = Animator.StringToHash("Base.Fire_R");
		Fire_Ult = Animator.StringToHash("Base.Fire_Ult");
		
		Earth_L = Animator.StringToHash("Base.Earth_L");
		Earth_2L = Animator.StringToHash("Base.Earth_2L");
		Earth_3L = Animator.StringToHash("Base.Earth_3L");
		Earth_R = Animator.StringToHash("Base.Earth_R");
		Earth_2R = Animator.StringToHash("Base.Earth_2R");
		Earth_3R = Animator.StringToHash("Base.Earth_3R");
		Earth_4R = Animator.StringToHash("Base.Earth_4R");
		Earth_Ult = Animator.StringToHash("Base.Earth_Ult");
		
		Wind_L = Animator.StringToHash("Base.Wind_L");
		Wind_RRL = Animator.StringToHash("Base.Wind_RRL");
		Wind_R = Animator.StringToHash("Base.Wind_R");
		Wind_RR = Animator.StringToHash("Base.Wind_RR");
		Wind_RRR = Animator.StringToHash("Base.Wind_RRR");
		Wind_RRRL = Animator.StringToHash("Base.Wind_RRRL");
		Wind_RRRLL = Animator.StringToHash("Base.Wind_RRRLL");
		#endregion
		
		#region Initialize targetMat
		// Uses renderer.materials, which returns this renderer's own material instances, so
		// dissolve changes affect only this character.
		foreach(Material mat in bodyAndHairRender.materials)
			targetMat.Add(mat);
		foreach(SkinnedMeshRenderer rend in fireBugRender)
			foreach(Material mat in rend.materials)
				targetMat.Add(mat);
		#endregion
		
		// Camera-derived transform that turns stick input into world directions; PhysicalLogic,
		// ChangeDirection and DodgeCorrect all use it.
		direction = CameraController.directionReceiver;
		
		#endregion
		
		// player used if-else in order to prevent tutorial scene to access PlayerPrefs before save one
		if(isFirstLoad){
			// With the keys deleted, the GetInt calls below fall back to the current hp and
			// typeCnt fields.
			DeletePlayerRecordedInfo();
		}
		
		// Values saved by SavePlayerInfo override the inspector values when they are present.
		hp = PlayerPrefs.GetInt("PlayerInfo_Hp", hp);
		typeCnt = PlayerPrefs.GetInt("PlayerInfo_TypeCnt", typeCnt);
		
		// The bar fill maps hp into 0.26 to 1.0: hp 0 shows 0.26, half hp shows 0.63 and full hp
		// shows 1.0.
		GameManager.Instance.playerBlood.fillAmount = ((float)hp / maxHp) * 0.74f + 0.26f;
		
		// Regenerates 2 hp per second for as long as hp stays above 0.
		StartCoroutine(HpRecovery(1f, 2));
	}
	
	/// <summary>
	/// Sets the attack set from an outside value, clamped to 0..2 (5 becomes 2, -1 becomes 0), and
	/// plays the change.
	/// </summary>
	public void UpdateAttackType(int type){
		typeCnt = type;
		Debug.Log("Input type : " + type.ToString());
		typeCnt = Mathf.Clamp(typeCnt, 0, 2);
		StartCoroutine("ChangeAttackType", typeCnt);
	}
	
	/// <summary>
	/// Reloads the attack type from PlayerPrefs, keeping the current one if none is saved, and
	/// applies it; unlike the overload above, it does not clamp.
	/// </summary>
	public void UpdateAttackType(){
		typeCnt = PlayerPrefs.GetInt("PlayerInfo_TypeCnt", typeCnt);
		StartCoroutine("ChangeAttackType", typeCnt);
	}
	
	public void DeletePlayerRecordedInfo(){
		PlayerPrefs.DeleteKey("PlayerInfo_Hp");
		PlayerPrefs.DeleteKey("PlayerInfo_TypeCnt");
	}
	
	/// <summary>
	/// Writes through Instance rather than this object, so it saves the values of the cached scene
	/// player.
	/// </summary>
	public void SavePlayerInfo(){
		PlayerPrefs.SetInt("PlayerInfo_Hp", Instance.hp);
		PlayerPrefs.SetInt("PlayerInfo_TypeCnt", Instance.typeCnt);
	}
	
	/// <summary>
	/// Handles being struck by an enemy attack collider: it applies damage, turns toward the
	/// attacker, and then either kills the player or plays a hurt reaction.
	/// </summary>
	void OnTriggerEnter(Collider other){
		// set player's hurt interval
		if(other.CompareTag("EnemyAttack") && hitable){
			// Grants 0.4 seconds of invulnerability, so an attack collider that overlaps for
			// several frames counts once; SetUnhitable during a dodge uses the same flag.
			hitable = false;
			StartCoroutine(StaticFunction.DelayAction(0.4f, delegate{
				hitable = true;
			}));
			
			// Update Player's attack cnt to UILabel
			playerHurtCnt++;
			
			// Clears any ultimate speed-up and movement lock set by AnimationInit.
			anim.speed = 1;
			movable = true;
			
			GameManager.Instance.parentPlayerInfo.alpha = 1;
			
			// The Attack component supplies the damage, the hard-hit flag and the attacker's root
			// transform.
			using(Attack atk = other.GetComponent<Attack>()){
			
				// Resets the dissolve amount to 0 and restarts the 3-second standby pose.
				Dissolve(0);
				StopCoroutine("SetStandbyMode");
				StartCoroutine("SetStandbyMode");
				StopCoroutine("DodgeDissolveIn");
				
				ChangeHpValue(-1 * atk.attackInfo.Damage());
				// Turns the player to face the attacker's root.
				myTransform.forward = GetDirection(myTransform.position, atk.root.position);
				
				// The hurt effect spawns 2.8 units ahead and 5 units up and is removed after 2
				// seconds.
				GameObject tmp = Instantiate(hurtParticle, myTransform.position + GetNormalizedForward(2.8f) + new Vector3(0, 5, 0), myTransform.rotation) as GameObject;
				Destroy(tmp, 2);
				
				if(hp <= 0){
					// Stops every running coroutine, including HpRecovery, the ultimates and the
					// cooldown timers, before the vibration timer below starts, so that timer
					// still runs.
					StopAllCoroutines();
					
					fVibration = 1f;
					StartCoroutine(StaticFunction.DelayAction(1, delegate{
						fVibration = 0; 
					}));
					
					hitable = false;
					
					anim.Play("Die");
					
					fireUltTrail_Left.SetActive(false);
					fireUltTrail_Right.SetActive(false);
					
					// Unhooking these delegates stops the movement physics and all player and
					// GameManager input.
					GameManager.Instance.GlobalVoidFixedUpdate -= PhysicalLogic;
					GameManager.Instance.GlobalUpdate -= InputDetect;
					GameManager.Instance.GlobalUpdate -= GameManager.Instance.InputDetect;
					
					GameManager.Instance.isPlayerDead = true;
					GameManager.Instance.SetTimerStop();
					
					windUlt.SetActive(false);
					
				}else{
					// A hurt animation doesn't interrupt a running hurt, dodge, death or ultimate,
					// but the damage above is still applied.
					if(!currentState.nameHash.Equals(Hurt) && 
						!currentState.nameHash.Equals(Hurt_Strike) &&
						!currentState.nameHash.Equals(Dodge) &&
						!currentState.nameHash.Equals(Die) &&
						!currentState.nameHash.Equals(Fire_Ult) &&
						!currentState.nameHash.Equals(Earth_Ult)){
					
						// A hard hit plays the strike reaction with 1 second of vibration; a
						// normal hit plays Hurt with 0.25 seconds.
						if(atk.isHardHit){
							anim.Play("Hurt_Strike");
							fVibration = 1f;
							StartCoroutine(StaticFunction.DelayAction(1, delegate{
								fVibration = 0; 
							}));
						}else{
							anim.Play("Hurt");
							fVibration = 1f;
							StartCoroutine(StaticFunction.DelayAction(0.25f, delegate{
								fVibration = 0; 
							}));
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Adds degree hp every interval seconds. The loop checks hp before each heal, so it ends once
	/// hp has dropped to 0, and at full hp the clamp keeps it from rising.
	/// </summary>
	IEnumerator HpRecovery(float interval, int degree){
		while(hp > 0){
			ChangeHpValue(degree);
			yield return new WaitForSeconds(interval);
		}
	}
	
	/// <summary>
	/// Every hp change after Start goes through here: the value is clamped to 0..maxHp and the bar
	/// and warning are refreshed. With maxHp 100, hp 30 and delta -45, hp becomes 0, the bar shows
	/// 0.26 and the warning alpha is 1.
	/// </summary>
	void ChangeHpValue(int delta){
		hp = hp + delta;
		hp = Mathf.Clamp(hp , 0 , maxHp);
		GameManager.Instance.playerBlood.fillAmount = ((float)hp / maxHp) * 0.74f + 0.26f;

		if(hp < maxWarningHp){
			// Alpha grows as hp falls below the threshold: maxWarningHp 50 and hp 20 give 1 - 0.4
			// = 0.6.
			GameManager.Instance.playerHpWarning.alpha = 1f - (float)hp / maxWarningHp;
		}else{
			GameManager.Instance.playerHpWarning.alpha = 0f;
		}
	}
	
	#region Charecter movement & Input detect
	/// <summary>
	/// Each fixed step, reads stick input into moveDirection, moves the controller only while
	/// jumping or falling, and turns the player toward the input direction.
	/// </summary>
	public void PhysicalLogic(){
		// Speed dependents on pushed key count.
		float x = 0;
		float z = 0;
		
		if(movable){
			// Input is skipped during a dodge, while movement is locked, or while movable is
			// false; x and z then stay 0 and the Run parameter keeps its last value.
			if(!currentState.nameHash.Equals(Dodge) && !lockButtonMove){
				// The two axis pairs are summed, so each component can reach 2 when both are held;
				// Run is the sum of absolute values, so 0.6 and -0.8 give 1.4.
				x = Input.GetAxis("Horizontal") + Input.GetAxis("6th axis");
				z = Input.GetAxis("Vertical") + Input.GetAxis("7th axis");
				anim.SetFloat("Run", System.Math.Abs(x) + System.Math.Abs(z));
			}
		}
		
		moveDirection = new Vector3(x , 0 , z);
		
		// In the air.
		if(currentState.nameHash.Equals(Jump) || currentState.nameHash.Equals(Fall)){
			// In the air the input is normalized, so the speed is moveSpeed whatever the stick
			// tilt, and it is applied relative to the camera direction transform.
			moveDirection = direction.TransformDirection(moveDirection.normalized) * moveSpeed;			
			controller.Move(moveDirection * Time.fixedDeltaTime);
		}else{
			// On the ground.
			moveDirection = direction.TransformDirection(moveDirection);
		}
		
		// On the ground no Move is issued here; only the facing changes. The blend factor is 50 ×
		// fixedDeltaTime, which is 1.0 with a 0.02 step and turns the player fully in one step.
		if(moveDirection != Vector3.zero){
			Vector3 m = new Vector3(moveDirection.x , 0 , moveDirection.z);
			myTransform.forward = Vector3.Lerp(myTransform.forward, m, 50 * Time.fixedDeltaTime);
		}
	}
	
	/// <summary>
	/// Reads buttons once per frame. The else-if chain handles only the first matching button, in
	/// the order jump, dodge, tap attack, thump attack, type change, ultimate.
	/// </summary>
	public void InputDetect(){
		if(Input.GetButtonDown("Jump") && !lockButtonJump){
			// Jump and dodge are ignored during either ultimate.
			if(currentState.nameHash.Equals(Fire_Ult) || currentState.nameHash.Equals(Earth_Ult))
				return;
				
			// A jump needs ground contact and no jump, dodge, hurt or death state already playing.
			if(controller.isGrounded && 
				!currentState.nameHash.Equals(Jump) && 
				!currentState.nameHash.Equals(Dodge) && 
				!currentState.nameHash.Equals(Hurt) && 
				!currentState.nameHash.Equals(Die) && 
				!currentState.nameHash.Equals(Hurt_Strike)){
				
				movable = true;
				
				anim.SetTrigger("Jump");
				
				StopCoroutine("SetStandbyMode");
				StartCoroutine("SetStandbyMode");
				
				Dissolve(0);
				// Clears any leftover dodge dissolve and trail when the jump starts.
				dodgeTrail.SetActive(false);
			}
		}else if(Input.GetButtonDown("Dodge") && !lockButtonDodge){
			if(currentState.nameHash.Equals(Fire_Ult) || currentState.nameHash.Equals(Earth_Ult))
				return;
		
			if(controller.isGrounded && 
				!currentState.nameHash.Equals(Dodge) && 
				!currentState.nameHash.Equals(Jump) && 
				!currentState.nameHash.Equals(Hurt) && 
				!currentState.nameHash.Equals(Die) && 
				!currentState.nameHash.Equals(Hurt_Strike) &&
				dodgable){
				
				anim.SetTrigger("Dodge");
				
				StopCoroutine("SetStandbyMode");
				StartCoroutine("SetStandbyMode");
				
				// Gives 0.5 seconds of invulnerability, and dodgable blocks a new dodge for 1
				// second.
				StartCoroutine("SetUnhitable" , 0.5f);
				
				dodgable = false;
				StartCoroutine(StaticFunction.DelayAction(1, delegate{ dodgable = true; }));
			}
		}else if((Input.GetMouseButtonDown(0) || Input.GetButtonDown("joystick button 2")) && !lockButtonTap){
			// Attacks start only on the ground, and the handler belongs to the current attack set.
			if(controller.isGrounded && lAttack != null)
				lAttack();
		}else if((Input.GetMouseButtonDown(1) || Input.GetButtonDown("joystick button 0")) && !lockButtonThump){
			if(controller.isGrounded && rAttack != null)
				rAttack();
		}else if((Input.GetKeyDown(KeyCode.Q) || Input.GetButtonDown("joystick button 4")) && !lockButtonChangeAtkType){
			if(controller.isGrounded){
				if(currentState.nameHash.Equals(Fire_Ult) || currentState.nameHash.Equals(Earth_Ult)) // Update recently, because didn't anim stop while change type!
					return;
				
				// Cycles the set backwards, 0 → 2 → 1 → 0, because adding 2 modulo 3 subtracts 1.
				typeCnt = (typeCnt + 2) % 3;
				StartCoroutine("ChangeAttackType", typeCnt);

				StopCoroutine("SetStandbyMode");
				StartCoroutine("SetStandbyMode");
			}
		}else if((Input.GetKeyDown(KeyCode.E) || Input.GetButtonDown("joystick button 5")) && !lockButtonUlt){
			if(controller.isGrounded){
				// An ultimate can't start during either ultimate or during a dodge.
				if(currentState.nameHash.Equals(Fire_Ult) || currentState.nameHash.Equals(Earth_Ult) || currentState.nameHash.Equals(Dodge))
					return;
				
				GameManager.Instance.parentPlayerInfo.alpha = 1;
			
				// Every ultimate costs half the current hp, rounded down by integer division, so 7
				// hp loses 3. Fire and wind are gated by ultAvailable; the earth case checks no
				// cooldown and only locks movement and triggers its animation.
				switch(typeCnt){
					case 0: if(ultAvailable){
						ultAvailable = false;
						anim.SetTrigger("Fire_Ult");
						ChangeHpValue(-hp/2);
						movable = false;
						// Restarting by name keeps a single launch timer running.
						StopCoroutine("FireUltLaunch");
						StartCoroutine("FireUltLaunch");
						}
						break;
					case 1: 
						movable = false;
						anim.SetTrigger("Earth_Ult");
						ChangeHpValue(-hp/2);
						break;
					case 2: if(ultAvailable){
						ultAvailable = false;
						StartCoroutine("SetWindUlt");
						ChangeHpValue(-hp/2);
						// Starts the 15-second bar for the wind ultimate; for fire, the bar starts
						// inside FireUltLaunch once the speed-up begins.
						StopCoroutine("UltTimer");
						StartCoroutine("UltTimer");
						}
						break;
					default: break;
				}
			}
		}
	}
	
	/// <summary>
	/// Shows the ultimate bar for 15 seconds, in 30 steps of 0.5 s. Each step removes about 0.0097,
	/// so the fill drops from 1 to about 0.71 before the bar is hidden.
	/// </summary>
	IEnumerator UltTimer(){
		GameManager.Instance.ultTime.gameObject.SetActive(true);
		GameManager.Instance.ultTime.fillAmount = 1;
		
		for(int i = 0; i < 30; i++){
			GameManager.Instance.ultTime.fillAmount -= 0.009666666f;
			yield return new WaitForSeconds(0.5f);
		}
		
		GameManager.Instance.ultTime.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Fire ultimate timeline: 1.6 s of windup, then 15 s of 1.5× attack animation speed via
	/// speedUp, then the end effect; 0.35 s later the hand trails switch off and the ultimate
	/// becomes available again.
	/// </summary>
	IEnumerator FireUltLaunch(){
		yield return new WaitForSeconds(1.6f);
		speedUp = 1.5f;
		
		StopCoroutine("UltTimer");
		StartCoroutine("UltTimer");
		
		yield return new WaitForSeconds(15f);
		speedUp = 1;
		
		OnFireUltParticle(fireUltEnd);
		yield return new WaitForSeconds(0.35f);
		
		SetActiveFireUltTrail("False");
		
		ultAvailable = true;
	}
	
	/// <summary>
	/// Holds the Animator's Standby flag for 3 seconds; callers stop and restart it by name, so
	/// each action restarts the 3-second window.
	/// </summary>
	IEnumerator SetStandbyMode(){
		anim.SetBool("Standby", true);
		yield return new WaitForSeconds(3);
		anim.SetBool("Standby", false);
	}
	#endregion
	
	/// <summary>
	/// Picks the facing for an attack start: keep the current facing or face a stored attack target
	/// within distance 60, with the camera-relative stick direction overriding both.
	/// </summary>
	Vector3 ChangeDirection(){		
		Vector3 targetDirection = myTransform.forward;
		
		if(attackTarget != null){
			if(!currentState.nameHash.Equals(Dodge)){
				// A target beyond 60 is dropped, so later attacks no longer turn toward it.
				if(GetDistance(myTransform.position, attackTarget.position, 0) > 60)
					attackTarget = null;
				else{
					targetDirection = GetDirection(myTransform.position, attackTarget.position);
				}
			}
		}
		
		if((Input.GetAxis("Horizontal") + Input.GetAxis("6th axis")) != 0
			|| (Input.GetAxis("Vertical") + Input.GetAxis("7th axis")) != 0){
			// This also overwrites moveDirection with the camera-relative input.
			moveDirection = new Vector3(Input.GetAxis("Horizontal") + Input.GetAxis("6th axis"), 0, Input.GetAxis("Vertical") + Input.GetAxis("7th axis"));
			moveDirection = direction.TransformDirection(moveDirection);
			targetDirection = new Vector3(moveDirection.x, 0, moveDirection.z);
		}
		
		return targetDirection;
	}
	
	#region Attack related
	/// <summary>
	/// Fire tap combo: from any state outside the fire, dodge, hurt and fire-ultimate states it
	/// starts Fire_L. While a fire step plays, a press within one normalized loop of that step's
	/// start queues the next step, up to Fire_6L.
	/// </summary>
	void FireMouse_L(){
		if(!currentState.nameHash.Equals(Fire_R) &&
			!currentState.nameHash.Equals(Fire_L) &&
			!currentState.nameHash.Equals(Fire_2L) &&
			!currentState.nameHash.Equals(Fire_3L) &&
			!currentState.nameHash.Equals(Fire_4L) &&
			!currentState.nameHash.Equals(Fire_5L) &&
			!currentState.nameHash.Equals(Fire_6L) &&
			!currentState.nameHash.Equals(Dodge) &&
			!currentState.nameHash.Equals(Hurt) &&
			!currentState.nameHash.Equals(Hurt_Strike) &&
			!currentState.nameHash.Equals(Fire_Ult)){
			anim.SetTrigger("Fire_L");
			
			StopCoroutine("SetStandbyMode");
			StartCoroutine("SetStandbyMode");
		}else if(currentState.normalizedTime - animStartTime <= 1){
			StopCoroutine("SetStandbyMode");
			StartCoroutine("SetStandbyMode");
			
			if(currentState.nameHash.Equals(Fire_L)){
				anim.SetTrigger("Fire_2L");
			}else if(currentState.nameHash.Equals(Fire_2L)){
				anim.SetTrigger("Fire_3L");		
			}else if(currentState.nameHash.Equals(Fire_3L)){
				anim.SetTrigger("Fire_4L");		
			}else if(currentState.nameHash.Equals(Fire_4L)){
				anim.SetTrigger("Fire_5L");		
			}else if(currentState.nameHash.Equals(Fire_5L)){
				anim.SetTrigger("Fire_6L");		
			}
		}
	}
	
	/// <summary>
	/// Fire thump starts only from outside the fire, dodge, hurt and fire-ultimate states and has
	/// no follow-up.
	/// </summary>
	void FireMouse_R(){
		if(!currentState.nameHash.Equals(Fire_R) &&
			!currentState.nameHash.Equals(Fire_L) &&
			!currentState.nameHash.Equals(Fire_2L) &&
			!currentState.nameHash.Equals(Fire_3L) &&
			!currentState.nameHash.Equals(Fire_4L) &&
			!currentState.nameHash.Equals(Fire_5L) &&
			!currentState.nameHash.Equals(Fire_6L) &&
			!currentState.nameHash.Equals(Dodge) &&
			!currentState.nameHash.Equals(Hurt) &&
			!currentState.nameHash.Equals(Hurt_Strike) &&
			!currentState.nameHash.Equals(Fire_Ult)){
			anim.SetTrigger("Fire_R");

			StopCoroutine("SetStandbyMode");
			StartCoroutine("SetStandbyMode");
		}
	}
	
	/// <summary>
	/// Wind tap: outside the wind, dodge, hurt and ultimate states it starts Wind_L. As a follow-up
	/// it branches Wind_RR to Wind_RRL, Wind_RRR to Wind_RRRL, and Wind_RRRL to Wind_RRRLL.
	/// </summary>
	void WindMouse_L(){
		if(!currentState.nameHash.Equals(Wind_L) &&
			!currentState.nameHash.Equals(Wind_R) && 
			!currentState.nameHash.Equals(Wind_RR) && 
			!currentState.nameHash.Equals(Wind_RRR) && 
			!currentState.nameHash.Equals(Wind_RRRL) && 
			!currentState.nameHash.Equals(Wind_RRRLL) && 
			!currentState.nameHash.Equals(Wind_RRL) && 
			!currentState.nameHash.Equals(Dodge) &&
			!currentState.nameHash.Equals(Hurt) && 
			!currentState.nameHash.Equals(Hurt_Strike) && 
			!currentState.nameHash.Equals(Fire_Ult) && 
			!currentState.nameHash.Equals(Earth_Ult)){
			StopCoroutine("SetStandbyMode");
			StartCoroutine("SetStandbyMode");
			
			anim.SetTrigger("Wind_L");
		}else if(currentState.normalizedTime - animStartTime <= 1){
			StopCoroutine("SetStandbyMode");
			StartCoroutine("SetStandbyMode");
			
			if(currentState.nameHash.Equals(Wind_RR)){
				anim.SetTrigger("Wind_RRL");
			}else if(currentState.nameHash.Equals(Wind_RRR)){
				anim.SetTrigger("Wind_RRRL");
			}else if(currentState.nameHash.Equals(Wind_RRRL)){
				anim.SetTrigger("Wind_RRRLL");
			}
		}
	}
	
	/// <summary>
	/// Wind thump starts Wind_R, then extends Wind_R to Wind_RR and Wind_RR to Wind_RRR under the
	/// same timing rule as the other combos.
	/// </summary>
	void WindMouse_R(){
		if(!currentState.nameHash.Equals(Wind_L) &&
			!currentState.nameHash.Equals(Wind_R) && 
			!currentState.nameHash.Equals(Wind_RR) && 
			!currentState.nameHash.Equals(Wind_RRR) && 
			!currentState.nameHash.Equals(Wind_RRRL) && 
			!currentState.nameHash.Equals(Wind_RRRLL) && 
			!currentState.nameHash.Equals(Wind_RRL) && 
			!currentState.nameHash.Equals(Dodge) &&
			!currentState.nameHash.Equals(Hurt) && 
			!currentState.nameHash.Equals(Hurt_Strike) && 
			!currentState.nameHash.Equals(Fire_Ult) && 
			!currentState.nameHash.Equals(Earth_Ult)){
			StopCoroutine("SetStandbyMode");
			StartCoroutine("SetStandbyMode");
			
			anim.SetTrigger("Wind_R");
		}else if(currentState.normalizedTime - animStartTime <= 1){
			StopCoroutine("SetStandbyMode");
			StartCoroutine("SetStandbyMode");
			
			if(currentState.nameHash.Equals(Wind_R)){
				anim.SetTrigger("Wind_RR");
			}else if(currentState.nameHash.Equals(Wind_RR)){
				anim.SetTrigger("Wind_RRR");
			}
		}
	}
	
	/// <summary>
	/// Earth tap chain is Earth_L → Earth_2L → Earth_3L; a tap during an Earth_R step sets no
	/// trigger but still restarts standby.
	/// </summary>
	void EarthMouse_L(){
		if(!currentState.nameHash.Equals(Earth_L) &&
			!currentState.nameHash.Equals(Earth_2L) &&
			!currentState.nameHash.Equals(Earth_3L) &&
			!currentState.nameHash.Equals(Earth_R) &&
			!currentState.nameHash.Equals(Earth_2R) &&
			!currentState.nameHash.Equals(Earth_3R) &&
			!currentState.nameHash.Equals(Earth_4R) &&
			!currentState.nameHash.Equals(Dodge) &&
			!currentState.nameHash.Equals(Hurt) &&
			!currentState.nameHash.Equals(Hurt_Strike) &&
			!currentState.nameHash.Equals(Fire_Ult) &&
			!currentState.nameHash.Equals(Earth_Ult)){
			StopCoroutine("SetStandbyMode");
			StartCoroutine("SetStandbyMode");
			
			anim.SetTrigger("Earth_L");
		}else if(currentState.normalizedTime - animStartTime <= 1){
			StopCoroutine("SetStandbyMode");
			StartCoroutine("SetStandbyMode");
			
			if(currentState.nameHash.Equals(Earth_L)){
				anim.SetTrigger("Earth_2L");
			}else if(currentState.nameHash.Equals(Earth_2L)){
				anim.SetTrigger("Earth_3L");
			}
		}
	}
	
	/// <summary>
	/// Earth thump chain is Earth_R → Earth_2R → Earth_3R → Earth_4R.
	/// </summary>
	void EarthMouse_R(){
		if(!currentState.nameHash.Equals(Earth_L) &&
			!currentState.nameHash.Equals(Earth_2L) &&
			!currentState.nameHash.Equals(Earth_3L) &&
			!currentState.nameHash.Equals(Earth_R) &&
			!currentState.nameHash.Equals(Earth_2R) &&
			!currentState.nameHash.Equals(Earth_3R) &&
			!currentState.nameHash.Equals(Earth_4R) &&
			!currentState.nameHash.Equals(Dodge) &&
			!currentState.nameHash.Equals(Hurt) &&
			!currentState.nameHash.Equals(Hurt_Strike) &&
			!currentState.nameHash.Equals(Fire_Ult) &&
			!currentState.nameHash.Equals(Earth_Ult)){
			StopCoroutine("SetStandbyMode");
			StartCoroutine("SetStandbyMode");
			
			anim.SetTrigger("Earth_R");
		}else if(currentState.normalizedTime - animStartTime <= 1){
			StopCoroutine("SetStandbyMode");
			StartCoroutine("SetStandbyMode");
			
			if(currentState.nameHash.Equals(Earth_R)){
				anim.SetTrigger("Earth_2R");
			}else if(currentState.nameHash.Equals(Earth_2R)){
				anim.SetTrigger("Earth_3R");
			}else if(currentState.nameHash.Equals(Earth_3R)){
				anim.SetTrigger("Earth_4R");
			}
		}
	}
	
	/// <summary>
	/// Switches the attack set: it cancels any fire or wind ultimate and its bar, binds the
	/// element's handlers, shows or hides the fire bugs, sets the fStandby blend (0, 0.5 or 1) and
	/// spawns the change effects.
	/// </summary>
	IEnumerator ChangeAttackType(int type){
		anim.SetTrigger("Change");
		speedUp = 1;
		// ultAvailable is restored here, so changing type also ends an ultimate's cooldown.
		ultAvailable = true;
		SetActiveFireUltTrail("False");
		GameManager.Instance.parentPlayerInfo.alpha = 1;
					
		GameManager.Instance.ultTime.gameObject.SetActive(false);
		StopCoroutine("UltTimer");
		StopCoroutine("SetWindUlt");
		StopCoroutine("FireUltLaunch");
				
		// The trails are switched off again after 0.35 s, the same delay FireUltLaunch uses before
		// hiding them.
		StartCoroutine(StaticFunction.DelayAction(.35f, delegate{
			SetActiveFireUltTrail("False");
		}));
		
		windUlt.SetActive(false);
		
		switch(type){
		case 0:
			lAttack = FireMouse_L;
			rAttack = FireMouse_R;
			fireBug_L.SetActive(true);
			fireBug_R.SetActive(true);
			anim.SetFloat("fStandby", 0);
			SetChangeParticle(fireChangeParticle);
			GameManager.Instance.ChangeAttackTypeSprite("Maggie_Skill_1");
			
			GameObject fireBodyTmp = Instantiate(fireBodyChangeParticle) as GameObject;
			fireBodyTmp.transform.parent = myTransform;
			fireBodyTmp.transform.localPosition = Vector3.zero;
			Destroy(fireBodyTmp, 3);
			
			GameObject fireLHandTmp = Instantiate(fireHandChangeParticle) as GameObject;
			fireLHandTmp.transform.parent = leftHand;
			fireLHandTmp.transform.localPosition = Vector3.zero;
			Destroy(fireLHandTmp, 3);
			
			GameObject fireRHandTmp = Instantiate(fireHandChangeParticle) as GameObject;
			fireRHandTmp.transform.parent = rightHand;
			fireRHandTmp.transform.localPosition = Vector3.zero;
			Destroy(fireRHandTmp, 3);
			break;
		case 1:
			lAttack = EarthMouse_L;
			rAttack = EarthMouse_R;
			fireBug_L.SetActive(false);
			fireBug_R.SetActive(false);
			anim.SetFloat("fStandby", 0.5f);
			
			SetChangeParticle(earthChangeParticle);
			GameManager.Instance.ChangeAttackTypeSprite("Maggie_Skill_3");
				
			// The earth effect goes on the ground below when the ground is within 15 units,
			// otherwise at the player's position; if the ray hits nothing, no body effect is
			// spawned.
			Ray ray = new Ray(myTransform.position + center, Vector3.down);
			RaycastHit hit;
			if(Physics.Raycast(ray, out hit)){
				if(hit.distance > 15){
					GameObject earthBodyTmp = Instantiate(earthBodyChangeParticle, myTransform.position, myTransform.rotation) as GameObject;
					Destroy(earthBodyTmp, 1.5f);
				}else{
					GameObject earthBodyTmp = Instantiate(earthBodyChangeParticle, hit.point, myTransform.rotation) as GameObject;
					Destroy(earthBodyTmp, 1.5f);
				}
			}
			
			GameObject rock = Instantiate(earthRockChangeParticle) as GameObject;
			rock.transform.parent = myTransform;
			rock.transform.localPosition = Vector3.zero;
			Destroy(rock, 3);
			break;
		case 2:
			lAttack = WindMouse_L;
			rAttack = WindMouse_R;
			fireBug_L.SetActive(false);
			fireBug_R.SetActive(false);
			anim.SetFloat("fStandby", 1);
			SetChangeParticle(windChangeParticle);
			GameManager.Instance.ChangeAttackTypeSprite("Maggie_Skill_2");
			
			GameObject windBodyTmp = Instantiate(windBodyChangeParticle) as GameObject;
			windBodyTmp.transform.parent = myTransform;
			windBodyTmp.transform.localPosition = Vector3.zero;
			Destroy(windBodyTmp, 1);
			break;
		}
		// Resetting the trigger after 0.02 s keeps a Change that the Animator didn't consume from
		// firing later.
		yield return new WaitForSeconds(0.02f); // Sometimes no ply particle, so set it
		anim.ResetTrigger("Change");
	}
	
	/// <summary>
	/// Starts fall monitoring and runs the same cleanup as the end of an animation.
	/// </summary>
	void OnFalling(){
		StartCoroutine("FallingDetect");
		AnimationEnd();
	}
	
	/// <summary>
	/// Sets the Fall flag only when the ground below is more than 10 units away, then polls every
	/// fixed step until the controller is grounded or the ground is closer than 5 units, and then
	/// clears Fall and restarts standby. If the ground is within 10 units it exits at once; if the
	/// first ray hits nothing, Fall isn't set and, since a missed ray leaves distance at 0, the
	/// loop ends on its first check.
	/// </summary>
	IEnumerator FallingDetect(){
		RaycastHit hitInfo;
		
		if(Physics.Raycast(myTransform.position + center, Vector3.down, out hitInfo)){
			if(hitInfo.distance > 10){
				anim.SetBool("Fall", true);
				movable = true;
			}else{
				yield break;
			}
		}
		
		while(true){
			RaycastHit hit;
			Physics.Raycast(myTransform.position + center, Vector3.down, out hit);
			if(controller.isGrounded || hit.distance < 5){
				anim.SetBool("Fall", false);
				StopCoroutine("SetStandbyMode");
				StartCoroutine("SetStandbyMode");
				yield break;
			}
			yield return new WaitForSeconds(Time.fixedDeltaTime);
		}
	}
	#endregion
	
	#region Dodge related
	
	/// <summary>
	/// Aims the dodge 30 units ahead. If a sphere along that path meets a dodgeLayer collider
	/// within 33 units, a ray dropped from 5 units above the contact finds the floor, and the
	/// target stops 5 units short of it, raised by 0.1. DodgeDisplacement then runs each fixed step
	/// until OnDodgeMoveEnd unhooks it.
	/// </summary>
	void OnDodgeMoveStart(){
		dodgeTargetPos = myTransform.position + myTransform.forward.normalized * 30;
		RaycastHit hit;
		if(Physics.SphereCast(myTransform.position + center , radius , myTransform.forward, out hit, 33f, dodgeLayer)){
			if(Physics.Raycast(new Vector3 (hit.point.x, myTransform.position.y + 5, hit.point.z), Vector3.down, out hit)){
				dodgeTargetPos = hit.point + myTransform.forward.normalized * -5 + new Vector3(0,0.1f,0);
			}
		}
		
		GameManager.Instance.GlobalVoidFixedUpdate += DodgeDisplacement;
	}
	
	void OnDodgeMoveEnd(){
		GameManager.Instance.GlobalVoidFixedUpdate -= DodgeDisplacement;
	}
	
	/// <summary>
	/// Starts the dissolve-in, the start effect and the trail; OnDissolveEnd reverses them.
	/// </summary>
	void OnDissolveStart(float speed){
		StartCoroutine("ActiveDodgeDissolve" , speed);
		SetDodgeParticle(dodgeStart);
		dodgeTrail.SetActive(true);
	}
	
	void OnDissolveEnd(float speed){
		StartCoroutine("DectiveDodgeDissolve" , speed);
		dodgeTrail.SetActive(false);
	}
	
	/// <summary>
	/// Moves the materials to render queue 3000 (Unity's Transparent queue) and ramps the dissolve
	/// for 0.15 s, reaching about 1.5; movement stays off until the out phase has finished.
	/// </summary>
	IEnumerator ActiveDodgeDissolve(float speed){
		movable = false;
		SetRenderQueue(3000);
		Dissolve (0);
		dissolveRecord = Time.time;
		GameManager.Instance.GlobalVoidFixedUpdate += DissolveChangeIn;
		yield return new WaitForSeconds(0.15f);
		GameManager.Instance.GlobalVoidFixedUpdate -= DissolveChangeIn;
	}
	
	/// <summary>
	/// Ramps the same way for 0.15 s, then resets the amount to 0, restores movement and sets
	/// render queue 2450 (Unity's AlphaTest queue).
	/// </summary>
	IEnumerator DectiveDodgeDissolve(float speed){
		dissolveRecord = Time.time;
		GameManager.Instance.GlobalVoidFixedUpdate += DissolveChangeOut;
		yield return new WaitForSeconds(0.15f);
		GameManager.Instance.GlobalVoidFixedUpdate -= DissolveChangeOut;
		Dissolve (0);
		movable = true;
		SetRenderQueue(2450);
	}
	
	/// <summary>
	/// The amount is elapsed seconds × 10, so 0.1 s gives 1.
	/// </summary>
	void DissolveChangeIn(){
		Dissolve((Time.time - dissolveRecord) * 10);
	}
	
	void DissolveChangeOut(){
		Dissolve((Time.time - dissolveRecord) * 10);
	}
	
	/// <summary>
	/// Each fixed step covers 20 × fixedDeltaTime of the remaining distance, which is 40% with a
	/// 0.02 step. It writes the position directly, without the controller's collision handling.
	/// </summary>
	void DodgeDisplacement(){
		myTransform.position = Vector3.Lerp(myTransform.position , dodgeTargetPos , 20 * Time.fixedDeltaTime);
	}
	
	/// <summary>
	/// Writes the shader's _Amount on every material; 0 is the value restored whenever an action
	/// ends or the player is hit.
	/// </summary>
	void Dissolve(float value){
		foreach(Material mat in targetMat)
			mat.SetFloat("_Amount", value);
	}
	
	void SetRenderQueue(int queue){
		foreach(Material mat in targetMat)
			mat.renderQueue = queue;
	}
	
	#endregion
	
	#region Animation Event & implementation
	/// <summary>
	/// Points the player with ChangeDirection, records animStartTime for the combo window, zeroes
	/// Run, locks movement, and applies speedUp except in the hurt, dodge and death states.
	/// </summary>
	void AnimationInit(){
		myTransform.forward = ChangeDirection();
		
		animStartTime = currentState.normalizedTime;
		anim.SetFloat("Run", 0);

		movable = false;
		
		if( !currentState.nameHash.Equals(Hurt) && 
			!currentState.nameHash.Equals(Dodge) &&
			!currentState.nameHash.Equals(Die) &&
			!currentState.nameHash.Equals(Hurt_Strike))
			anim.speed = speedUp;
	}
	
	/// <summary>
	/// Restores movement, normal speed and the visuals; if the player has died in the meantime, it
	/// replays Die from halfway through.
	/// </summary>
	void AnimationEnd(){
		movable = true;
		anim.speed = 1;
		Dissolve(0);
		dodgeTrail.SetActive(false);
		if(GameManager.Instance.isPlayerDead)
			anim.Play("Die" , 0 , 0.5f);
	}
	
	/// <summary>
	/// Wake-up locks both local movement and GameManager's player control until OnWakeUpEnd.
	/// </summary>
	void OnWakeUpStart(){
		movable = false;
		GameManager.Instance.IsPlayerControlled(false);
	}
	
	void OnWakeUpEnd(){
		movable = true;
		GameManager.Instance.IsPlayerControlled(true);
	}
	
	/// <summary>
	/// Sweeps a sphere of radius 10 for 20 units forward on attackLayer, starting 5 × radius behind
	/// the center point; name must be one of the fire step names that SetAttackDamage knows.
	/// </summary>
	void PhysicAttack(string name){
		Ray ray = new Ray(myTransform.position + center + myTransform.forward.normalized * -5 * radius, myTransform.forward);
		RaycastHit[] targets = Physics.SphereCastAll(ray, 10, 20, attackLayer);
		
		if(targets != null){
			StartCoroutine(SetAttackDamage(targets, name));
		}
	}
	
	/// <summary>
	/// Sends TriggerEvent with no argument to every DestroyObj hit, but damages only the first
	/// Enemy in the hit list, because the loop breaks after it. Fire_5L and Fire_6L pass 3 and 5 as
	/// the first AttackInfo argument, where the other steps pass 1.
	/// </summary>
	IEnumerator SetAttackDamage(RaycastHit[] targets, string name){
		foreach(RaycastHit target in targets){
			if(target.collider.CompareTag("DestroyObj")){
				target.collider.SendMessage("TriggerEvent");
			}else if(target.collider.CompareTag("Enemy")){
				switch(name){
					case "Fire_L":
						fireAttackInfo = new AttackInfo(1, 30, 50, -50f, 0.6f);
						break;
					case "Fire_2L":
						fireAttackInfo = new AttackInfo(1, 30, 50, -50f, 0.6f);
						break;
					case "Fire_3L":
						fireAttackInfo = new AttackInfo(1, 30, 50, -50f, 0.6f);
						break;
					case "Fire_4L":
						fireAttackInfo = new AttackInfo(1, 30, 50, -50f, 0.6f);
						break;
					case "Fire_5L":
						fireAttackInfo = new AttackInfo(3, 30, 50, -50f, 0.6f);
						break;
					case "Fire_6L":
						fireAttackInfo = new AttackInfo(5, 30, 50, -50f, 0.6f);
						break;
					case "Fire_R":
						fireAttackInfo = new AttackInfo(1, 50, 80, -300f, 0.6f);
						break;
					default: Debug.LogError("AnimationEvent : Motion '" + name + "' is unknown!");
						fireAttackInfo = null;
						break;
				}
			
				// The hit enemy becomes the attack target that ChangeDirection turns toward.
				attackTarget = target.transform;
				
				// Messages are spaced 0.1 s apart, and each one starts a camera shake on
				// CameraController.
				for(int i = 0; i < fireAttackInfo.count; i++){
					target.collider.SendMessage("TriggerEvent", fireAttackInfo); 
					CameraController.Instance.StartCoroutine("ShockCamera", fireAttackInfo.shakeDegree);
					yield return new WaitForSeconds(0.1f);
				}
				break;
			}
		}
	}
	
	#region Earth attack
	/// <summary>
	/// Each earth step spawns its prefab the given distance ahead on the ground; Earth_Attack_RRR
	/// adds 16 units to the distance.
	/// </summary>
	void Earth_Attack_L(float distance){
		SetEarthObjActive(EarthBug_L, distance);
	}
	
	void Earth_Attack_LL(float distance){
		SetEarthObjActive(EarthBug_LL, distance);
	}
	
	void Earth_Attack_LLL(float distance){
		SetEarthObjActive(EarthBug_LLL, distance);
	}
	
	void Earth_Attack_R(float distance){
		SetEarthObjActive(EarthBug_R, distance);
	}
	
	void Earth_Attack_RR(float distance){
		SetEarthObjActive(EarthBug_RR, distance);
	}
	
	void Earth_Attack_RRR(float distance){
		SetEarthObjActive(EarthBug_RRR, distance + 16);
	}
	
	/// <summary>
	/// The last step spawns at the player's feet if an otherLayer obstacle lies within distance + 5
	/// ahead, and otherwise 20 units beyond the given distance.
	/// </summary>
	void Earth_Attack_RRRR(float distance){	
		RaycastHit hit;
		if(Physics.SphereCast(myTransform.position + center , radius, myTransform.forward, out hit, distance + 5, otherLayer)){
			Instantiate(EarthBug_RRRR, myTransform.position, myTransform.rotation);
		}else{
			SetEarthObjActive(EarthBug_RRRR, distance + 20);
		}
	}
	
	/// <summary>
	/// Spawns bug and casts down from 6 units above the point that lies distance ahead. A floor hit
	/// within the 10-unit ray puts it on the floor; otherwise it sits level with the player. In
	/// both cases it takes the player's rotation.
	/// </summary>
	void SetEarthObjActive(GameObject bug, float distance) {
		GameObject obj = Instantiate(bug) as GameObject;
		
		Ray ray = new Ray(myTransform.position + new Vector3(0,6,0) + myTransform.forward.normalized * distance, Vector3.down);
		RaycastHit hit;
		
		if(Physics.Raycast(ray, out hit, 10, otherLayer)){
			if(hit.distance >= 15){
				obj.transform.position = myTransform.position + myTransform.forward.normalized * distance;
			}else{
				obj.transform.position = hit.point;
			}
		}
		else{
			obj.transform.position = myTransform.position + myTransform.forward.normalized * distance;
		}		
		
		obj.transform.rotation = myTransform.rotation;
	}
	#endregion
	#region Wind attack
	/// <summary>
	/// Shows the wind creature and fires the named trigger on its own Animator.
	/// </summary>
	void ActiveWindBug(string attack){
		windBug.gameObject.SetActive(true);
		windBug.SetTrigger(attack);
	}
	#endregion
	#region Die
	/// <summary>
	/// After 1.5 s it releases the cursor, shows the death panel, and replaces all joystick update
	/// handlers with the dead-screen button check.
	/// </summary>
	void OnDeadEnd(){
		StartCoroutine(StaticFunction.DelayAction(1.5f, delegate{
			Screen.lockCursor = false;
			GameManager.Instance.parentPlayerDie.SetActive(true);
			
			GameManager_Joystick.Instance.UpdateDel = null;
			GameManager_Joystick.Instance.UpdateDel += GameManager_Joystick.Instance.PlayerDeadDetectBtn;
		}));
	}
	
	/// <summary>
	/// Waits 5 s, fades the sound out, then fades to black and loads MainMenu.
	/// </summary>
	IEnumerator DelayBackMenu(){
		yield return new WaitForSeconds(5);
		StaticFunction.CrossOutSound(1);
		GameManager.Instance.ActiveBlackback(1, new EventDelegate(delegate{
			Application.LoadLevel("MainMenu");
		}));
	}
	#endregion
	#endregion
	
	#region Events
	//------------------------------FireBug---------------------------------
	void SetFireParticle(string name){
		// Spawns the effect for the named fire step at fireParticleTrans, turned the same way as
		// the player, and removes it after 2 s; it knows the same step names as SetAttackDamage.
		GameObject obj;
		
		switch(name){
			case "Fire_L": 
				obj = Instantiate(fire_LPar) as GameObject;
				break;
			case "Fire_2L": 
				obj = Instantiate(fire_2LPar) as GameObject;
				break;
			case "Fire_3L": 
				obj = Instantiate(fire_3LPar) as GameObject;
				break;
			case "Fire_4L": 
				obj = Instantiate(fire_4LPar) as GameObject;
				break;
			case "Fire_5L": 
				obj = Instantiate(fire_5LPar) as GameObject;
				break;
			case "Fire_6L": 
				obj = Instantiate(fire_6LPar) as GameObject;
				break;
			case "Fire_R": 
				obj = Instantiate(fire_RPar) as GameObject;
				break;
			default:Debug.LogError(name + " is unknown.");
				obj = null;
				break;
		}
		
		obj.transform.position = fireParticleTrans.position;
		obj.transform.rotation = myTransform.rotation;
		Destroy(obj, 2);
	}
	
	//------------------------------WindBug---------------------------------
	void SetAtk_WindParticle(GameObject particle){
		// A single wind effect at windParticleTrans, removed after 5 s.
		GameObject obj = Instantiate(particle, windParticleTrans.position, myTransform.rotation) as GameObject;
		Destroy(obj, 5);
	}
	
	void SetAtk_WindMutiParticle(GameObject particle){
		// Fans out three copies at -15, 0 and +15 degrees of yaw.
		for(float degree = -15; degree <= 15; degree += 15){
			GameObject obj = Instantiate(particle, windParticleTrans.position, myTransform.rotation * Quaternion.Euler(0, degree, 0)) as GameObject;
			Destroy(obj, 5);
		}
	}
	//------------------------------------------------------------------------
	void SetChangeParticle(GameObject particle){
		// Parented to the player so it follows movement, and destroyed after 2 s.
		GameObject obj = Instantiate(particle, changeParticleTrans.position, myTransform.rotation) as GameObject;
		obj.transform.parent = myTransform;
		Destroy(obj, 2);
	}
	//------------------------------------------------------------------------
	void SetDodgeParticle(GameObject par){
		// The dodge effect spawns 6 units above the feet and lasts 2 s.
		GameObject obj = Instantiate(par, myTransform.position + new Vector3(0,6,0), myTransform.rotation) as GameObject;
		Destroy(obj, 2);
	}
	
	/// <summary>
	/// Clears hitable for duration seconds; InputDetect uses it for the 0.5 s dodge window.
	/// </summary>
	IEnumerator SetUnhitable(float duration){
		hitable = false;
		yield return new WaitForSeconds(duration);
		hitable = true;
	}
	
	void OnFireUltParticle(GameObject par){
		GameObject obj = Instantiate(par, myTransform.position + new Vector3(0,5,0), myTransform.rotation) as GameObject;
		Destroy(obj, 5);
	}
	
	/// <summary>
	/// Accepts the strings True and False; any other value changes nothing.
	/// </summary>
	void SetActiveFireUltTrail(string active){
		switch(active){
		case "True":
			fireUltTrail_Left.SetActive(true);
			fireUltTrail_Right.SetActive(true);
			break;
		case "False":
			fireUltTrail_Left.SetActive(false);
			fireUltTrail_Right.SetActive(false);
			break;
		default: break;
		}
	}
	
	/// <summary>
	/// Snaps the facing to the camera-relative stick direction when there is input; with no input
	/// the facing is left unchanged.
	/// </summary>
	void DodgeCorrect(){
		if((Input.GetAxis("Horizontal") + Input.GetAxis("6th axis")) != 0
			|| (Input.GetAxis("Vertical") + Input.GetAxis("7th axis")) != 0){
			moveDirection = new Vector3(Input.GetAxis("Horizontal") + Input.GetAxis("6th axis"), 0, Input.GetAxis("Vertical") + Input.GetAxis("7th axis"));
			moveDirection = direction.TransformDirection(moveDirection);
			myTransform.forward = moveDirection;
		}
	}
	
	//------------------------------------------------------------------------
	void PlaySFX(string msg){
		// Plays the sound named by msg; unknown names are logged as errors.
		switch(msg){
		case "step right":
			soundStep_Right.Play();
			break;
		case "step left":
			soundStep_Left.Play();
			break;
		case "voice":
			soundVoice.Play();
			break;
		case "wind_1":
			soundWind_1.Play();
			break;
		case "wind_2":
			soundWind_2.Play();
			break;
		default:
			Debug.LogError("The message '" + msg + "' is unknown.");
			break;
		}
	}
	//------------------------------------------------------------------------
	void SetEarthUltAttack(GameObject obj) {
		// The earth ultimate effect spawns 0.1 above the feet and lasts 3 s.
		GameObject tmp = Instantiate(obj, myTransform.position + new Vector3(0,0.1f,0), myTransform.rotation) as GameObject;
		Destroy(tmp, 3);
	}
	
	/// <summary>
	/// The wind ultimate object stays active for 15 s, after which the ultimate is available again;
	/// ChangeAttackType and death stop it early.
	/// </summary>
	IEnumerator SetWindUlt(){
		windUlt.SetActive(true);
		yield return new WaitForSeconds(15f);
		ultAvailable = true;
		windUlt.SetActive(false);
	}
	//------------------------------------------------------------------------
	
	#endregion
}
