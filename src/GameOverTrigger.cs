/*
 * Ends a run when any collider enters this trigger: it stops the scene's UITimer, shows the
 * game-over view with the timer text and coin count, and later reloads scene 0.
 */
using System.Collections;
using System.Collections.Generic;
using JalmeTro;
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class GameOverTrigger : MonoBehaviour
{
    public GameOverView gameOverView;

    private void OnTriggerEnter(Collider other)
    {
        StartCoroutine(GameOver());
    }

    private IEnumerator GameOver()
    {
        var timer = FindObjectOfType<UITimer>();
        timer.timerIsRunning = false;
        gameOverView.gameObject.SetActive(true);
        gameOverView.timer.text = $"TIME: {timer.timeText.text}";
        gameOverView.coins.text = "TOTAL COINS: " + FindObjectOfType<GameSession>().coins;
        yield return new WaitForSeconds(2f);
        // Input counts only after the two-second pause, from any key or the gamepad south button;
        // timeScale is set back to 1 before the reload.
        yield return new WaitUntil(() => Keyboard.current != null && Keyboard.current.anyKey.isPressed || Gamepad.current != null && Gamepad.current.buttonSouth.isPressed);
        Time.timeScale = 1f;
        SceneManager.LoadScene(0);
    }
}
