/*
 * Counts scaled time while timerIsRunning and shows it as mm:ss; GameOverTrigger stops it by
 * clearing that flag.
 */
using UnityEngine;
using TMPro;

public class UITimer : MonoBehaviour
{
    public float timeElapsed;
    public TMP_Text timeText;
    public bool timerIsRunning;


    void Start()
    {
        timerIsRunning = true;
    }
    
    void Update ()
    {
        if(timerIsRunning){

            timeElapsed += Time.deltaTime;
            DisplayTime(timeElapsed);
            
        }
    }
    void DisplayTime(float timeToDisplay)
    {
        // One second is added before formatting, so 59.4 s shows as 01:00.
        timeToDisplay += 1;
 
        float minutes = Mathf.FloorToInt(timeToDisplay / 60); 
        float seconds = Mathf.FloorToInt(timeToDisplay % 60);

        timeText.text = string.Format("{0:00}:{1:00}", minutes, seconds);
    }
}
