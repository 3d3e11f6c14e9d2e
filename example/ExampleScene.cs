using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The example scene, built in code as a Unity scene file would hold it: ground, the player with
/// its hit volumes and blank placeholder prefabs for art, the game manager with the UI widgets, the
/// camera, one of each enemy, breakable boxes, the cutscene trigger and its clip events.
/// </summary>
public static class ExampleScene
{
	public const int GroundLayer = 8, EnemyLayer = 9, BreakableLayer = 10;
	public static readonly string[] Enemies = { "Spider", "BigSpider", "DustDevil", "ForestSkull", "Skull", "Zomkey" };
	public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

	/// <summary>Builds the scene; a Player that is not on its first load starts from the record.</summary>
	public static void Build(bool isFirstLoad)
	{
		Prefabs.Clear();
		foreach (string name in new[] { "HurtParticle", "BreakParticle", "DodgeStart", "DodgeEnd", "FireUltEnd", "Lightning",
			"Fire_LPar", "Fire_2LPar", "Fire_3LPar", "Fire_4LPar", "Fire_5LPar", "Fire_6LPar", "Fire_RPar",
			"FireBodyChange", "FireHandChange", "WindBodyChange", "EarthBodyChange", "EarthRockChange",
			"FireChange", "EarthChange", "WindChange" })
			Prefab(name);
		Make("Ground", new Vector3(0, -1, 0), null, GroundLayer).AddComponent<Collider>().size = new Vector3(2000, 2, 2000);

		BuildPlayer(isFirstLoad);
		BuildGameManager();
		new GameObject("Main Camera").AddComponent<CameraController>();

		EnemyManager manager = new GameObject("EnemyManager").AddComponent<EnemyManager>();
		EnemySpider spider = Enemy<EnemySpider>("Spider", 200, manager);
		Set(spider, "attack", HitArea(spider, false));
		EnemyBigSpider bigSpider = Enemy<EnemyBigSpider>("BigSpider", 300, manager);
		Set(bigSpider, "attack", HitArea(bigSpider, true));
		EnemyDustDevil devil = Enemy<EnemyDustDevil>("DustDevil", 400, manager);
		devil.attackArea = HitArea(devil, false);
		devil.bodyParticles = Children(devil.transform, "Glow", 2);
		devil.soundRoar = Sound<SFXPlayer>(devil.transform, "Roar", "roar");
		devil.rightHand = Make("RightHand", new Vector3(3, 8, 2), devil.transform).transform;
		HitVolume(Prefab("Whirlwind"), "EnemyAttack", new AttackInfo(1, 10, 20, 0, 0), devil.transform);
		EnemyForestSkull forestSkull = Enemy<EnemyForestSkull>("ForestSkull", 500, manager);
		forestSkull.isAlive = false;
		forestSkull.attackArea = HitArea(forestSkull, false);
		forestSkull.bodyParticles = Children(forestSkull.transform, "Glow", 2);
		forestSkull.gameObject.AddComponent<AudioSource>().clip = new AudioClip { name = "skull" };
		EnemySkull1 skull = Enemy<EnemySkull1>("Skull", 600, manager);
		skull.isAlive = false;
		skull.bodyParticles = Children(skull.transform, "Glow", 2);
		skull.rightHand = Make("RightHand", new Vector3(3, 8, 2), skull.transform).transform;
		skull.atttackArea = HitVolume(Prefab("SkullAttack"), "EnemyAttack", new AttackInfo(1, 10, 20, 0, 0), skull.transform);
		skull.atttackArea.GetComponent<Collider>().center = new Vector3(0, -3, 0);
		EnemyZomkey zomkey = Enemy<EnemyZomkey>("Zomkey", 700, manager);
		Set(zomkey, "attack", HitArea(zomkey, false));

		for (int i = 1; i <= 2; i++)
		{
			GameObject crate = Make("Crate" + i, new Vector3(-100, 0, 20 * i), null, BreakableLayer);
			crate.tag = "DestroyObj";
			Box(crate, new Vector3(6, 6, 6), false);
			crate.AddComponent<Rigidbody>();
			Animate(crate, "Base Layer", 0, "Break");
			crate.AddComponent<DestroyObj>().particle = Prefabs["BreakParticle"];
		}

		GameObject clip = Box(Make("ClipTrigger", new Vector3(0, 0, -100)), new Vector3(20, 10, 4), true).gameObject;
		ClipTrigger trigger = clip.AddComponent<ClipTrigger>();
		trigger.originalAltar = Make("Altar", new Vector3(0, 0, -160));
		trigger.animatorAltar = Make("AnimatedAltar", new Vector3(0, 0, -160));
		trigger.animatorAltar.SetActive(false);
		ClipAnimationEvent clipEvent = new GameObject("ClipEvent").AddComponent<ClipAnimationEvent>();
		clipEvent.darkMask = Hidden("DarkMask");
		clipEvent.dust = Hidden("Dust");
		clipEvent.thunder = Hidden("Thunder");

		new GameObject("Keeper").AddComponent<DontDestroy>();
	}

