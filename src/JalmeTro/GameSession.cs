/*
 * Holds the run's coin count, which starts at zero on Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JalmeTro
{
    public class GameSession : MonoBehaviour
    {
        public float timer;
        public int coins;

        void Start()
        {
            coins = 0;
        }
    }
}
