/*
 * Collecting adds one to the coin count of the scene's GameSession.
 */
using UnityEngine;

namespace JalmeTro
    {
    public class Coin : MonoBehaviour
    {
        public void Collect()
        {
            var session = FindObjectOfType<GameSession>();
            session.coins++;
        }
    }
}
