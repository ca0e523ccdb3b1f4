/*
 * Polls the keyboard every frame. The restart key reloads the active scene, and each checkpoint
 * key moves the player to its checkpoint transform.
 */
using System;
using JalmeTro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class RestartLevelWithButton : MonoBehaviour
{
    [Serializable]
    public class KeyCheckpoint
    {
        public Key key;
        public Transform checkpoint;
    }
    
    [SerializeField] private Transform player;
    [SerializeField] private Key keyRestart;
    [SerializeField] private KeyCheckpoint[] keyCheckpoints;

    void Update()
    {
        if (Keyboard.current[keyRestart].isPressed)
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        foreach (var keyCheckpoint in keyCheckpoints)
        {
            if (Keyboard.current[keyCheckpoint.key].isPressed)
            {
                var controller = player.GetComponent<CharacterController>();
                // Any ragdoll is ended before the player is placed. A key held down repeats the
                // move every frame.
                controller.enabled = false;
                player.GetComponent<Character>().EnableRagdoll(false);
                player.position = keyCheckpoint.checkpoint.position;
                controller.enabled = true;
            }
        }
    }
}
