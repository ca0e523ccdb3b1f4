/*
 * Shows the GameSession coin count, rewriting the text only when the count differs from the last
 * value shown. That value starts at 0, so the text stays unchanged until the first coin.
 */
using TMPro;
using UnityEngine;

namespace JalmeTro
{
    public class GameplayView : MonoBehaviour
    {
        public TMP_Text coinsText;
        private GameSession _session;
        private int _lastCoins;
        void Start()
        {
            _session = FindObjectOfType<GameSession>();
        }

        // Update is called once per frame
        void Update()
        {
            if (_lastCoins != _session.coins)
            {
                coinsText.text = _session.coins.ToString();
                _lastCoins = _session.coins;
            }
        }
    }
}