	static void BuildPlayer(bool isFirstLoad)
	{
		GameObject o = Make("Player", Vector3.zero);
		o.tag = "Player";
		Controller(o);
		Animate(o, "Base", 10, "Jump", "Dodge", "Die", "Fall", "Hurt", "Hurt_Strike", "Fire_L", "Fire_2L", "Fire_3L", "Fire_4L",
			"Fire_5L", "Fire_6L", "Fire_R", "Fire_Ult", "Earth_L", "Earth_2L", "Earth_3L", "Earth_R", "Earth_2R", "Earth_3R",
			"Earth_4R", "Earth_Ult", "Wind_L", "Wind_R", "Wind_RR", "Wind_RRR", "Wind_RRRL", "Wind_RRRLL", "Wind_RRL");
		SkinnedMeshRenderer body = o.AddComponent<SkinnedMeshRenderer>();
		body.materials = new[] { new Material(), new Material() };
		Player p = o.AddComponent<Player>();
		p.hp = p.maxHp = 100;
		p.isFirstLoad = isFirstLoad;
		p.moveSpeed = 15;
		p.jumpHeight = 10;
		p.dodgeLayer = p.attackLayer = (1 << EnemyLayer) | (1 << BreakableLayer);
		p.otherLayer = 1 << GroundLayer;
		p.bodyAndHairRender = body;
		p.fireBug_L = Make("FireBug_L", new Vector3(-3, 8, 0), o.transform);
		p.fireBug_R = Make("FireBug_R", new Vector3(3, 8, 0), o.transform);
		p.fireBugRender = new[] { p.fireBug_L.AddComponent<SkinnedMeshRenderer>(), p.fireBug_R.AddComponent<SkinnedMeshRenderer>() };
		p.leftHand = Make("LeftHand", new Vector3(-2, 6, 0), o.transform).transform;
		p.rightHand = Make("RightHand", new Vector3(2, 6, 0), o.transform).transform;
		p.fireParticleTrans = Make("FireParticle", new Vector3(0, 5, 6), o.transform).transform;
		p.changeParticleTrans = Make("ChangeParticle", new Vector3(0, 5, 0), o.transform).transform;
		p.windParticleTrans = Make("WindParticle", new Vector3(0, 5, 4), o.transform).transform;
		GameObject windBug = Make("WindBug", new Vector3(0, 8, -2), o.transform);
		p.windBug = Animate(windBug, "Base Layer", 0, "Wind_L", "Wind_R", "Wind_RR", "Wind_RRR", "Wind_RRL", "Wind_RRRL", "Wind_RRRLL");
		windBug.SetActive(false);
		p.dodgeTrail = Hidden("DodgeTrail", o.transform);
		p.fireUltTrail_Left = Hidden("FireUltTrail_Left", o.transform);
		p.fireUltTrail_Right = Hidden("FireUltTrail_Right", o.transform);
		p.windUlt = Hidden("WindUlt", o.transform);

		foreach (string name in new[] { "L", "LL", "LLL", "R", "RR", "RRR", "RRRR" })
			typeof(Player).GetField("EarthBug_" + name).SetValue(p, HitVolume(Prefab("EarthBug_" + name), "PlayerAttack", new AttackInfo(1, 20, 40, -50f, 0.6f), o.transform));
		GameObject wind = Prefab("WindAttack");
		HitVolume(Make("WindHit", new Vector3(0, -5, 6), wind.transform), "PlayerAttack", new AttackInfo(1, 20, 40, -50f, 0.6f), o.transform);
		HitVolume(Prefab("EarthUlt"), "PlayerAttack", new AttackInfo(1, 50, 80, -100f, 1f), o.transform);

		p.fire_LPar = Prefabs["Fire_LPar"];
		p.fire_2LPar = Prefabs["Fire_2LPar"];
		p.fire_3LPar = Prefabs["Fire_3LPar"];
		p.fire_4LPar = Prefabs["Fire_4LPar"];
		p.fire_5LPar = Prefabs["Fire_5LPar"];
		p.fire_6LPar = Prefabs["Fire_6LPar"];
		p.fire_RPar = Prefabs["Fire_RPar"];
		p.dodgeStart = Prefabs["DodgeStart"];
		p.dodgeEnd = Prefabs["DodgeEnd"];
		p.fireUltEnd = Prefabs["FireUltEnd"];
		p.fireBodyChangeParticle = Prefabs["FireBodyChange"];
		p.fireHandChangeParticle = Prefabs["FireHandChange"];
		p.windBodyChangeParticle = Prefabs["WindBodyChange"];
		p.earthBodyChangeParticle = Prefabs["EarthBodyChange"];
		p.earthRockChangeParticle = Prefabs["EarthRockChange"];
		p.fireChangeParticle = Prefabs["FireChange"];
		p.earthChangeParticle = Prefabs["EarthChange"];
		p.windChangeParticle = Prefabs["WindChange"];
		p.hurtParticle = Prefabs["HurtParticle"];

		p.soundStep_Right = Sound<RandomSFXPlayer>(o.transform, "StepRight", "step_right_1", "step_right_2");
		p.soundStep_Left = Sound<RandomSFXPlayer>(o.transform, "StepLeft", "step_left_1", "step_left_2");
		p.soundVoice = Sound<RandomSFXPlayer>(o.transform, "Voice", "voice_1", "voice_2", "voice_3");
		p.soundWind_1 = Sound<SFXPlayer>(o.transform, "Wind1", "wind_1");
		p.soundWind_2 = Sound<SFXPlayer>(o.transform, "Wind2", "wind_2");
		p.listener = o.AddComponent<AudioListener>();
	}

