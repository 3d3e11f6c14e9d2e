/*
 * Plays effects for a clip: it shows the dark mask, dust or thunder objects, spawns particles that
 * expire after five seconds, and flashes the screen. At the end it fades sound and screen to black
 * and loads "Tutorial_2".
 */
using UnityEngine;

public class ClipAnimationEvent : MonoBehaviour
{
    public GameObject darkMask;
    public GameObject dust;
    public GameObject thunder;
    void ClipPlayEnd()
    {
        // After a one-second delay, sound and screen fade out over one second, and the level loads
        // only once the black fade completes.
        StartCoroutine(StaticFunction.DelayAction(1f, delegate
        {
            StaticFunction.CrossOutSound(1f);
            GameManager.Instance.ActiveBlackback(1f, new EventDelegate(delegate
            {
                Application.LoadLevel("Tutorial_2");
            }));
        }));
    }

    void SetParticle(GameObject par)
    {
        GameObject particle = Instantiate(par) as GameObject;
        Destroy(particle, 5f);
    }

    void ActiveDark()
    {
        darkMask.SetActive(true);
    }

    void TweenCorrect()
    {
        // A 0.02s fade to black followed by a 0.1s fade back gives a brief flash.
        GameManager.Instance.ActiveBlackback(.02f, new EventDelegate(delegate
        {
            GameManager.Instance.DeactiveBlackback(.1f, null);
        }));
    }

    void ActiveObject(string name)
    {
        // Names other than "dust" and "thunder" do nothing.
        switch (name)
        {
            case "dust":
                {
                    dust.SetActive(true);
                    break;
                }

            case "thunder":
                {
                    thunder.SetActive(true);
                    break;
                }
        }
    }
}
