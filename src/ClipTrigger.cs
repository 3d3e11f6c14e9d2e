/*
 * When the player enters this trigger, it hands control from the player to an animated altar. It
 * first stops sound, the game and joystick update delegates, and the run animation. Behind a quick
 * black fade it swaps the altars, hides the camera controller and player info, and moves the
 * player to the start point.
 */
using UnityEngine;

public class ClipTrigger : MonoBehaviour
{
    public GameObject originalAltar;
    public GameObject animatorAltar;
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Turning off the collider keeps the sequence from starting again if the player
            // re-enters.
            collider.enabled = false;
            StaticFunction.CrossOutSound(.5f);
            GameManager.Instance.GlobalUpdate = null;
            GameManager.Instance.GlobalVoidFixedUpdate = null;
            Player.Instance.SetPlayerAnimate("Run", 0f);
            GameManager_Joystick.Instance.UpdateDel = null;
            GameManager.Instance.ActiveBlackback(.1f, new EventDelegate(delegate
            {
                originalAltar.SetActive(false);
                CameraController.Instance.SetActive(false);
                animatorAltar.SetActive(true);
                GameManager.Instance.parentPlayerInfo.gameObject.SetActive(false);
                Player.Instance.SetPlayerPosition(GameManager.Instance.playerStart.position);
                GameManager.Instance.DeactiveBlackback(.6f, new EventDelegate(delegate
                {
                    // Once the fade back ends, the overlay object is hidden.
                    GameManager.Instance.blackback.gameObject.SetActive(false);
                }));
            }));
        }
    }
}
