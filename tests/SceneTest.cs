/*
 * This base class gives each test a seeded, freshly started scene and short helpers over Host,
 * Engine and GameObject. Do runs the same commands as the example, and the lookups go by object
 * name.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the example's scene as `dotnet run --project example` does, and drives it with
/// the same commands.
/// </summary>
public abstract class SceneTest
{
	protected SceneTest()
	{
		// A fixed seed makes the enemies' random decisions repeat from run to run.
		Random.seed = 7;
		Host.Start();
	}

	protected static void Do(params string[] commands)
	{
		// Each command's reply from Host.Run is checked to not contain "error".
		foreach (string command in commands)
			Assert.DoesNotContain("error", Host.Run(command));
	}

	protected static Player Player { get { return (Player)Object.FindObjectOfType(typeof(Player)); } }
	protected static GameManager Manager { get { return GameManager.Instance; } }
	protected static GameObject Find(string name) { return GameObject.Find(name); }
	protected static T Get<T>(string name) { return GameObject.Find(name).GetComponent<T>(); }
	protected static string State(string name) { return Get<Animator>(name).stateName; }
	protected static T Field<T>(object target, string name) { return Host.Field<T>(target, name); }
	protected static int Count(string name) { return Engine.Objects.Count(o => o.name == name); }
	/// <summary>
	/// Last picks the most recently spawned clone, and it throws if there is none.
	/// </summary>
	protected static GameObject Clone(string prefab) { return Engine.Objects.Last(o => o.name == prefab + "(Clone)"); }

	protected static void Near(float expected, float actual, float tolerance = 0.05f)
	{
		// The default tolerance of 0.05 absorbs frame-step rounding.
		Assert.InRange(actual, expected - tolerance, expected + tolerance);
	}
}