	static void BuildGameManager()
	{
		GameObject o = new GameObject("GameManager");
		GameManager m = o.AddComponent<GameManager>();
		o.AddComponent<GameManager_Joystick>();
		m.blackback = Make("Blackback", Vector3.zero).AddComponent<UISprite>();
		m.blackback.alpha = 0;
		m.blackback.gameObject.SetActive(false);
		m.parentPlayerInfo = Make("PlayerInfo", Vector3.zero).AddComponent<UIWidget>();
		m.playerBlood = Make("PlayerBlood", Vector3.zero, m.parentPlayerInfo.transform).AddComponent<UISprite>();
		m.ultTime = Make("UltTime", Vector3.zero, m.parentPlayerInfo.transform).AddComponent<UISprite>();
		m.ultTime.gameObject.SetActive(false);
		m.attackTypeSprite = Make("AttackType", Vector3.zero, m.parentPlayerInfo.transform).AddComponent<UISprite>();
		m.playerHpWarning = Make("HpWarning", Vector3.zero).AddComponent<UIWidget>();
		m.playerHpWarning.alpha = 0;
		m.parentPlayerDie = Hidden("PlayerDie");
		m.playerStart = Make("PlayerStart", new Vector3(0, 0, -150)).transform;
	}

	static T Enemy<T>(string name, float x, EnemyManager manager) where T : Enemy, new()
	{
		GameObject o = Make(name, new Vector3(x, 0, 0), null, EnemyLayer);
		o.tag = "Enemy";
		o.transform.rotation = Quaternion.Euler(0, -90, 0);
		Controller(o);
		Animate(o, "Base Layer", 10, "Attack", "Dodge", "Hurt", "Dead", "Appear", "Atk_Rush", "Jump");
		T enemy = o.AddComponent<T>();
		enemy.hp = enemy.maxHp = 100;
		enemy.render = o.AddComponent<Renderer>();
		enemy.hurtParticle = Prefabs["HurtParticle"];
		enemy.manager = manager;
		manager.elements.Add(enemy);
		return enemy;
	}

