/*
 * Holds the texts the game-over sequence fills with time and coins.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JalmeTro
{
    public class GameOverView : MonoBehaviour
    {
        public TMP_Text timer;
        public TMP_Text coins;
    }
}
