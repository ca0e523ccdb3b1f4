/*
 * Runs the title sequence. After two seconds, any key or the gamepad south button swaps the splash
 * for the controls view; after two more seconds, a second press loads scene 1.
 */
using System.Collections;
using System.Collections.Generic;
using JalmeTro.Util;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class SplashController : MonoBehaviour
{
    public GameObject splashView;
    public GameObject controlsView;
    public static bool hasPlayed;

    private void Start()
    {
        // The static flag survives scene loads, so on every later visit the object behind
        // Singleton<SfxManager>.Instance is destroyed.
        if (hasPlayed)
        {
            Destroy(Singleton<SfxManager>.Instance.gameObject);

        }
        hasPlayed = true;
        StartCoroutine(WaitAndPlay());
    }
    
    private IEnumerator WaitAndPlay()
    {
        yield return new WaitForSeconds(2f);
        yield return new WaitUntil(() => Keyboard.current != null && Keyboard.current.anyKey.isPressed || Gamepad.current != null && Gamepad.current.buttonSouth.isPressed);
        splashView.SetActive(false);
        controlsView.SetActive(true);
        yield return new WaitForSeconds(2f);
        yield return new WaitUntil(() => Keyboard.current != null && Keyboard.current.anyKey.isPressed || Gamepad.current != null && Gamepad.current.buttonSouth.isPressed);
        SceneManager.LoadScene(1);
    }
}