	/// <summary>The enemy's hit volume, in front of it and off until its attack arms it.</summary>
	static GameObject HitArea(Enemy enemy, bool isHardHit)
	{
		Transform root = enemy.transform;
		GameObject area = HitVolume(Make("AttackArea", new Vector3(0, 0, 5), root), "EnemyAttack", new AttackInfo(1, 10, 20, 0, 0), root);
		area.GetComponent<Attack>().isHardHit = isHardHit;
		area.SetActive(false);
		return area;
	}

	static GameObject HitVolume(GameObject o, string tag, AttackInfo info, Transform root)
	{
		o.tag = tag;
		Box(o, new Vector3(10, 10, 10), true);
		Attack attack = o.AddComponent<Attack>();
		attack.attackInfo = info;
		attack.root = root;
		return o;
	}

	static void Controller(GameObject o)
	{
		CharacterController controller = o.AddComponent<CharacterController>();
		controller.center = new Vector3(0, 5, 0);
		controller.radius = 2;
		controller.height = 10;
	}

	static Collider Box(GameObject o, Vector3 size, bool isTrigger)
	{
		Collider box = o.AddComponent<Collider>();
		box.size = size;
		box.center = new Vector3(0, size.y / 2, 0);
		box.isTrigger = isTrigger;
		return box;
	}

	/// <summary>Die, Dead and Break hold at their end; the other states go back to Idle.</summary>
	static Animator Animate(GameObject o, string layer, float rootMotionSpeed, params string[] states)
	{
		Animator anim = o.AddComponent<Animator>();
		anim.layerName = layer;
		anim.rootMotionSpeed = rootMotionSpeed;
		foreach (string state in states)
			anim.AddState(state, state == "Dodge" ? 0.6f : 1f, state == "Die" || state == "Dead" || state == "Break");
		return anim;
	}

	static T Sound<T>(Transform parent, string name, params string[] clips) where T : MonoBehaviour, new()
	{
		GameObject o = Make(name, Vector3.zero, parent);
		AudioSource source = o.AddComponent<AudioSource>();
		source.clip = new AudioClip { name = clips[0] };
		T player = o.AddComponent<T>();
		if (player is RandomSFXPlayer random)
			random.clips = System.Array.ConvertAll(clips, c => new AudioClip { name = c });
		return player;
	}

	static GameObject[] Children(Transform parent, string name, int count)
	{
		GameObject[] children = new GameObject[count];
		for (int i = 0; i < count; i++)
			children[i] = Hidden(name + i, parent);
		return children;
	}

	static GameObject Make(string name, Vector3 localPosition, Transform parent = null, int layer = 0)
	{
		GameObject o = new GameObject(name);
		o.layer = layer;
		if (parent != null) o.transform.parent = parent;
		o.transform.localPosition = localPosition;
		return o;
	}

	static GameObject Hidden(string name, Transform parent = null)
	{
		GameObject o = Make(name, Vector3.zero, parent);
		o.SetActive(false);
		return o;
	}

	/// <summary>A blank placeholder for art, out of the scene: Instantiate copies it.</summary>
	static GameObject Prefab(string name)
	{
		return Prefabs[name] = Engine.Prefab(new GameObject(name));
	}

	/// <summary>Sets a serialized private field, as the scene file would.</summary>
	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}
}
